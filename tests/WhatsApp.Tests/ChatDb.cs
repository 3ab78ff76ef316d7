using System.IO;
using Microsoft.Data.Sqlite;

namespace WhatsApp.Tests
{
    /// <summary>
    /// Writes a msgstore.db and wa.db of three chats: a one-to-one chat with a named contact (a text,
    /// a picture with its thumbnail, a sticker and a contact card), a group with a subject (a text, a
    /// subject change and a member who left) and an unnamed broadcast list of my messages.
    /// </summary>
    internal static class ChatDb
    {
        public const long Day = 1700000000000;

        public const string Card = "BEGIN:VCARD\nVERSION:3.0\nFN:Carol\nitem1.TEL;waid=491511:+49 15 11\nEND:VCARD";

        public static void Write(string dbFolder)
        {
            Directory.CreateDirectory(dbFolder);
            Run(Path.Combine(dbFolder, "msgstore.db"),
                "CREATE TABLE messages(_id INTEGER PRIMARY KEY, key_remote_jid TEXT, key_from_me INTEGER, data TEXT, timestamp INTEGER, media_wa_type INTEGER, media_size INTEGER, media_name TEXT, media_duration INTEGER, remote_resource TEXT, latitude REAL, longitude REAL, status INTEGER, raw_data BLOB);" +
                "CREATE TABLE chat_list(key_remote_jid TEXT, subject TEXT);" +
                "CREATE TABLE group_participants(gjid TEXT, jid TEXT);" +
                "INSERT INTO chat_list VALUES ('111@s.whatsapp.net', NULL), ('g1@g.us', 'Family'), ('555@broadcast', NULL);" +
                "INSERT INTO group_participants VALUES ('g1@g.us', '222@s.whatsapp.net'), ('g1@g.us', ''), ('555@broadcast', '111@s.whatsapp.net'), ('555@broadcast', '444@s.whatsapp.net'), ('555@broadcast', '');" +
                "INSERT INTO messages(key_remote_jid, key_from_me, data, timestamp, media_wa_type, media_size, media_name, remote_resource, status, raw_data) VALUES " +
                "('111@s.whatsapp.net', 0, 'hi there', " + Day + ", 0, NULL, NULL, NULL, 0, NULL)," +
                "('111@s.whatsapp.net', 1, NULL, " + (Day + 60000) + ", 1, 2048, 'Media/WhatsApp Images/IMG-1.jpg', NULL, 0, X'FFD8FFD9')," +
                "('111@s.whatsapp.net', 0, NULL, " + (Day + 61000) + ", 20, 900, 'Media/WhatsApp Stickers/S-1.webp', NULL, 0, NULL)," +
                "('111@s.whatsapp.net', 0, '" + Card + "', " + (Day + 62000) + ", 4, NULL, NULL, NULL, 0, NULL)," +
                "('g1@g.us', 0, 'hello all', " + (Day + 120000) + ", 0, NULL, NULL, '222@s.whatsapp.net', 0, NULL)," +
                "('g1@g.us', 0, 'Family', " + (Day + 121000) + ", 0, 1, NULL, '222@s.whatsapp.net', 6, NULL)," +
                "('g1@g.us', 0, NULL, " + (Day + 122000) + ", 0, 5, NULL, '333@s.whatsapp.net', 6, NULL)," +
                "('555@broadcast', 1, 'to all', " + (Day + 180000) + ", 0, NULL, NULL, NULL, 0, NULL);");
            Run(Path.Combine(dbFolder, "wa.db"),
                "CREATE TABLE wa_contacts(jid TEXT, display_name TEXT);" +
                "INSERT INTO wa_contacts VALUES ('111@s.whatsapp.net', 'Alice'), ('222@s.whatsapp.net', 'Bob'), ('333@s.whatsapp.net', 'Carl');");
        }

        private static void Run(string path, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
            {
                connection.Open();
                using (var command = new SqliteCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
