/*
 * Turns recovered chat sessions into HTML pages. ChatSessionToHtml puts every session into one
 * document, and ItemSessionToHtml writes one file per session into a folder. Both build an element
 * tree from the ChatSessionSerializer types: a title block, then for each session a "To:" header
 * and one SessionBox per message, sorted by parsed send time, with content picked from the message
 * type. The caller's stop flag is passed by reference and read before each session and each
 * message, so setting it ends the run early, and what was built up to then is still written.
 * ItemSessionToHtml picks its file names through GenerateFileName, which checks what is already on
 * disk, and can report progress through an optional callback.
 */
using ChatSessionSerializer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.IO;
using System.Text;
using WhatsApp.Models;
using WhatsApp.Manager;
using VCardReader;

namespace WhatsApp.Helper
{
    /// <summary>
    /// Holds only static methods and keeps no fields, so each call builds its own Document.
    /// Separate calls have in common only the files they write and the instance returned by
    /// ChatUserManager.GetInstance(), which they use to look up names.
    /// </summary>
    public class ChatSessionSerializer
    {
        /// <summary>
        /// Writes all sessions into the single file fileName, replacing a file already there
        /// because it opens with FileMode.Create. A null data list returns without touching the
        /// file. An empty list still writes a page with the title and an empty chat block.
        /// Exceptions from date parsing, GetElement or the file write are not caught here. Failures
        /// inside a message-type case are logged, and the box is still added without the content
        /// that case would have set.
        /// </summary>
        public static void ChatSessionToHtml(string fileName, List<Chatsession> data, string title,ref bool stop)
        {
            // Everything, including the file write, sits inside this check, so a null list
            // produces no output and no error.
            if (data != null)
            {
                // The document is rendered only at the very end by doc.ToString(), after body has
                // been filled through the reference stored in HtmlBody here.
                Document doc = new Document();
                Body body = new Body();
                doc.HtmlBody = body;

                DivElement mainDiv = new DivElement();
                mainDiv.SetId("main");

                DivElement titleDiv = new DivElement();
                // The caller's title becomes the h1 heading, centred above all sessions.
                Element titleEle = new Element("h1");
                titleEle.Content = title;
                titleEle.SetStyle("text-align: center;vertical-align: middle;");
                Element titleSubEle = new Element("h3");
                // The h3 subtitle is left empty in this single-file output. ItemSessionToHtml
                // fills the same slot from its localization callback.
                titleSubEle.Content = "";
                titleSubEle.SetStyle("text-align: center;vertical-align: middle;");
                titleDiv.AddElement(titleEle);
                titleDiv.AddElement(titleSubEle);
                mainDiv.AddElement(titleDiv);

                DivElement chatDiv = new DivElement();
                // One chatDiv holds every session in turn. Each session goes in as its own block
                // with a rule under it, so the page reads as a column of conversations between
                // 200px side margins.
                chatDiv.SetStyle("margin-left: 200px; margin-right: 200px; vertical-align:middle;text-align: center;");
                chatDiv.SetId("chat");

                foreach (Chatsession session in data)
                {
                    // Checked before each session. Breaking here still falls through to the file
                    // write after the loop, so a stopped run leaves a file with the sessions
                    // finished so far.
                    if(stop)
                    {
                        break;
                    }
                    DivElement subDiv = new DivElement();
                    // In this single-page output every session's header div gets this same id, so
                    // the page carries it once per session.
                    subDiv.SetId("div_SessionsTitle");//在js上使用该标识，为了标识a链接的位置
                    Element title1 = new Element("h4");

                    StringBuilder sb = new StringBuilder();

                    // Groups and broadcasts get a list of member names as the header. Every other
                    // session type uses the subject or, failing that, a name derived from the
                    // session Jid.
                    if (session.SessionType == WhatsAppSessionType.CHAT_GROUP ||session.SessionType == WhatsAppSessionType.CHAT_BROADCAST)
                    {
                        if (session.ChatMembers != null)
                        {
                            // ForEach runs in list order, so member names appear in the order the
                            // members are stored.
                            session.ChatMembers.ForEach(p =>
                            {
                                // Each member first gets the name the user manager holds for its
                                // Jid, and a non-empty MemberName on the member overrides it. A
                                // null or empty result still adds its separator, giving entries
                                // like "A, , C".
                                string person = ChatUserManager.GetInstance().GetUser(p.Jid);
                                if(!string.IsNullOrEmpty(p.MemberName))
                                {
                                    person = p.MemberName;
                                }
                                sb.Append(person);
                                sb.Append(", ");
                            });

                            // Drops the final ", " left by the loop. Members A and B build "A, B,
                            // ", which becomes "A, B". With no members sb stays empty, the check
                            // fails, and the header reads just "To: ".
                            if (sb.Length >= 2)
                            {
                                sb.Remove(sb.Length - 2, 2);
                            }
                        }
                    }
                    else
                    {
                        string subject = session.Subject;
                        // A non-empty subject wins. Otherwise Util.SendId2Name turns the session
                        // Jid into a display name.
                        if(string.IsNullOrEmpty(session.Subject))
                        {
                            subject = Util.SendId2Name(session.Jid);
                        }
                        sb.Append(subject);
                    }
                    // The header is "To: " plus the text built above, for example "To: A, B" for a
                    // two-member group or "To: " followed by the subject for a named chat.
                    title1.Content = "To: " + sb.ToString();

                    title1.SetStyle("text-align: left");
                    subDiv.AddElement(title1);

                    DivElement sepLine = new DivElement();
                    // sepLine is the block for one session: the header first, then one element per
                    // kept message, with a grey bottom border separating it from the next session.
                    sepLine.SetStyle("margin-top: 20px;border-bottom: 1px solid rgb(207, 207, 207);");
                    sepLine.AddElement(subDiv);

                    // A null message list leaves the session with just its header. Its block is
                    // still added to the page below.
                    if (session.ChatMessages != null)
                    {
                        // Send_date is parsed with en-US rules, whatever the machine's culture. A
                        // string that does not parse throws out of this method, since nothing here
                        // catches it, and no file is written. OrderBy is stable, so messages with
                        // equal times keep their stored order.
                        foreach (ChatMessage msg in session.ChatMessages.OrderBy(p => DateTime.Parse(p.Send_date, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"))))
                        {
                            // Checked before each message. A stop here ends this session's
                            // messages, and the session check then ends the outer loop, so the
                            // partial session is still written.
                            if(stop)
                            {
                                break;
                            }
                            // A message is kept unless it is typed ANDROID_MSG_CONTENT_NONE and
                            // also has no content. A NONE message with content, or any type
                            // without a case below, still gets a box with sender and time but no
                            // content from the switch.
                            if (msg.Type != ChatMsgType.ANDROID_MSG_CONTENT_NONE || msg.Content != null)
                            {
                                SessionBox box = new SessionBox();
                                    // The time is shown exactly as stored in Send_date. Only the
                                    // sort key is parsed in this method, while ItemSessionToHtml
                                    // also reformats the shown time.
                                    box.SessionTime = msg.Send_date;
                                    // The stored sender name is preferred. An empty or null one
                                    // falls back to a name derived from Send_id.
                                    if (string.IsNullOrEmpty(msg.Send_name))
                                    {
                                        box.Sender = Util.SendId2Name(msg.Send_id);
                                    }
                                    else
                                    {
                                        box.Sender = msg.Send_name;
                                    }
                                    // FromMe starts as the message's own flag. The notice cases
                                    // below overwrite it with null, which separates notices from
                                    // the messages sent by either side.
                                    box.FromMe = msg.Is_from_me;
                                
                                // Each case fills box.Content inside its own try, so a failure in
                                // one message is logged with the case name and the loop goes on.
                                // The box is still added after the switch.
                                switch (msg.Type)
                                {
                                    //文本
                                    case ChatMsgType.ANDROID_MSG_CONTENT_TEXT:
                                        {
                                            // The raw message text becomes the box content.
                                            // Deleted messages are not coloured here, unlike in
                                            // ItemSessionToHtml.
                                            try
                                            {                                                
                                                TextSession textSession = new TextSession();
                                                textSession.Text = msg.Content;
                                                box.Content = textSession;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_TEXT", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    //图片
                                    case ChatMsgType.ANDROID_MSG_CONTENT_PIC:
                                        {
                                            try
                                            {
                                                // The image is built straight from Thumb_path with
                                                // no existence check. Anything the ImageSession
                                                // constructor throws is logged, and this case then
                                                // sets no content.
                                                ImageSession img = new ImageSession(msg.Thumb_path);
                                                box.Content = img;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_PIC", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    //贴图
                                    case ChatMsgType.ANDROID_MSG_CONTENT_STICKER:
                                        {
                                            try
                                            {
                                                ImageSession sticker = null;
                                                // File.Exists returns false for a null or empty path
                                                // as well as for a missing file. Any of these falls
                                                // back to the default sticker under the
                                                // application's config\icons folder.
                                                if (File.Exists(msg.Thumb_path))
                                                {
                                                    sticker = new ImageSession(msg.Thumb_path);
                                                }
                                                else
                                                {
                                                    // The fallback path is built from the application
                                                    // base directory, so it does not depend on the
                                                    // current working directory.
                                                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "icons", "defaultSticker.webp");
                                                    sticker = new ImageSession(path);
                                                }
                                                box.Content = sticker;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_STICKER", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    //语音
                                    case ChatMsgType.ANDROID_MSG_CONTENT_AUDIO:
                                        {
                                            try
                                            {
                                                // Media cases pass "right" for the user's own
                                                // messages and "left" for others, next to the FromMe
                                                // flag already set on the box.
                                                string direction = "left";
                                                if (msg.Is_from_me)
                                                {
                                                    direction = "right";
                                                }
                                                // Only the duration from Media_Duration is passed
                                                // in, and the second argument is null.
                                                AudioSession audio = new AudioSession(msg.Media_Duration, null, direction);
                                                box.Content = audio;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_AUDIO", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    //视频
                                    case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO:
                                        {
                                            try
                                            {
                                                string direction = "left";
                                                if (msg.Is_from_me)
                                                {
                                                    direction = "right";
                                                }
                                                // Video content is set only when Media_size is
                                                // present. Without a size the box is added with no
                                                // content from this case, even though Media_name may
                                                // be set.
                                                if (msg.Media_size != null)
                                                {
                                                    // The shown name is TSGetFileName applied to
                                                    // Media_name, and the size is whatever
                                                    // Media_size.ToString() prints, without unit
                                                    // formatting.
                                                    VideoSession video = new VideoSession(msg.Media_name.TSGetFileName(),
                                                                                              msg.Media_size.ToString(), direction);
                                                    box.Content = video;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_VIDEO", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    //附件
                                    case ChatMsgType.ANDROID_MSG_CONTENT_FILE_ATTACH:
                                        {
                                            try
                                            {
                                                string direction = "left";
                                                if (msg.Is_from_me)
                                                {
                                                    direction = "right";
                                                }

                                                // As with video, an attachment without Media_size
                                                // gets no content. A failure in TSGetFileName or the
                                                // constructor is logged by the catch.
                                                if (msg.Media_size != null)
                                                {
                                                    FileSession file = new FileSession(msg.Media_name.TSGetFileName(), msg.Media_size.ToString(), direction);
                                                    box.Content = file;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_FILE_ATTACH", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    //位置
                                    case ChatMsgType.ANDROID_MSG_CONTENT_LOCATION:
                                        {
                                            try
                                            {
                                                string direction = "left";
                                                if (msg.Is_from_me)
                                                {
                                                    direction = "right";
                                                }

                                                // The location box receives the message text and the
                                                // thumbnail path together, with the same left/right
                                                // direction rule as the other media.
                                                LocationSession localSession = new LocationSession(msg.Content,
                                                    msg.Thumb_path, direction);
                                                box.Content = localSession;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_LOCATION", ex.Message, ex);
                                            }

                                        }
                                        break;

                                    //名片
                                    case ChatMsgType.ANDROID_MSG_CONTENT_CONTACT_CARD:
                                        {
                                            try
                                            {
                                                string direction = "left";
                                                if (msg.Is_from_me)
                                                {
                                                    direction = "right";
                                                }
                                                // The message content is read as vCard text into
                                                // card. A null Content makes the StringReader
                                                // constructor throw ArgumentNullException, and the
                                                // catch logs it, so the box is added without a card.
                                                ContactInfo info = new ContactInfo();
                                                VCard card = new VCard();
                                                using (TextReader reader = new StringReader(msg.Content))
                                                {
                                                    new VCardReader.VCardReader().ReadInto(card, reader);
                                                }
                                                // The name comes from the card's formatted name.
                                                // Only the first phone number is used, and a card
                                                // with no phones leaves Description at whatever
                                                // ContactInfo starts with.
                                                info.Name = card.FormattedName;
                                                if (card.Phones.Count > 0)
                                                {
                                                    info.Description = card.Phones[0].FullNumber;
                                                }
                                                

                                                // The card session gets the name, the description
                                                // (the first phone, if any), the direction and
                                                // info.TypeString.
                                                VCardSession cardInfo = new VCardSession(info.Name, info.Description, direction, info.TypeString);
                                                box.Content = cardInfo;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_CONTACT_CARD", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    // Instant videos and the other fixed-text notices below show
                                    // the type's own name as their text, not msg.Content, and set
                                    // FromMe to null.
                                    case ChatMsgType.ANDROID_MSG_CONTENT_INSTANT_VIDEO:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_INSTANT_VIDEO" };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_INSTANT_VIDEO", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_CALL:
                                        {
                                            try
                                            {
                                                // Calls differ from the fixed-text notices: the
                                                // stored message content itself becomes the notice
                                                // text.
                                                box.Content = new NotifySession { Text = msg.Content };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_CALL", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_VOICE_CALL:
                                        {
                                            try
                                            {
                                                // Voice calls, video calls, payment types, system
                                                // messages and the remaining fixed-text cases all
                                                // follow the same pattern: the literal type name as
                                                // text and FromMe set to null.
                                                box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_VOICE_CALL" };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_VOICE_CALL", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO_CALL:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_VIDEO_CALL" };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_VIDEO_CALL", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_RED_PACKET:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_RED_PACKET" };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_RED_PACKET", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_MONEY_TRANSFER:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_MONEY_TRANSFER" };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_MONEY_TRANSFER", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_SYSTEM_MESSAGE:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_SYSTEM_MESSAGE" };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_SYSTEM_MESSAGE", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_PIC_AND_TEXT:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_PIC_AND_TEXT" };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_PIC_AND_TEXT", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO_AND_TEXT:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_VIDEO_AND_TEXT" };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_VIDEO_AND_TEXT", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_COUPONS_CARD:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_COUPONS_CARD" };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_COUPONS_CARD", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_EMOJI:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_EMOJI" };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_EMOJI", ex.Message, ex);
                                            }
                                        }
                                        break;


                                    case ChatMsgType.ANDROID_MSG_CONTENT_SMALL_APP:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_SMALL_APP" };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_SMALL_APP", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_SUBSCRIBE_NEWS:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_SUBSCRIBE_NEWS" };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_SUBSCRIBE_NEWS", ex.Message, ex);
                                            }
                                        }
                                        break;

                                    // Group events (subject change, add-in, left, broadcast,
                                    // create, self add) show their stored content as the notice
                                    // text, so the wording comes from the recovered data.
                                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_CHANGE_SUBJECT:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = msg.Content };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_CHANGE_SUBJECT", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_ADD_IN:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = msg.Content };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_ADD_IN", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_ONE_TO_ONE_ADD:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = msg.Content };
                                                box.FromMe = null;
                                                // continue jumps to the next message before the box
                                                // is added below, so one-to-one add events never
                                                // appear in the page.
                                                continue;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_ONE_TO_ONE_ADD", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_LEFT:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = msg.Content };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_LEFT", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_BROADCAST:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = msg.Content };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_BROADCAST", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_CREATE:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = msg.Content };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_CREATE", ex.Message, ex);
                                            }
                                        }
                                        break;
                                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_SELF_ADD:
                                        {
                                            try
                                            {
                                                box.Content = new NotifySession { Text = msg.Content };
                                                box.FromMe = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_SELF_ADD", ex.Message, ex);
                                            }
                                        }
                                        break;
                                }
                                // Runs for every kept message after the switch, including ones
                                // whose case logged a failure. GetElement is not inside a try, so
                                // an exception from it leaves this method and no file is written.
                                sepLine.AddElement(box.GetElement());
                            }
                        }
                    }

                    // The session block goes in whether or not any message was added, so every
                    // session of the list shows at least its header.
                    chatDiv.AddElement(sepLine);
                }
                // The chat block and main block are attached only after every session has been
                // processed, so the tree is complete when it is rendered.
                mainDiv.AddElement(chatDiv);
                body.AddElement(mainDiv);
                // Written only after all sessions are built. An exception earlier leaves an
                // existing file at fileName untouched, while reaching this point truncates it
                // through FileMode.Create.
                using (FileStream stream = new FileStream(fileName, FileMode.Create))
                {
                    // Encoding.UTF8.GetBytes emits no byte order mark, so the file holds just the
                    // UTF-8 bytes of the rendered document.
                    byte[] bytes = Encoding.UTF8.GetBytes(doc.ToString());

                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
            }
        }

        /// <summary>
        /// Writes one HTML file per session into targetFolder. Each session runs in its own try, so
        /// a failure (an unparseable Send_date, a rendering error or a write error) is logged and
        /// the loop moves on, leaving no file for that session. Unlike ChatSessionToHtml, it
        /// reformats times, colours deleted text, fills the subtitle through Localization and
        /// reports progress. A null data list does nothing, not even the final report of 100.
        /// </summary>
        public static void ItemSessionToHtml(string targetFolder, List<Chatsession> data, string title, ref bool stop, Func<string,string> Localization,Action<double> ProgressAction = null)
        {
            // Path of the page for the current session, chosen afresh near the end of every
            // iteration.
            string htmlFileName = string.Empty;
            // sessionIndex is the 1-based number of the session being built, and chatIndex the
            // 1-based number of the current message within it. Both feed the progress percentage.
            int sessionIndex = 0;
            int chatIndex = 0;
            if (data != null)
            {
                foreach (Chatsession session in data)
                {
                    try
                    {
                        // Incremented before the stop check, so the count includes the session the
                        // run stops at. chatIndex restarts at zero for every session.
                        sessionIndex++;
                        chatIndex = 0;
                        // On stop, files already written stay and no further files are made. The
                        // loop exit still reaches the final ProgressAction(100).
                        if (stop)
                        {
                            break;
                        }
                        // Each session gets a fresh Document and element tree, so nothing carries
                        // over from the previous page.
                        Document doc = new Document();
                        Body body = new Body();
                        doc.HtmlBody = body;

                        DivElement mainDiv = new DivElement();
                        mainDiv.SetId("main");

                        DivElement titleDiv = new DivElement();
                        Element titleEle = new Element("h1");
                        titleEle.Content = title;
                        titleEle.SetStyle("text-align: center;vertical-align: middle;");
                        Element titleSubEle = new Element("h3");

                        // The subtitle comes from the caller's Localization callback under the key
                        // "recover_pc_data_title_search". With no callback the subtitle content is
                        // null.
                        titleSubEle.Content = Localization == null ? null : Localization("recover_pc_data_title_search");
                        titleSubEle.SetStyle("text-align: center;vertical-align: middle;");
                        titleDiv.AddElement(titleEle);
                        titleDiv.AddElement(titleSubEle);
                        mainDiv.AddElement(titleDiv);

                        DivElement chatDiv = new DivElement();
                        chatDiv.SetStyle("margin-left: 200px; margin-right: 200px; vertical-align:middle;text-align: center;");
                        chatDiv.SetId("chat");
                        DivElement subDiv = new DivElement();
                        // Each page holds one session, so this id appears once per file here.
                        subDiv.SetId("div_SessionsTitle");//在js上使用该标识，为了标识a链接的位置
                        Element title1 = new Element("h4");

                        StringBuilder sb = new StringBuilder();

                        // The header follows the same rules as in ChatSessionToHtml: a member list
                        // for groups and broadcasts, the subject or a Jid-derived name otherwise.
                        if (session.SessionType == WhatsAppSessionType.CHAT_GROUP || session.SessionType == WhatsAppSessionType.CHAT_BROADCAST)
                        {
                            if (session.ChatMembers != null)
                            {
                                session.ChatMembers.ForEach(p =>
                                {
                                    // A non-empty MemberName overrides the name the user manager
                                    // returns for this member's Jid.
                                    string person = ChatUserManager.GetInstance().GetUser(p.Jid);
                                    if (!string.IsNullOrEmpty(p.MemberName))
                                    {
                                        person = p.MemberName;
                                    }
                                    sb.Append(person);
                                    sb.Append(", ");
                                });
                                // Trims the last ", ", so three members build "A, B, C, " and end
                                // as "A, B, C". An empty member list leaves the header as "To: ".
                                if (sb.Length >= 2)
                                {
                                    sb.Remove(sb.Length - 2, 2);
                                }
                            }
                        }
                        else
                        {
                            string subject = session.Subject;
                            if(string.IsNullOrEmpty(session.Subject))
                            {
                                // Used only when the subject is empty or null, so a one-to-one
                                // chat without a subject is headed by the name derived from its
                                // Jid.
                                subject = Util.SendId2Name(session.Jid);
                            }
                            sb.Append(subject);
                        }
                        title1.Content = "To: " + sb.ToString();
                        title1.SetStyle("text-align: left");
                        subDiv.AddElement(title1);

                        DivElement sepLine = new DivElement();
                        sepLine.SetStyle("margin-top: 20px;border-bottom: 1px solid rgb(207, 207, 207);");
                        // The header div comes first in the session block, and message boxes are
                        // appended after it in sorted order.
                        sepLine.AddElement(subDiv);

                        // A session with no message list still gets a page with only its header,
                        // provided the file write succeeds.
                        if (session.ChatMessages != null)
                        {
                            // Sorting parses every Send_date with en-US rules. One unparseable
                            // value throws when the loop starts, the outer catch logs it, and no
                            // page is written for this session.
                            foreach (ChatMessage msg in session.ChatMessages.OrderBy(p => DateTime.Parse(p.Send_date,System.Globalization.CultureInfo.CreateSpecificCulture("en-US"))))
                            {
                                // Counted before the stop check and the filter, so skipped
                                // messages still advance chatIndex. If message 3 of 10 is filtered
                                // out, the next report uses 4 of 10.
                                chatIndex++;
                                // A stop mid-session ends this session's messages. The page built
                                // so far is still written below, and the next session's check ends
                                // the run.
                                if (stop)
                                {
                                    break;
                                }
                                // The same filter as in ChatSessionToHtml: only a NONE-typed
                                // message with null content is dropped.
                                if (msg.Type != ChatMsgType.ANDROID_MSG_CONTENT_NONE || msg.Content != null)
                                {
                                    SessionBox box = new SessionBox();
                                    // Send_date is parsed again with en-US rules and printed as
                                    // year-month-day with 24-hour time, so 2:07:09 PM shows as
                                    // 14:07:09. Every page therefore uses one time layout,
                                    // whatever the stored text looked like.
                                    box.SessionTime = DateTime.Parse(msg.Send_date, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")).ToString("yyyy-MM-dd HH:mm:ss");

                                    // An empty or null Send_name falls back to the name derived
                                    // from Send_id.
                                    if (string.IsNullOrEmpty(msg.Send_name))
                                    {
                                        box.Sender = Util.SendId2Name(msg.Send_id);
                                    }
                                    else
                                    {
                                        box.Sender = msg.Send_name;
                                    }
                                    // FromMe keeps the message's flag unless a notice case below
                                    // sets it to null.
                                    box.FromMe = msg.Is_from_me;
                                    // The same cases as in ChatSessionToHtml. Each is wrapped so a
                                    // failure is logged and the message still gets a box and a
                                    // progress report.
                                    switch (msg.Type)
                                    {
                                        //文本
                                        case ChatMsgType.ANDROID_MSG_CONTENT_TEXT:
                                            {
                                                try
                                                {
                                                    TextSession textSession = new TextSession();
                                                    textSession.Text = msg.Content;
                                                    // Only the exact, case-sensitive value "deleted"
                                                    // colours the text red. Anything else, including
                                                    // null, gives black.
                                                    if(msg.Deleted == "deleted")
                                                    {
                                                        textSession.Forground = new SolidColorBrush(Colors.Red);
                                                    }
                                                    else
                                                    {
                                                        textSession.Forground = new SolidColorBrush(Colors.Black);
                                                    }
                                                    box.Content = textSession;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_TEXT", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        //图片
                                        case ChatMsgType.ANDROID_MSG_CONTENT_PIC:
                                            {
                                                try
                                                {
                                                    // The image comes straight from Thumb_path. A
                                                    // constructor failure is logged, and the box is
                                                    // added without content.
                                                    ImageSession img = new ImageSession(msg.Thumb_path);
                                                    box.Content = img;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_PIC", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        //贴图
                                        case ChatMsgType.ANDROID_MSG_CONTENT_STICKER:
                                            {
                                                try
                                                {
                                                    ImageSession sticker = null;
                                                    // A missing, null or empty thumbnail path falls back
                                                    // to the default sticker under the application's
                                                    // config\icons folder.
                                                    if (File.Exists(msg.Thumb_path))
                                                    {
                                                        sticker = new ImageSession(msg.Thumb_path);
                                                    }
                                                    else
                                                    {
                                                        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "icons", "defaultSticker.webp");
                                                        sticker = new ImageSession(path);
                                                    }
                                                    box.Content = sticker;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_STICKER", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        //语音
                                        case ChatMsgType.ANDROID_MSG_CONTENT_AUDIO:
                                            {
                                                try
                                                {
                                                    // "right" for the user's own messages, "left" for
                                                    // everyone else.
                                                    string direction = "left";
                                                    if (msg.Is_from_me)
                                                    {
                                                        direction = "right";
                                                    }
                                                    // Only the duration is passed, with null as the
                                                    // second argument.
                                                    AudioSession audio = new AudioSession(msg.Media_Duration, null, direction);
                                                    box.Content = audio;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_AUDIO", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        //视频
                                        case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO:
                                            {
                                                try
                                                {
                                                    string direction = "left";
                                                    if (msg.Is_from_me)
                                                    {
                                                        direction = "right";
                                                    }
                                                    // Without Media_size the video box is added with no
                                                    // content from this case.
                                                    if (msg.Media_size != null)
                                                    {
                                                        VideoSession video = new VideoSession(msg.Media_name.TSGetFileName(),
                                                                                                  msg.Media_size.ToString(), direction);
                                                        box.Content = video;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_VIDEO", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        //附件
                                        case ChatMsgType.ANDROID_MSG_CONTENT_FILE_ATTACH:
                                            {
                                                try
                                                {
                                                    string direction = "left";
                                                    if (msg.Is_from_me)
                                                    {
                                                        direction = "right";
                                                    }

                                                    // An attachment is shown only when it has a size.
                                                    // Its name goes through TSGetFileName, and the size
                                                    // is printed by ToString as stored.
                                                    if (msg.Media_size != null)
                                                    {
                                                        FileSession file = new FileSession(msg.Media_name.TSGetFileName(), msg.Media_size.ToString(), direction);
                                                        box.Content = file;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_FILE_ATTACH", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        //位置
                                        case ChatMsgType.ANDROID_MSG_CONTENT_LOCATION:
                                            {
                                                try
                                                {
                                                    string direction = "left";
                                                    if (msg.Is_from_me)
                                                    {
                                                        direction = "right";
                                                    }

                                                    // The location box gets the message text and the
                                                    // thumbnail path together.
                                                    LocationSession localSession = new LocationSession(msg.Content,
                                                        msg.Thumb_path, direction);
                                                    box.Content = localSession;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_LOCATION", ex.Message, ex);
                                                }

                                            }
                                            break;

                                        //名片
                                        case ChatMsgType.ANDROID_MSG_CONTENT_CONTACT_CARD:
                                            {
                                                try
                                                {
                                                    string direction = "left";
                                                    if (msg.Is_from_me)
                                                    {
                                                        direction = "right";
                                                    }
                                                    ContactInfo info = new ContactInfo();
                                                    VCard card = new VCard();
                                                    // Parses Content as vCard text. Null content throws
                                                    // from StringReader, and the case's catch logs it.
                                                    using (TextReader reader = new StringReader(msg.Content))
                                                    {
                                                        new VCardReader.VCardReader().ReadInto(card, reader);
                                                    }
                                                    info.Name = card.FormattedName;
                                                    // Only the first phone number becomes the
                                                    // description. A card without phones keeps
                                                    // ContactInfo's starting value.
                                                    if (card.Phones.Count > 0)
                                                    {
                                                        info.Description = card.Phones[0].FullNumber;
                                                    }


                                                    VCardSession cardInfo = new VCardSession(info.Name, info.Description, direction, info.TypeString);
                                                    box.Content = cardInfo;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_CONTACT_CARD", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_INSTANT_VIDEO:
                                            {
                                                try
                                                {
                                                    // Fixed-text notices show the type's own name
                                                    // instead of the message content, with FromMe set to
                                                    // null.
                                                    box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_INSTANT_VIDEO" };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_INSTANT_VIDEO", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_CALL:
                                            {
                                                try
                                                {
                                                    // Call notices show the stored message content as
                                                    // their text.
                                                    box.Content = new NotifySession { Text = msg.Content };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_CALL", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_VOICE_CALL:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_VOICE_CALL" };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_VOICE_CALL", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO_CALL:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_VIDEO_CALL" };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_VIDEO_CALL", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_RED_PACKET:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_RED_PACKET" };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_RED_PACKET", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_MONEY_TRANSFER:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_MONEY_TRANSFER" };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_MONEY_TRANSFER", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_SYSTEM_MESSAGE:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_SYSTEM_MESSAGE" };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_SYSTEM_MESSAGE", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_PIC_AND_TEXT:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_PIC_AND_TEXT" };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_PIC_AND_TEXT", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO_AND_TEXT:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_VIDEO_AND_TEXT" };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_VIDEO_AND_TEXT", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_COUPONS_CARD:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_COUPONS_CARD" };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_COUPONS_CARD", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_EMOJI:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_EMOJI" };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_EMOJI", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_SMALL_APP:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_SMALL_APP" };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_SMALL_APP", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_SUBSCRIBE_NEWS:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = "ANDROID_MSG_CONTENT_SUBSCRIBE_NEWS" };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_SUBSCRIBE_NEWS", ex.Message, ex);
                                                }
                                            }
                                            break;

                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_CHANGE_SUBJECT:
                                            {
                                                try
                                                {
                                                    // Group event notices use the stored content, so
                                                    // their wording comes from the recovered data.
                                                    box.Content = new NotifySession { Text = msg.Content };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_CHANGE_SUBJECT", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_ADD_IN:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = msg.Content };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_ADD_IN", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_ONE_TO_ONE_ADD:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = msg.Content };
                                                    box.FromMe = null;
                                                    // continue jumps to the next message, so one-to-one
                                                    // add events get no box on the page and no progress
                                                    // report.
                                                    continue;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_ONE_TO_ONE_ADD", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_LEFT:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = msg.Content };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_LEFT", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_BROADCAST:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = msg.Content };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_BROADCAST", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_CREATE:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = msg.Content };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_CREATE", ex.Message, ex);
                                                }
                                            }
                                            break;
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_SELF_ADD:
                                            {
                                                try
                                                {
                                                    box.Content = new NotifySession { Text = msg.Content };
                                                    box.FromMe = null;
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogHelper.WriteLog("ChatSessionToHtml.ANDROID_MSG_CONTENT_GROUP_SELF_ADD", ex.Message, ex);
                                                }
                                            }
                                            break;
                                    }
                                    // The sessions done so far plus this session's share of
                                    // messages, scaled to 0–100. With 3 sessions, at message 5 of
                                    // 10 in session 2 this gives (1 + 5/10)/3*100 = 50. Neither
                                    // count can be zero inside these loops. Filtered-out messages
                                    // and the continue case report nothing.
                                    double percent = (Convert.ToDouble(sessionIndex - 1) + Convert.ToDouble(chatIndex) / Convert.ToDouble(session.ChatMessages.Count)) / Convert.ToDouble(data.Count) * 100;
                                    // Progress is reported once per kept message, before its box
                                    // is added. Without a callback the computed percentage goes
                                    // nowhere.
                                    if(ProgressAction != null)
                                    {
                                        ProgressAction(percent);
                                    }
                                    // Added after the progress report. A GetElement failure
                                    // therefore comes after the percentage was sent, and the outer
                                    // catch then skips this session's file.
                                    sepLine.AddElement(box.GetElement());
                                }
                            }
                        }

                        // The blocks are joined only after all messages, so the tree is complete
                        // before it is rendered for the file write.
                        chatDiv.AddElement(sepLine);
                        mainDiv.AddElement(chatDiv);
                        body.AddElement(mainDiv);

                        // A subject always wins as the page name, numbered like the others when a
                        // page of that name is already there. Without one, groups and
                        // broadcasts are numbered "Group1.html", "Group2.html" and so on. A
                        // one-to-one chat uses the looked-up user name if there is a Jid,
                        // otherwise "User". A null lookup result concatenates as an empty string,
                        // giving names like "1.html".
                        if (string.IsNullOrEmpty(session.Subject))
                        {
                            if (session.SessionType == WhatsAppSessionType.CHAT_BROADCAST || session.SessionType == WhatsAppSessionType.CHAT_GROUP)
                            {
                                // Starts at index 1. With Group1.html and Group2.html already in
                                // the folder, from this run or an earlier one, this returns the
                                // path for Group3.html.
                                htmlFileName = GenerateFileName(targetFolder, "Group", 1);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(session.Jid))
                                {
                                    // The name from the user manager is the base, so even the
                                    // first page for a user carries the suffix 1.
                                    htmlFileName = GenerateFileName(targetFolder, ChatUserManager.GetInstance().GetUser(session.Jid), 1);
                                }
                                else
                                {
                                    // With neither a subject nor a Jid, pages are numbered
                                    // User1.html, User2.html and so on.
                                    htmlFileName = GenerateFileName(targetFolder, "User", 1);
                                }
                            }
                        }
                        else
                        {
                            // Folder "C:\out" and subject "Team" give "C:\out\Team.html"; a second
                            // session named "Team" gets "C:\out\Team1.html".
                            htmlFileName = Path.Combine(targetFolder, session.Subject + ".html");
                            if (File.Exists(htmlFileName))
                            {
                                htmlFileName = GenerateFileName(targetFolder, session.Subject, 1);
                            }
                        }
                        // The chosen path is rebuilt as targetFolder combined with what
                        // TSGetFileName returns for it.
                        htmlFileName = Path.Combine(targetFolder, htmlFileName.TSGetFileName());
                        // FileMode.Create creates the file or truncates one of that name. A
                        // failure here is caught by the per-session catch, so later sessions still
                        // get their pages.
                        using (FileStream stream = new FileStream(htmlFileName, FileMode.Create, FileAccess.ReadWrite))
                        {
                            // GetBytes writes no byte order mark, so each page is the plain UTF-8
                            // bytes of its rendered document.
                            byte[] bytes = Encoding.UTF8.GetBytes(doc.ToString());
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Flush();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs and goes on to the next session without rethrowing, so the caller
                        // learns of a failed session only from the log.
                        LogHelper.WriteLog("ItemSessionToHtml", "Generate html failed.", ex);
                    }
                }
                // Sent after the loop even when the run stopped early or some sessions failed, so
                // a caller's progress ends at 100 for any non-null list.
                if(ProgressAction != null)
                {
                    ProgressAction(100);
                }
            }
        }

        /// <summary>
        /// Returns folder combined with defaultName, index and ".html", moving to the next index
        /// while that file exists. For example, with Team1.html present and Team2.html absent, a
        /// call with index 1 checks Team1, recurses with 2 and returns the Team2.html path. Each
        /// taken index adds one level of recursion. Nothing is created here, so the name is only
        /// free at the moment of the check.
        /// </summary>
        public static string GenerateFileName(string folder, string defaultName, int index)
        {
            // The index follows the name with no separator, so a base ending in a digit such as
            // "Room2" gives "Room21.html".
            string htmlFileName = Path.Combine(folder, defaultName + index + ".html");
            if (File.Exists(htmlFileName))
            {
                // The assignment inside the argument just passes index + 1, and the path returned
                // by the deeper call replaces this one.
                htmlFileName = GenerateFileName(folder, defaultName, index = index + 1);
            }
            // Either the first free candidate from this level or the one found by the recursion.
            return htmlFileName;
        }
    }
}
