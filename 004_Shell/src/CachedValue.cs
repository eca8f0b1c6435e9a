/// <summary>
/// define what to encapsulate function return value
/// </summary>
/// <typeparam name="T0"></typeparam>
public sealed class CachedValue<T0>
{
    /// <summary>
    /// Holds a status code, the raw response text and the deserialized data, filled in by separate
    /// setters; nothing checks that they agree.
    /// </summary>
    private int statusCode;

    private string rawContent;

    /// <summary>
    /// Stays at the type's default unless SetData is called, as on a failed call.
    /// </summary>
    private T0 data;

    /// <summary>
    /// status
    /// </summary>
    /// <returns></returns>
    public int GetStatusCode()
    {
        return statusCode;
    }
    
    public void SetStatusCode(int oHttpStatus)
    {
        this.statusCode = oHttpStatus;
    }

    /// <summary>
    /// content string
    /// </summary>
    /// <returns></returns>
    public string GetRawContent()
    {
        return rawContent;
    }
    public void SetRawContent(string value)
    {
        this.rawContent = value;
    }

    /// <summary>
    /// content of json string
    /// </summary>
    /// <returns></returns>
    public T0 GetData()
    {
        return data;
    }
    public void SetData(T0 value)
    {
        this.data = value;
    }
}
