internal sealed partial class NamedValue2 : ISessionFactory2
{
    private string password;

    /// <summary>
    /// Keeps the given string unchanged; null or empty is not rejected.
    /// </summary>
    public NamedValue2(string actualPassword)
    {
        password = actualPassword;
    }
}
