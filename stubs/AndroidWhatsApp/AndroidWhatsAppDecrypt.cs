// Stand-in for the WhatsApp database decryptor (AndroidWhatsApp): reads the live rows of a
// backup's msgstore.db (and names from wa.db) and writes them as the chat JSON the module reads,
// <backup folder>/TMP/android_whatsapp.json, with the pictures' and videos' thumbnails beside it in
// TMP/thumbs. Deleted records in free pages are not recovered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace AndroidWhatsApp
{
    public enum AndroidPackageDataErrorCode
    {
        AndroidPackageDataSuccess = 0,
        AndroidPackageData_InnerHandleError,
        AndroidPackageData_DatabaseNotExist,
        AndroidPackageData_DatabaseReadError,
        AndroidPackageData_Stopped
    }

    public delegate void DecryptCompleteEventHandler(object sender, string jsonPath);

    public class AndroidWhatsAppDecrypt
    {
        private static volatile bool _stop;

        public event DecryptCompleteEventHandler DecryptCompleteEvent;

        /// <summary>The stand-in writes no log and reads no configuration, so there is nothing to set up.</summary>
        public int CLIInitAndroidPackageData(string logDir, string configDir)
        {
            return 0;
        }

        /// <summary>Ends the conversion that is running, whichever instance started it.</summary>
        public void Stop()
        {
            _stop = true;
        }

        public AndroidPackageDataErrorCode GetAndroidWhatsAppInfo(string dbFolder)
        {
            _stop = false;
            string dbDir = Path.Combine(dbFolder, "apps", "com.whatsapp", "db");
            string msgstore = Path.Combine(dbDir, "msgstore.db");
            if (!File.Exists(msgstore))
            {
                return AndroidPackageDataErrorCode.AndroidPackageData_DatabaseNotExist;
            }
            string tmp = Directory.CreateDirectory(Path.Combine(dbFolder, "TMP")).FullName;
            JObject chatData;
            try
            {
                var names = ReadContactNames(Path.Combine(dbDir, "wa.db"));
                chatData = ReadChats(msgstore, names, Path.Combine(tmp, "thumbs"));
            }
            catch (SqliteException)
            {
                return AndroidPackageDataErrorCode.AndroidPackageData_DatabaseReadError;
            }
            if (chatData == null)
            {
                return AndroidPackageDataErrorCode.AndroidPackageData_Stopped;
            }
            string jsonPath = Path.Combine(tmp, "android_whatsapp.json");
            File.WriteAllText(jsonPath, chatData.ToString());
            DecryptCompleteEvent?.Invoke(this, jsonPath);
            return AndroidPackageDataErrorCode.AndroidPackageDataSuccess;
        }

        private static SqliteConnection Open(string path)
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }

        private static Dictionary<string, string> ReadContactNames(string waDb)
        {
            var names = new Dictionary<string, string>();
            if (!File.Exists(waDb))
            {
                return names;
            }
            using (var connection = Open(waDb))
            using (var command = new SqliteCommand("SELECT jid, display_name FROM wa_contacts WHERE jid IS NOT NULL AND display_name IS NOT NULL", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    names[reader.GetString(0)] = reader.GetString(1);
                }
            }
            return names;
        }

        /// <summary>The chat data of every chat with messages, or null when stopped.</summary>
        private static JObject ReadChats(string msgstore, Dictionary<string, string> names, string thumbs)
        {
            var sessions = new JArray();
            using (var connection = Open(msgstore))
            {
                var subjects = new Dictionary<string, string>();
                using (var command = new SqliteCommand("SELECT key_remote_jid, subject FROM chat_list", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        subjects[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
                    }
                }
                // The members of each group and broadcast list; an empty jid is this phone's owner.
                var participants = new Dictionary<string, List<string>>();
                using (var command = new SqliteCommand("SELECT gjid, jid FROM group_participants WHERE jid <> ''", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        List<string> members;
                        if (!participants.TryGetValue(reader.GetString(0), out members))
                        {
                            members = new List<string>();
                            participants.Add(reader.GetString(0), members);
                        }
                        members.Add(reader.GetString(1));
                    }
                }
                var chats = new Dictionary<string, JObject>();
                using (var command = new SqliteCommand("SELECT _id, key_remote_jid, key_from_me, data, timestamp, media_wa_type, media_size, media_name, media_duration, remote_resource, latitude, longitude, status, raw_data FROM messages WHERE key_remote_jid IS NOT NULL ORDER BY timestamp, _id", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (_stop)
                        {
                            return null;
                        }
                        string jid = reader.GetString(1);
                        JObject session;
                        if (!chats.TryGetValue(jid, out session))
                        {
                            string subject;
                            subjects.TryGetValue(jid, out subject);
                            int sessionType = jid.EndsWith("@g.us") ? 1 : jid.EndsWith("@broadcast") ? 2 : 0;
                            string contactName;
                            if (sessionType == 0 && names.TryGetValue(jid, out contactName))
                            {
                                subject = contactName;
                            }
                            var chatMembers = new JArray();
                            List<string> members;
                            if (participants.TryGetValue(jid, out members))
                            {
                                foreach (string member in members)
                                {
                                    string memberName;
                                    names.TryGetValue(member, out memberName);
                                    chatMembers.Add(new JObject { ["Jid"] = member, ["MemberName"] = memberName });
                                }
                            }
                            session = new JObject
                            {
                                ["_id"] = chats.Count + 1,
                                ["Jid"] = jid,
                                ["Subject"] = subject,
                                ["SessionType"] = sessionType,
                                ["ProfileImagePath"] = null,
                                ["Deleted"] = null,
                                ["ChatMembers"] = chatMembers,
                                ["ChatMessages"] = new JArray()
                            };
                            chats.Add(jid, session);
                            sessions.Add(session);
                        }
                        ((JArray)session["ChatMessages"]).Add(ReadMessage(reader, jid, names, (JArray)session["ChatMembers"], thumbs));
                    }
                }
            }
            return new JObject { ["Size"] = sessions.Count, ["Chatsessions"] = sessions };
        }

        private static JObject ReadMessage(SqliteDataReader reader, string jid, Dictionary<string, string> names, JArray members, string thumbs)
        {
            bool fromMe = reader.GetInt64(2) == 1;
            string remoteResource = reader.IsDBNull(9) ? null : reader.GetString(9);
            string sender = fromMe ? null : string.IsNullOrEmpty(remoteResource) ? jid : remoteResource;
            string senderName = null;
            if (sender != null)
            {
                names.TryGetValue(sender, out senderName);
                if (!members.Any(m => (string)m["Jid"] == sender))
                {
                    members.Add(new JObject { ["Jid"] = sender, ["MemberName"] = senderName });
                }
            }
            long waType = reader.IsDBNull(5) ? 0 : reader.GetInt64(5);
            int type = MessageType(waType);
            string content = reader.IsDBNull(3) ? null : reader.GetString(3);
            if (waType == 5 && content == null)
            {
                content = string.Format(CultureInfo.InvariantCulture, "{0},{1}", reader.IsDBNull(10) ? 0 : reader.GetDouble(10), reader.IsDBNull(11) ? 0 : reader.GetDouble(11));
            }
            string[] systemInfo = type == 14 && remoteResource != null ? new[] { remoteResource } : null;
            bool groupEvent = !reader.IsDBNull(12) && reader.GetInt64(12) == 6;
            if (groupEvent)
            {
                // A group event: its kind is a code in media_size, the member who did it is the
                // sender, and data holds the new subject, or the jids of the members it is about.
                type = GroupEventType(reader.IsDBNull(6) ? 0 : reader.GetInt64(6));
                string[] about = null;
                if ((type == 22 || type == 24) && !string.IsNullOrEmpty(remoteResource))
                {
                    about = new[] { remoteResource };
                }
                else if ((type == 28 || type == 29 || type == 30) && !string.IsNullOrEmpty(content))
                {
                    about = content.Split(',');
                }
                if (about != null)
                {
                    // The members it is about, also as the notice's text.
                    systemInfo = about;
                    content = string.Join(", ", about.Select(m => names.ContainsKey(m) ? names[m] : m.Split('@')[0]));
                }
            }
            string thumbPath = null;
            if ((type == 1 || type == 3) && !reader.IsDBNull(13))
            {
                thumbPath = Path.Combine(Directory.CreateDirectory(thumbs).FullName, reader.GetInt64(0).ToString(CultureInfo.InvariantCulture) + ".jpg");
                File.WriteAllBytes(thumbPath, (byte[])reader.GetValue(13));
            }
            string mediaName = reader.IsDBNull(7) ? null : reader.GetString(7);
            var sent = DateTimeOffset.FromUnixTimeMilliseconds(reader.GetInt64(4)).LocalDateTime;
            return new JObject
            {
                ["Send_date"] = sent.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                ["Type"] = type,
                ["Content"] = content,
                ["System_Info"] = systemInfo == null ? null : new JArray(systemInfo),
                ["Send_id"] = sender,
                ["Send_name"] = senderName,
                ["Is_from_me"] = fromMe,
                ["Deleted"] = null,
                ["Media_size"] = reader.IsDBNull(6) || groupEvent ? null : reader.GetInt64(6).ToString(CultureInfo.InvariantCulture),
                ["Media_name"] = mediaName,
                ["Media_Duration"] = reader.IsDBNull(8) ? null : reader.GetInt64(8).ToString(CultureInfo.InvariantCulture),
                ["Media_path"] = mediaName == null ? null : "/sdcard/WhatsApp/" + mediaName,
                ["Thumb_path"] = thumbPath,
                ["Send_status"] = 0
            };
        }

        /// <summary>media_wa_type to the module's ChatMsgType number.</summary>
        private static int MessageType(long waType)
        {
            switch (waType)
            {
                case 0: return 0;   // text
                case 1: return 1;   // image
                case 2: return 2;   // audio
                case 3: return 3;   // video
                case 13: return 3;  // gif, played as video
                case 9: return 4;   // document
                case 20: return 6;  // sticker
                case 5: return 8;   // location
                case 4: return 9;   // contact card
                default: return 14; // system message
            }
        }

        /// <summary>A group event's code (media_size of a status 6 row) to the module's ChatMsgType number.</summary>
        private static int GroupEventType(long code)
        {
            switch (code)
            {
                case 1: return 21;  // subject changed
                case 4: return 22;  // joined
                case 20: return 22; // joined through an invite link
                case 5: return 24;  // left
                case 9: return 25;  // broadcast list created
                case 11: return 26; // group created
                case 15: return 28; // made admin
                case 12: return 29; // added
                case 7: return 30;  // removed
                default: return 14; // any other event stays a system message
            }
        }
    }
}
