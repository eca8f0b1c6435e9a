using System.Globalization;

internal sealed class PasswordStrength
{
    public static bool HasMinimumLength(string password)
    {
        return password.Length >= 8;
    }

    public static bool HasMixedCharacters(string password)
    {
        if (password.Length < 8)
        {
            return false;
        }
        int num = 0;
        bool flag = false;
        bool flag2 = false;
        bool flag3 = false;
        bool flag4 = false;
        string text = password;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (!flag && char.IsUpper(c))
            {
                flag = true;
                num++;
            }
            else if (!flag2 && char.IsLower(c))
            {
                flag2 = true;
                num++;
            }
            else if (!flag3 && char.IsDigit(c))
            {
                flag3 = true;
                num++;
            }
            else if (!flag4 && IsSpecialCharacter(c))
            {
                flag4 = true;
                num++;
            }
            if (num >= 3)
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsSpecialCharacter(char c)
    {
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
