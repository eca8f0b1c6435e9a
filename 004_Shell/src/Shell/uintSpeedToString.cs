/*
 * One-way WPF converter that turns a long bytes-per-second count into a localized speed string,
 * choosing the unit by size; ConvertBack is unsupported.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalizationResources;

namespace Shell
{
	[ValueConversion(typeof(long), typeof(string))]
	internal sealed class uintSpeedToString : global::System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
		{
			if (value is long num)
			{
				// 1572864 gives 1.5 in the MB format because float division keeps fractions; the
				// KB branch uses integer division, so 2047 gives 1.
				if (num >= 1048576)
				{
					return string.Format(LocalizationResources_Global.ByteSpeed_MBs, num / 1048576f);
				}
				if (num >= 1024)
				{
					return string.Format(LocalizationResources_Global.ByteSpeed_KBs, num / 1024);
				}
				if (num >= 1)
				{
					return string.Format(LocalizationResources_Global.ByteSpeed_Bs, num);
				}
				// Zero or negative values use the fixed zero string; input that is not a long
				// yields an empty string.
				return LocalizationResources_Global.ByteSpeed_0Bs;
			}
			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
