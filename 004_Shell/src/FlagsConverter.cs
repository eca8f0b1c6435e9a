/*
 * Merges four bound booleans into one for a WPF multi-binding: true only when connecting and
 * connected both hold and either a stream has arrived or startup is not complete.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

public sealed class FlagsConverter : IMultiValueConverter {
  public object? Convert(object[]? values, Type? targetType, object? parameter, CultureInfo? culture) {
    // Any count other than four, or any non-bool value, yields false.
    if (values?.Length != 4 || values.Any(v => v is not bool)) {
      return false;
    }
    bool isConnecting = (bool)values[0];
    bool isConnected = (bool)values[1];
    bool streamReceived = (bool)values[2];
    bool isStartupComplete = (bool)values[3];

    if (isConnecting && isConnected) {
      return streamReceived || !isStartupComplete;
    }

    return false;
  }

  public object[] ConvertBack(object? value, Type[]? targetTypes, object? parameter, CultureInfo? culture) {
    throw new NotSupportedException();
  }
}
