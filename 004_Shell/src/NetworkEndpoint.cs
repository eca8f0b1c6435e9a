/// <summary>
/// Describes a network endpoint of a device.
/// </summary>
internal sealed partial class NetworkEndpoint : IDeviceRecord
{
    /// <summary>
    /// Holds the value of <see cref="ID"/>
    /// </summary>
    private System.Guid id;
    /// <summary>
    /// Holds the value of <see cref="Name"/>
    /// </summary>
    private string name;
    /// <summary>
    /// Holds the value of <see cref="Type"/>
    /// </summary>
    private int type;
    /// <summary>
    /// Holds the value of <see cref="Port"/>
    /// </summary>
    private int? port;
    /// <summary>
    /// Holds the value of <see cref="GetAddress"/>
    /// </summary>
    private string address;
    /// <summary>
    /// Holds the value of <see cref="GetDescription"/>
    /// </summary>
    private string description;
    /// <summary>
    /// Holds the value of <see cref="GetToken"/>
    /// </summary>
    private string token;
    /// <summary>
    /// Holds the value of <see cref="GetReference"/>
    /// </summary>
    private System.Guid reference;
    /// <summary>
    /// Gets or sets the UUID of the endpoint.
    /// </summary>
    public System.Guid ID
    {
        // The default Guid is kept until a value is assigned.
        get { return this.id; }
        set { this.id = value; }
    }
    /// <summary>
    /// Gets or sets the name of the endpoint.
    /// </summary>
    public string Name
    {
        get { return this.name; }
        set { this.name = value; }
    }
    /// <summary>
    /// Gets or sets the numeric type code of the endpoint.
    /// </summary>
    public int Type
    {
        // A plain numeric code; no range is checked.
        get { return this.type; }
        set { this.type = value; }
    }
    /// <summary>
    /// Gets or sets the port number of the endpoint, or <see langword="null"/> when no port is defined.
    /// </summary>
    public int? Port
    {
        // Null means no port is defined, which is different from port 0.
        get { return this.port; }
        set { this.port = value; }
    }
    /// <summary>
    /// Gets the address of the endpoint.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public string GetAddress()
    {
        // These get/set pairs are plain methods, not properties, so property-based binding does
        // not see them.
        return this.address;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public void SetAddress(string value)
    {
        this.address = value;
    }
    /// <summary>
    /// Gets the description of the endpoint.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public string GetDescription()
    {
        return this.description;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public void SetDescription(string value)
    {
        this.description = value;
    }
    /// <summary>
    /// Gets the token of the endpoint.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public string GetToken()
    {
        // Returned exactly as stored; no copy is made and no masking is applied.
        return this.token;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public void SetToken(string value)
    {
        this.token = value;
    }
    /// <summary>
    /// Gets the reference identifier of the endpoint.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public System.Guid GetReference()
    {
        // Stays the default Guid until SetReference is called.
        return this.reference;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public void SetReference(System.Guid value)
    {
        this.reference = value;
    }
}
