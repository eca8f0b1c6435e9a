/// <summary>What an external (OIDC) sign-in asks for. Its members come with the sign-in work ([15 of 15]).</summary>
internal sealed partial class LoginRequest
{
}

/// <summary>The outcome of an external (OIDC) sign-in. Its members come with the sign-in work ([15 of 15]).</summary>
internal sealed partial class LoginResult
{
}
