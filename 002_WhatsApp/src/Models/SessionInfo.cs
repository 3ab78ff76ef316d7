using System.Collections.Generic;
using System.ComponentModel;
using TS.UI.Presentations;

namespace WhatsApp.Models
{
    /// <summary>
    /// A chat as the list shows it.
    /// </summary>
    public class SessionInfo : INotifyPropertyChanged
    {
        private bool? _isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; set; }
        public Chatsession Data { get; set; }
        public string Time { get; set; }
        public string ProfileImagePath { get; set; }
        /// <summary>The last message's preview.</summary>
        public string Info { get; set; }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }
    }

    /// <summary>
    /// An attachment folder or file: its device path and the local copy.
    /// </summary>
    public class AttachmentInfo : INotifyPropertyChanged
    {
        private bool? _isChecked = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; set; }
        public string Path { get; set; }
        public string LocalPath { get; set; }
        public bool IsFolder { get; set; }
        public System.DateTime CreateTime { get; set; }
        public long Size { get; set; }
        public AttachmentInfo Parent { get; set; }
        public AsyncObservableCollection<AttachmentInfo> Children { get; set; }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }
    }

    /// <summary>
    /// The chats split into all, deleted and existing ones, with their message counts.
    /// </summary>
    public class SessionClassification
    {
        public List<SessionInfo> AllSessionInfos { get; set; }
        public List<SessionInfo> DeletedSessionInfos { get; set; }
        public List<SessionInfo> ExistSessionInfos { get; set; }
        public int AllMessageCount { get; set; }
        public int DeletedMessageCount { get; set; }
        public int ExistMessageCount { get; set; }
    }
}
