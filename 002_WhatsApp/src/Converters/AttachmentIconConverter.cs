/*
 * Maps an AttachmentInfo to a pack URI for its icon by exact, case-sensitive comparison of its
 * Title with fixed category names. Input that is not an AttachmentInfo, or whose title matches
 * none of the checks, yields null, so the bound image shows nothing. The converter is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WhatsApp.Models;

namespace WhatsApp.Converters
{
	public class AttachmentIconConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value != null && value is AttachmentInfo)
			{
				AttachmentInfo attachmentInfo = value as AttachmentInfo;
				// Animated GIFs share the video icon, and the wallpaper, profile photo and image
				// titles below all resolve to the same photo.png.
				if (attachmentInfo.Title == "WhatsApp Animated Gifs" || attachmentInfo.Title == "WhatsApp Video")
				{
					return new Uri("/WhatsApp;component/Themes/Icons/video_file_icon.png", UriKind.RelativeOrAbsolute);
				}
				if (attachmentInfo.Title == "WhatsApp Audio")
				{
					return new Uri("/WhatsApp;component/Themes/Icons/music.png", UriKind.RelativeOrAbsolute);
				}
				if (attachmentInfo.Title == "WhatsApp Documents" || attachmentInfo.Title == "WhatsApp Stickers")
				{
					return new Uri("/WhatsApp;component/Themes/Icons/file.png", UriKind.RelativeOrAbsolute);
				}
				// The match is exact, so "Wallpaper" with a lower-case p would fall through to
				// null.
				if (attachmentInfo.Title == "WallPaper")
				{
					return new Uri("/WhatsApp;component/Themes/Icons/photo.png", UriKind.RelativeOrAbsolute);
				}
				if (attachmentInfo.Title == "WhatsApp Profile Photos" || attachmentInfo.Title == "WhatsApp Images")
				{
					return new Uri("/WhatsApp;component/Themes/Icons/photo.png", UriKind.RelativeOrAbsolute);
				}
				// Voice notes get audio.png, which is a different icon from the music.png used for
				// "WhatsApp Audio".
				if (attachmentInfo.Title == "WhatsApp Voice Notes")
				{
					return new Uri("/WhatsApp;component/Themes/Icons/audio.png", UriKind.RelativeOrAbsolute);
				}
			}
			return null;
		}

		/// <summary>
		/// Only one-way bindings work with this converter, because any write-back throws.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
