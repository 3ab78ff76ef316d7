/*
 * Shows a value as the result of TSGetFileName on its string form. If that call throws, the plain
 * string is shown instead, and null passes through untouched.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WhatsApp.Helper;

namespace WhatsApp.Converters
{
	public class FileNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string text;
			if (value != null)
			{
				try
				{
					text = value.ToString().TSGetFileName();
				}
				catch (Exception)
				{
					text = value.ToString();
				}
			}
			else
			{
				return value;
			}
			return text;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
