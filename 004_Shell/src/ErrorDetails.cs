/// <summary>
/// Error details.
/// </summary>
public sealed class ErrorDetails
{
    #region fields

    /// <summary>
    /// Error code.
    /// </summary>
    private int errorCode;

    /// <summary>
    /// Error message.
    /// </summary>
    private string errorMessage;

    #endregion

    /// <summary>
    /// Gets or sets the error code.
    /// </summary>
    public int ErrorCode {
        // Plain storage with no validation; any int is accepted.
        get {
            return errorCode;
        }
        set {
            errorCode = @value;
        }
    }

    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    public string ErrorMessage {
        get {
            return errorMessage;
        }
        set {
            errorMessage = @value;
        }
    }
}
