using System.Windows;
using System.Windows.Controls;
using WhatsApp.Views.Content;

namespace WhatsApp.Views
{
    /// <summary>
    /// The scan's progress, then the chats and attachments found, to browse, search, select and export.
    /// </summary>
    public partial class WhatsAppDataView : BaseView
    {
        /// <summary>
        /// The default is the chats list, the same list the first tab shows, so the view starts on
        /// the chats.
        /// </summary>
        public static readonly DependencyProperty CurrentSelectedInfoTypeProperty = DependencyProperty.Register("CurrentSelectedInfoType",
            typeof(SelectedInfoType), typeof(WhatsAppDataView), new PropertyMetadata(SelectedInfoType.SessionInfoType));

        /// <summary>
        /// Null until the search control's Loaded event has run, so GetWhatsAppSearchContent can
        /// return null before then.
        /// </summary>
        private WhatsAppSearchContent _searchContent;

        public WhatsAppDataView()
        {
            InitializeComponent();
        }

        /// <summary>Which list the user is on: the chats, the attachment folders or one folder's files.</summary>
        public SelectedInfoType CurrentSelectedInfoType
        {
            get { return (SelectedInfoType)GetValue(CurrentSelectedInfoTypeProperty); }
            set { SetValue(CurrentSelectedInfoTypeProperty, value); }
        }

        public WhatsAppSearchContent GetWhatsAppSearchContent()
        {
            return _searchContent;
        }

        /// <summary>Shows all chats again.</summary>
        public void ResetSearchFilter()
        {
            _searchContent?.Cb_change_ResetSelection();
        }

        private void SearchContent_Loaded(object sender, RoutedEventArgs e)
        {
            // A control that loads again replaces the one kept here.
            _searchContent = (WhatsAppSearchContent)sender;
        }

        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from lists and combo boxes inside the tabs, so only the
            // TabControl's own change switches the list type.
            if (e.OriginalSource == sender)
            {
                // Every tab other than the first counts as the attachment folders.
                CurrentSelectedInfoType = ((TabControl)sender).SelectedIndex == 0 ? SelectedInfoType.SessionInfoType : SelectedInfoType.AttachmentFolderInfoType;
            }
        }

        private void Folders_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double click with no folder selected leaves the view where it is.
            if (((ListBox)sender).SelectedItem != null)
            {
                CurrentSelectedInfoType = SelectedInfoType.AttachmentChildrenInfo;
            }
        }
    }
}
