using System.Windows.Input;

namespace Shell;

/// <summary>The character a key types in a file name search (letters lower case); '\0' for other keys.</summary>
internal static class KeyCharConverter
{
    public static char KeyToChar(Key key) => key switch
    {
        >= Key.A and <= Key.Z => (char)('a' + (key - Key.A)),
        >= Key.D0 and <= Key.D9 => (char)('0' + (key - Key.D0)),
        >= Key.NumPad0 and <= Key.NumPad9 => (char)('0' + (key - Key.NumPad0)),
        Key.Space => ' ',
        Key.OemPeriod or Key.Decimal => '.',
        Key.OemMinus or Key.Subtract => '-',
        _ => '\0',
    };
}
