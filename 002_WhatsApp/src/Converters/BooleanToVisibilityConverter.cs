/*
 * Turns a bool or nullable bool into a Visibility and back again. The string ConverterParameter
 * picks Hidden or Collapsed for the off state and can invert the meaning, and a missing or unknown
 * parameter acts as Collapsed-on-false.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace WhatsApp.Converters
{
	/// <summary>
	/// 将Boolean值转换为Visibility的转换器
	/// </summary>
	public class BooleanToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Input that is not a bool, and a null bool?, both count as true, so by default they
			// show the element.
			bool flag = true;
			if (value is bool)
			{
				flag = (bool)value;
			}
			else if (value is bool?)
			{
				bool? flag2 = (bool?)value;
				if (flag2.HasValue)
				{
					flag = flag2.Value;
				}
			}
			Visibility result = Visibility.Visible;
			// For example, false with "Hidden" gives Hidden, true with "Inverse" gives Collapsed,
			// and false with "Inverse" stays Visible.
			switch (parameter as string)
			{
			default:
				if (!flag)
				{
					result = Visibility.Collapsed;
				}
				break;
			case "Hidden":
				if (!flag)
				{
					result = Visibility.Hidden;
				}
				break;
			case "Inverse":
				if (flag)
				{
					result = Visibility.Collapsed;
				}
				break;
			case "InverseAndHidden":
			case "HiddenAndInverse":
				if (flag)
				{
					result = Visibility.Hidden;
				}
				break;
			}
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A value that is not a Visibility is read as Visible, so it maps back to true, or to
			// false when the parameter inverts.
			Visibility visibility = Visibility.Visible;
			if (value is Visibility)
			{
				visibility = (Visibility)value;
			}
			bool flag = true;
			string text = parameter as string;
			// With an inverting parameter, Visible gives false and both Hidden and Collapsed give
			// true.
			if (text == "Inverse" || text == "InverseAndHidden" || text == "HiddenAndInverse")
			{
				if (visibility == Visibility.Visible)
				{
					flag = false;
				}
			}
			else if (visibility != Visibility.Visible)
			{
				flag = false;
			}
			return flag;
		}
	}
}
