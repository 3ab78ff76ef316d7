/*
 * Declares a public view model that takes all of its behaviour from BaseViewModel and adds no
 * members.
 */
using AndroidProc;
using System.Windows;
using TS.UI.Presentations;
using WhatsApp.Helper;
using WhatsApp.Manager;
using WhatsApp.Models;

namespace WhatsApp.ViewModels
{
    public class AuthorizeAndroidDeviceInstallApkViewModel : BaseViewModel
    {
    }
}
