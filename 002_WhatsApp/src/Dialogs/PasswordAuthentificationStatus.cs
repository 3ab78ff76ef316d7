/*
 * Defines four values for a password authentication state; the last one,
 * MaxPasswordAuthentificationStatus, has the value 3, which equals the number of members before
 * it.
 */
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Shell;
using TS.UI;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Resources;
using TS.UI.Controls;
using WhatsApp.Models;
using ChatSessionSerializer;
using WhatsApp.Models.BackupWhatsApp;
using System.Windows.Threading;
using NSAndroidWhatsAppBackupAndRestore;
using System.ComponentModel.Design;

namespace WhatsApp.Dialogs
{
    public enum PasswordAuthentificationStatus
    {
        Normal,
        Busy,
        Error,
        MaxPasswordAuthentificationStatus
    }
}
