/*
 * Declares an internal view model class that has no fields, properties or methods of its own.
 */
using AndroidProc;
using System.Windows;
using TS.UI.Presentations;
using WhatsApp.Helper;
using WhatsApp.Manager;
using WhatsApp.Models;

namespace WhatsApp.ViewModels
{
    class AuthorizeAndroidDeviceBackupViewModel
    {
    }
}
