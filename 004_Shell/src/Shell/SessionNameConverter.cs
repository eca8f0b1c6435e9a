/*
 * Formats a user name, a session name and a numeric session id into one display string for a WPF
 * multi-binding, using a localized format string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LocalizationResources;

// ReSharper disable once CheckNamespace

namespace Shell;

internal sealed class SessionNameConverter : IMultiValueConverter
{
  public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
  {
    if (values.Length >= 3)
    {
      if (values[0] is string username && values[1] is string sessionName && values[2] is int sessionId)
      {
        return string.Format(LocalizationResources_Global.UsernameSessionNameSessionID, username, sessionName, sessionId);
      }
    }

    // If there are fewer than three values, or any of the first three has another type, the result
    // is an empty string.
    return string.Empty;
  }

  public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo? culture)
  {
    throw new NotSupportedException();
  }
}
