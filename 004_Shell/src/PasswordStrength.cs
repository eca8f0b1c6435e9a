/*
 * Checks password rules: HasMinimumLength needs at least 8 characters, and HasMixedCharacters
 * needs that length and at least three of four kinds: upper, lower, digit and special, where
 * special means a Unicode punctuation or symbol category.
 */
using System.Globalization;

internal sealed class PasswordStrength
{
    public static bool HasMinimumLength(string password)
    {
        return password.Length >= 8;
    }

    public static bool HasMixedCharacters(string password)
    {
        // Too-short passwords fail before any scanning, matching the HasMinimumLength rule.
        if (password.Length < 8)
        {
            return false;
        }
        int kinds = 0;
        bool hasUpper = false;
        bool hasLower = false;
        bool hasDigit = false;
        bool hasSpecial = false;
        for (int i = 0; i < password.Length; i++)
        {
            char c = password[i];
            // Each kind is counted once; a character of a kind already seen matches no branch, so
            // kinds never exceeds four.
            if (!hasUpper && char.IsUpper(c))
            {
                hasUpper = true;
                kinds++;
            }
            else if (!hasLower && char.IsLower(c))
            {
                hasLower = true;
                kinds++;
            }
            else if (!hasDigit && char.IsDigit(c))
            {
                hasDigit = true;
                kinds++;
            }
            else if (!hasSpecial && IsSpecialCharacter(c))
            {
                hasSpecial = true;
                kinds++;
            }
            // Returns as soon as three kinds are seen: for "abcdefG1", kinds reaches 3 at '1' and
            // the result is true; "abcdefgh" ends with kinds 1 and gives false.
            if (kinds >= 3)
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsSpecialCharacter(char c)
    {
        // Letters, digits and spaces fall to default, so they never count as special.
        switch (char.GetUnicodeCategory(c))
        {
            case UnicodeCategory.ConnectorPunctuation:
            case UnicodeCategory.DashPunctuation:
            case UnicodeCategory.OpenPunctuation:
            case UnicodeCategory.ClosePunctuation:
            case UnicodeCategory.OtherPunctuation:
            case UnicodeCategory.MathSymbol:
            case UnicodeCategory.CurrencySymbol:
            case UnicodeCategory.ModifierSymbol:
            case UnicodeCategory.OtherSymbol:
                return true;
            default:
                return false;
        }
    }
}
