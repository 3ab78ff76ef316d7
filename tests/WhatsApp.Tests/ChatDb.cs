using System.IO;
using Microsoft.Data.Sqlite;

namespace WhatsApp.Tests
{
    /// <summary>Writes a msgstore.db and wa.db of two chats: a one-to-one chat with a text and an image, and a group with a subject.</summary>
    internal static class ChatDb
    {
        public const long Day = 1700000000000;

        public static void Write(string dbFolder)
        {
            Directory.CreateDirectory(dbFolder);
            Run(Path.Combine(dbFolder, "msgstore.db"),
                "CREATE TABLE messages(_id INTEGER PRIMARY KEY, key_remote_jid TEXT, key_from_me INTEGER, data TEXT, timestamp INTEGER, media_wa_type INTEGER, media_size INTEGER, media_name TEXT, media_duration INTEGER, remote_resource TEXT, latitude REAL, longitude REAL);" +
                "CREATE TABLE chat_list(key_remote_jid TEXT, subject TEXT);" +
                "INSERT INTO chat_list VALUES ('111@s.whatsapp.net', NULL), ('g1@g.us', 'Family');" +
                "INSERT INTO messages(key_remote_jid, key_from_me, data, timestamp, media_wa_type, media_size, media_name, remote_resource) VALUES " +
                "('111@s.whatsapp.net', 0, 'hi there', " + Day + ", 0, NULL, NULL, NULL)," +
                "('111@s.whatsapp.net', 1, NULL, " + (Day + 60000) + ", 1, 2048, 'Media/WhatsApp Images/IMG-1.jpg', NULL)," +
                "('g1@g.us', 0, 'hello all', " + (Day + 120000) + ", 0, NULL, NULL, '222@s.whatsapp.net');");
            Run(Path.Combine(dbFolder, "wa.db"),
                "CREATE TABLE wa_contacts(jid TEXT, display_name TEXT);" +
                "INSERT INTO wa_contacts VALUES ('222@s.whatsapp.net', 'Bob');");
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
