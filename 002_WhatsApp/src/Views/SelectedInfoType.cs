/*
 * Defines four selection kinds, numbered explicitly 0 to 3, with 0 meaning unknown.
 */
using System.Windows;

using WhatsApp.Helper;
using WhatsApp.Models;

namespace WhatsApp.Views
{
    public enum SelectedInfoType
    {
        UnknownInfoType = 0,
        SessionInfoType = 1,
        AttachmentFolderInfoType = 2,
        AttachmentChildrenInfo = 3
    }
}
