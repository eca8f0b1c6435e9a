/*
 * Turns a byte count and a not-supported flag, supplied together by a multi-binding, into display
 * text in whole kilobytes, with empty text for any unusable input.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Shell
{
    internal sealed class ByteSizeConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            long size;
            bool notSupported;
            // Both values must already be the exact boxed types long and bool; an int size or an
            // unset binding value yields empty text.
            if (values.Length >= 2 && values[0] is long && values[1] is bool)
            {
                size = (long)values[0];
                notSupported = (bool)values[1];
            }
            else
            {
                return string.Empty;
            }


            if (notSupported)
            {
                return string.Empty;
            }

            // Sizes below 1024, including zero and negatives, show "<=" before the unit text; 1500
            // bytes gives 1500 / 1024 = 1, shown as "1".
            if (size < 1024)
            {
                return "<=" + LocalizationResources.LocalizationResources_Global.UnitKB;
            }
            else
            {
                return string.Format(LocalizationResources.LocalizationResources_Global.FormattedMemory_KB, (size / 1024).ToString("#,###"));
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
