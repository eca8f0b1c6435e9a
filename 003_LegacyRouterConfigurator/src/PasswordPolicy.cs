using System.Linq;

/// <summary>Strength rule for router passwords.</summary>
internal static class PasswordPolicy
{
    /// <summary>True when the password mixes lower-case and upper-case letters and digits.</summary>
    public static bool HasMixedCharacters(string password) =>
        password.Any(char.IsLower) && password.Any(char.IsUpper) && password.Any(char.IsDigit);
}
