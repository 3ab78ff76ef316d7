/*
 * Shows the extension of a path-like value, dot included, so "C:\a\b.txt" gives ".txt". Null
 * passes through unchanged, and so does any value that Path.GetExtension throws on.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace WhatsApp.Converters
{
	public class FileFormatConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value != null)
			{
				string result = string.Empty;
				try
				{
					result = Path.GetExtension(value.ToString());
				}
				catch (Exception)
				{
					return value;
				}
				// A value with no extension gives an empty string, not the original value.
				return result;
			}
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
