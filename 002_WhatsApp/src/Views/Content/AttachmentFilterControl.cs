using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TS.UI;

using WhatsApp.Models;
using WhatsApp.Helper;
using WhatsApp.Controls;
using Microsoft.Win32;
using WhatsApp.DataSerializer;
using ChatAttachmentFileProc;

namespace WhatsApp.Views.Content
{
    /// <summary>
    /// Handler shape for clearing searched data, using the usual sender-plus-args pattern.
    /// </summary>
    public delegate void ClearUpSearchedDataEvent(object sender, ClearUpSearchedDataEventArgs args);
}
