using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidWhatsApp;
using Tenorshare.Util;
using WhatsApp.Models;
using Xunit;

namespace WhatsApp.Tests
{
    /// <summary>
    /// The scan's data path as WhatsAppDataViewModel.DbAnalysis joins it: the decryptor turns the
    /// backup into JSON, ObjSerializer reads it into the chat models, and the exporter writes them
    /// as one page. (The view model itself holds WPF-typed fields, which this machine cannot load.)
    /// </summary>
    public class ScanTests
    {
        private static ChatData Scan(string backup)
        {
            string jsonPath = null;
            var decrypt = new AndroidWhatsAppDecrypt();
            decrypt.CLIInitAndroidPackageData(Path.Combine(backup, "Logs"), Path.Combine(backup, "config"));
            // Hooked before GetAndroidWhatsAppInfo, which the next assertion expects to have
            // raised the event with the JSON path by the time it returns.
            decrypt.DecryptCompleteEvent += (o, e) => jsonPath = e;
            Assert.Equal(AndroidPackageDataErrorCode.AndroidPackageDataSuccess, decrypt.GetAndroidWhatsAppInfo(backup));
            Assert.Equal(Path.Combine(backup, "TMP", "android_whatsapp.json"), jsonPath);
            return (ChatData)ObjSerializer.JsonToObject(jsonPath, typeof(ChatData));
        }

