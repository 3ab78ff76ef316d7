using System.Collections.Generic;

namespace WhatsApp.Models
{
    /// <summary>
    /// The decrypted chat data: the root of the JSON that the decryptor writes.
    /// </summary>
    public class ChatData
    {
        public int Size { get; set; }
        public List<Chatsession> Chatsessions { get; set; }
    }

    public class Chatsession
    {
        public long _id { get; set; }
        public string Jid { get; set; }
        public string Subject { get; set; }
        public WhatsAppSessionType SessionType { get; set; }
        public string ProfileImagePath { get; set; }
        /// <summary>"deleted" for a recovered session, otherwise null.</summary>
        public string Deleted { get; set; }
        public List<ChatMember> ChatMembers { get; set; }
        public List<ChatMessage> ChatMessages { get; set; }
    }

    public class ChatMember
    {
        public string Jid { get; set; }
        public string MemberName { get; set; }
    }

    public class ChatMessage
    {
        public string Send_date { get; set; }
        public ChatMsgType Type { get; set; }
        public string Content { get; set; }
        public string[] System_Info { get; set; }
        public string Send_id { get; set; }
        public string Send_name { get; set; }
        public bool Is_from_me { get; set; }
        /// <summary>"deleted" for a recovered message, otherwise null.</summary>
        public string Deleted { get; set; }
        public string Media_size { get; set; }
        public string Media_name { get; set; }
        public string Media_Duration { get; set; }
        public string Media_path { get; set; }
        public string Thumb_path { get; set; }
        public int Send_status { get; set; }
    }

    /// <summary>
    /// What a contact card shows.
    /// </summary>
    public class ContactInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string TypeString { get; set; }
    }
}
