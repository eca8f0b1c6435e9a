/// <summary>
/// Callback contract for login failure with a string, success with a JwtToken, and logout.
/// </summary>
public interface ILoginObserver
{
    void OnLoginFailed(string p0);
    void OnLoginSucceeded(LegacyRouterConfigurator.Login.JwtToken p0);
    void OnLoggedOut();
}