        [Fact]
        public void ABackupDecryptsIntoTheChatModels()
        {
            // A fresh config folder per test, with the database laid out under
            // SER1/apps/com.whatsapp/db, where the decryptor reads it.
            string backup = Path.Combine(Phone.NewConfigFolder(), "SER1");
            ChatDb.Write(Path.Combine(backup, "apps", "com.whatsapp", "db"));

            var data = Scan(backup);

            // Three sessions: the chat, the group and the broadcast list checked below.
            Assert.Equal(3, data.Size);
            var chat = data.Chatsessions.Single(s => s.Jid == "111@s.whatsapp.net");
            Assert.Equal(WhatsAppSessionType.CHAT_NORMAL, chat.SessionType);
            Assert.Equal("Alice", chat.Subject);
            Assert.Equal(new[] { ChatMsgType.ANDROID_MSG_CONTENT_TEXT, ChatMsgType.ANDROID_MSG_CONTENT_PIC, ChatMsgType.ANDROID_MSG_CONTENT_STICKER, ChatMsgType.ANDROID_MSG_CONTENT_CONTACT_CARD }, chat.ChatMessages.Select(m => m.Type));
            Assert.True(chat.ChatMessages[1].Is_from_me);
            Assert.Equal("/sdcard/WhatsApp/Media/WhatsApp Images/IMG-1.jpg", chat.ChatMessages[1].Media_path);
            Assert.Equal("2048", chat.ChatMessages[1].Media_size);
            // The thumbnail stored in the database is written out as a file; these bytes are only
            // a JPEG start and end marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, File.ReadAllBytes(chat.ChatMessages[1].Thumb_path));
            Assert.Equal(ChatDb.Card, chat.ChatMessages[3].Content);
            // Send_date is en-US text in local time, converted from the millisecond timestamp.
            Assert.True(DateTime.TryParse(chat.ChatMessages[0].Send_date, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), System.Globalization.DateTimeStyles.None, out var sent));
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(ChatDb.Day).LocalDateTime, sent);
            var group = data.Chatsessions.Single(s => s.Jid == "g1@g.us");
            Assert.Equal(WhatsAppSessionType.CHAT_GROUP, group.SessionType);
            Assert.Equal("Family", group.Subject);
            Assert.Equal("Bob", group.ChatMembers.Single(m => m.Jid == "222@s.whatsapp.net").MemberName);
            Assert.Equal("Bob", group.ChatMessages[0].Send_name);
            Assert.Equal(new[] { ChatMsgType.ANDROID_MSG_CONTENT_GROUP_CHANGE_SUBJECT, ChatMsgType.ANDROID_MSG_CONTENT_GROUP_LEFT }, group.ChatMessages.Skip(1).Select(m => m.Type));
            // A subject change carries who made it and the new subject.
            Assert.Equal(new[] { "222@s.whatsapp.net", "Family" }, new[] { group.ChatMessages[1].Send_id, group.ChatMessages[1].Content });
            Assert.Equal(new[] { "333@s.whatsapp.net" }, group.ChatMessages[2].System_Info);
            var list = data.Chatsessions.Single(s => s.Jid == "555@broadcast");
            Assert.Equal(WhatsAppSessionType.CHAT_BROADCAST, list.SessionType);
            // A broadcast member without a contact name keeps a null name.
            Assert.Equal(new[] { "Alice", null }, list.ChatMembers.Select(m => m.MemberName));
        }

        [Fact]
        public void TwoChatsExportToOnePageWithEachHeaderAndTheMessagesInTimeOrder()
        {
            // Dates are in the decryptor's en-US form, whatever the machine's culture.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // en-GB reads 01/13/2024 as month 13, so the ordering checked below holds only if
            // dates are read as en-US whatever the current culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
            string folder = Phone.NewConfigFolder();
            string thumb = Path.Combine(folder, "thumb.jpg");
            File.WriteAllText(thumb, "jpeg");
            var sessions = new List<Chatsession>
            {
                new Chatsession
                {
                    // Messages are listed out of time order and in two date forms, so the page has
                    // to sort them itself.
                    Jid = "111@s.whatsapp.net", SessionType = WhatsAppSessionType.CHAT_NORMAL,
                    ChatMessages = new List<ChatMessage>
                    {
                        new ChatMessage { Send_date = "01/13/2024 10:00:00", Type = ChatMsgType.ANDROID_MSG_CONTENT_TEXT, Content = "second <b>", Send_id = "111@s.whatsapp.net" },
                        new ChatMessage { Send_date = "2024-01-01 10:00:00", Type = ChatMsgType.ANDROID_MSG_CONTENT_TEXT, Content = "first", Is_from_me = true },
                        new ChatMessage { Send_date = "2024-01-01 11:00:00", Type = ChatMsgType.ANDROID_MSG_CONTENT_NONE },
                        new ChatMessage { Send_date = "2024-01-02 11:00:00", Type = ChatMsgType.ANDROID_MSG_CONTENT_CONTACT_CARD, Content = ChatDb.Card },
                        new ChatMessage { Send_date = "2024-01-02 12:00:00", Type = ChatMsgType.ANDROID_MSG_CONTENT_PIC, Thumb_path = thumb },
                        // The chat view gives a location without a thumbnail the app's own pin icon.
                        new ChatMessage { Send_date = "2024-01-02 13:00:00", Type = ChatMsgType.ANDROID_MSG_CONTENT_LOCATION, Content = "52.5,13.4", Thumb_path = "/WhatsApp;component/Themes/Icons/position@2x.png" },
                    }
                },
                new Chatsession
                {
                    Jid = "g1@g.us", SessionType = WhatsAppSessionType.CHAT_GROUP,
                    ChatMembers = new List<ChatMember> { new ChatMember { Jid = "222@s.whatsapp.net", MemberName = "Bob" }, new ChatMember { Jid = "333@s.whatsapp.net" } },
                    ChatMessages = new List<ChatMessage>
                    {
                        new ChatMessage { Send_date = "2024-01-03 10:00:00", Type = ChatMsgType.ANDROID_MSG_CONTENT_GROUP_LEFT, Content = "333 left" },
                    }
                }
            };
            string page = Path.Combine(folder, "WhatsApp.html");
            bool stop = false;

            try
            {
                WhatsApp.Helper.ChatSessionSerializer.ChatSessionToHtml(page, sessions, "X1", ref stop);
            }
            finally
            {
                // Restored even if the export throws, since the changed culture would otherwise
                // stay on the thread for the next test.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }

            string html = File.ReadAllText(page);
            Assert.StartsWith("<!DOCTYPE html>", html);
            Assert.Contains("<h1 style=\"text-align: center;vertical-align: middle;\">X1</h1>", html);
            // A one-to-one header shows the number part of the jid; a group lists member names,
            // falling back to the number for a member without one.
            Assert.Contains(">To: 111</h4>", html);
            Assert.Contains(">To: Bob, 333</h4>", html);
            // Content is HTML-encoded, and "first" must come before the 13 January message
            // although it is listed after it.
            Assert.True(html.IndexOf("first") < html.IndexOf("second &lt;b&gt;"));
            Assert.True(html.IndexOf("To: 111") < html.IndexOf("To: Bob"));
            // Own messages are right-aligned; group notices are centred.
            Assert.Contains("text-align: right;", html);
            Assert.Contains("margin: 10px 0; text-align: center;", html);
            Assert.Contains(">333 left</div>", html);
            Assert.Contains("+49 15 11", html);
            // A local thumbnail is linked as a file URI, while the pin icon's resource path is
            // left out of the page.
            Assert.Contains("src=\"" + new Uri(thumb).AbsoluteUri + "\"", html);
            Assert.Contains("[Location] 52.5,13.4", html);
            Assert.DoesNotContain("component/Themes", html);
            // The NONE-type message is not written at all.
            Assert.DoesNotContain("2024-01-01 11:00:00", html);
        }
    }
}
