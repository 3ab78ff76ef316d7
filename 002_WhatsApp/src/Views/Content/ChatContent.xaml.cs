/*
 * Renders one chat message as a WPF bubble or a centered notice. When the control is loaded, it
 * reads its DataContext as a ChatMessage and fills in alignment, sender name, send-status marker,
 * timestamp and a red foreground for deleted messages. It then chooses a DataTemplate resource by
 * message type. Group events become localized sentences built from format strings, and message
 * types it does not support collapse the whole control. Localized text comes from the ancestor
 * BaseView found at load time, so GetLanguageString only translates after UserControl_Loaded has
 * set _baseView.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TS.UI.Presentations;
using WhatsApp.Helper;
using WhatsApp.Manager;
using WhatsApp.Models;

namespace WhatsApp.Views.Content
{
    /// <summary>
    /// ChatContent.xaml 的交互逻辑
    /// </summary>
    public partial class ChatContent : UserControl
    {
        /// <summary>
        /// Ancestor BaseView that supplies localized strings. It stays null until Loaded runs, and
        /// also when no such ancestor exists; in both cases GetLanguageString returns the bare key.
        /// </summary>
        BaseView _baseView;

        public ChatContent()
        {
            InitializeComponent();
        }

        //声明依赖属性
        public static readonly DependencyProperty IsDeletedProperty =
           DependencyProperty.Register("IsDeleted", typeof(string), typeof(ChatContent), new PropertyMetadata(string.Empty, OnIsDeletedPropertyChanged));

        //声明属性
        public string IsDeleted
        {
            // Only the exact value "deleted" has an effect: the change callback turns the
            // foreground red, and setting any other value afterwards leaves the color as it is.
            get { return (string)this.GetValue(IsDeletedProperty); }
            set { this.SetValue(IsDeletedProperty, value); }
        }

        /// <summary>
        /// Keeps the bubble grid no wider than 80% of this control, so a 500-pixel-wide control
        /// allows at most 400 pixels. Height-only changes are ignored.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                PART_GD.MaxWidth = e.NewSize.Width * 0.8;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The parent lookup happens on Loaded because the visual parent chain exists only once
            // the control is in the tree. It must run before the switch below, since the notice
            // texts call GetLanguageString.
            _baseView = VisualTreeHelperEx.GetParentObject<BaseView>(this);
            // If the DataContext is not a ChatMessage, nothing below runs and the control keeps
            // its XAML defaults.
            ChatMessage chatMessage = this.DataContext as ChatMessage;
            if (chatMessage != null)
            {
                Trace.WriteLine("Create chat item " + chatMessage.Type);

                //设置数据
                PART_Content.DataContext = chatMessage;

                //设置消息对齐方向
                PART_GD.HorizontalAlignment =
                    chatMessage.Is_from_me ? HorizontalAlignment.Right : HorizontalAlignment.Left;

                //i是接受者，隐藏昵称
                if (chatMessage.Is_from_me)
                {
                    // Own messages sit on the right without a name label.
                    PART_Name.Visibility = Visibility.Collapsed;
                }
                else
                {
                    PART_Name.Visibility = Visibility.Visible;
                    // A null or empty Send_name falls back to a name derived from Send_id.
                    if (string.IsNullOrEmpty(chatMessage.Send_name))
                    {
                        PART_Name.Text = Util.SendId2Name(chatMessage.Send_id);
                    }
                    else
                    {
                        PART_Name.Text = chatMessage.Send_name;
                    }
                    
                }

                //发送状态
                if (chatMessage.Send_status != 0)
                {
                    // Any nonzero status shows the marker. Zero leaves PART_VB with whatever
                    // visibility the XAML gives it, because it is never hidden here.
                    PART_VB.Visibility = Visibility.Visible;
                }

                //时间
                DateTime dt;
                // TryParse uses the current culture. A parsed date is shown in the fixed
                // year/month/day 24-hour pattern, and text that does not parse is shown as stored.
                if (DateTime.TryParse(chatMessage.Send_date, out dt))
                {
                    PART_Time.Text = dt.ToString("yyyy/MM/dd HH:mm:ss");
                }
                else
                {
                    PART_Time.Text = chatMessage.Send_date;
                }

                // Same exact, case-sensitive comparison as the IsDeleted callback, so a message is
                // marked red either by its data or by the bound property.
                if (chatMessage.Deleted == "deleted")
                {
                    Foreground = new SolidColorBrush(Colors.Red);
                }

                //内容路径,优化解决如下
                switch (chatMessage.Type)
                {
                    // No template is chosen, so the presenter keeps its default.
                    case ChatMsgType.ANDROID_MSG_CONTENT_NONE:
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_TEXT:
                        // An empty text message hides the entire control rather than showing an
                        // empty bubble.
                        if (string.IsNullOrEmpty(chatMessage.Content))
                        {
                            Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            PART_Content.ContentTemplate = (DataTemplate)TryFindResource("Content_Text");
                        }
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_PIC:
                        PART_Content.ContentTemplate = (DataTemplate)TryFindResource("Content_Pic");
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_AUDIO:
                        PART_Content.ContentTemplate = (DataTemplate)TryFindResource("Content_Audio");
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO:
                        PART_Content.ContentTemplate = (DataTemplate)TryFindResource("Content_Video");
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_FILE_ATTACH:
                        PART_Content.ContentTemplate =
                            (DataTemplate)TryFindResource("Content_FileAttach");
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_STICKER:
                        PART_Content.ContentTemplate = (DataTemplate)TryFindResource("Content_Sticker");
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_LOCATION:
                        // A location without a thumbnail gets a bundled icon as a pack URI. This
                        // writes into the ChatMessage itself, so anything else holding the same
                        // object sees the new path.
                        if (chatMessage.Thumb_path == null)
                        {
                            chatMessage.Thumb_path = "/WhatsApp;component/Themes/Icons/position@2x.png";
                        }
                        PART_Content.ContentTemplate =
                            (DataTemplate)TryFindResource("Content_Location");
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_CONTACT_CARD:
                        // The presenter's Content becomes the parsed ContactInfo, so this template
                        // binds to name, phone and type text rather than to the ChatMessage set as
                        // its DataContext.
                        var vCardInfo = GetContactInfo(chatMessage.Content);
                        PART_Content.Content = vCardInfo;
                        PART_Content.ContentTemplate =
                            (DataTemplate)TryFindResource("Content_ContactCard");
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_CHANGE_SUBJECT:
                        // System notices are centered whatever Is_from_me set earlier; the name
                        // label's visibility is left as set above.
                        PART_GD.HorizontalAlignment = HorizontalAlignment.Center;
                        PART_Content.ContentTemplate = (DataTemplate)TryFindResource("Content_group_change_subject");
                        // The sender's name and the message Content are passed to the localized
                        // format as its first and second arguments.
                        PART_Content.Content = string.Format(GetLanguageString("whatapp_notice_change_subject"), Util.SendId2Name(chatMessage.Send_id),chatMessage.Content);
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_ADD_IN:
                        PART_GD.HorizontalAlignment = HorizontalAlignment.Center;
                        PART_Content.ContentTemplate = (DataTemplate)TryFindResource("Content_group_join");
                        StringBuilder sbadd = new StringBuilder();

                        // Each id in System_Info is resolved through ChatUserManager and joined
                        // with commas. For example, ids resolving to "Ann" and "Bo" build
                        // "Ann,Bo,", and the trailing comma is cut to give "Ann,Bo".
                        if (chatMessage.System_Info != null)
                        {
                            for (int i = 0; i < chatMessage.System_Info.Length; i++)
                            {
                                sbadd.Append(ChatUserManager.GetInstance().GetUser(chatMessage.System_Info[i]));
                                sbadd.Append(",");
                            }
                            //去掉最后一个符号
                            if (sbadd.Length > 0)
                            {
                                // The length check keeps Remove from running on an empty builder
                                // when System_Info is an empty array.
                                sbadd.Remove(sbadd.Length - 1, 1);
                            }
                        }
                        // Used only when the joined list came out empty.
                        var btUser = ChatUserManager.GetInstance().GetUser(chatMessage.Send_id);
                        // The members who joined; without a list, the sender is the one who joined.
                        PART_Content.Content = string.Format(GetLanguageString("whatapp_notice_added_group"), sbadd.Length > 0 ? sbadd.ToString() : btUser);
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_LEFT:
                        PART_GD.HorizontalAlignment = HorizontalAlignment.Center;
                        PART_Content.ContentTemplate = (DataTemplate)TryFindResource("Content_group_left");
                        PART_Content.Content = string.Format(GetLanguageString("whatapp_notice_left"), Util.SendId2Name(chatMessage.Send_id));
                        break;
                    // Your own broadcast list gets a fixed sentence; someone else's is formatted
                    // with their name.
                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_BROADCAST: //创建广播
                        PART_GD.HorizontalAlignment = HorizontalAlignment.Center;
                        if (chatMessage.Is_from_me)
                        {
                            PART_Content.Content = GetLanguageString("whatapp_notice_you_created_list");
                        }
                        else
                        {
                            PART_Content.Content = string.Format(GetLanguageString("whatapp_notice_created_list"),
                            Util.SendId2Name(chatMessage.Send_id));
                        }
                        PART_Content.ContentTemplate = (DataTemplate)TryFindResource("Content_group_create");
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_CREATE: //创建群组
                        PART_GD.HorizontalAlignment = HorizontalAlignment.Center;
                        PART_Content.ContentTemplate = (DataTemplate)TryFindResource("Content_group_create");
                        // Same argument order as the subject change: sender name first, Content
                        // second.
                        PART_Content.Content = string.Format(GetLanguageString("whatapp_notice_group_xxx"), Util.SendId2Name(chatMessage.Send_id),chatMessage.Content);
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_JOIN:
                        PART_GD.HorizontalAlignment = HorizontalAlignment.Center;
                        PART_Content.ContentTemplate = (DataTemplate)TryFindResource("Content_group_join");
                        // Unlike ANDROID_MSG_CONTENT_GROUP_ADD_IN, there is no fallback to the
                        // sender here: an empty or null System_Info formats the notice with an
                        // empty string.
                        StringBuilder sb = new StringBuilder();
                        
                        if (chatMessage.System_Info != null)
                        {
                            for (int i = 0; i < chatMessage.System_Info.Length; i++)
                            {
                                sb.Append(ChatUserManager.GetInstance().GetUser(chatMessage.System_Info[i]));
                                sb.Append(",");
                            }
                            //去掉最后一个符号
                            if (sb.Length > 0)
                            {
                                sb.Remove(sb.Length - 1, 1);
                            }
                        }
                        PART_Content.Content = string.Format(GetLanguageString("whatapp_notice_added"),sb.ToString());
                        break;
                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_REMOVEED:
                        PART_GD.HorizontalAlignment = HorizontalAlignment.Center;
                        PART_Content.ContentTemplate = (DataTemplate)TryFindResource("Content_group_join");
                        StringBuilder sbremove = new StringBuilder();

                        if (chatMessage.System_Info != null)
                        {
                            for (int i = 0; i < chatMessage.System_Info.Length; i++)
                            {
                                sbremove.Append(ChatUserManager.GetInstance().GetUser(chatMessage.System_Info[i]));
                                sbremove.Append(",");
                            }
                            //去掉最后一个符号
                            if (sbremove.Length > 0)
                            {
                                sbremove.Remove(sbremove.Length - 1, 1);
                            }
                        }
                        // The remover's name is the first format argument and the comma-joined
                        // removed members are the second, built the same way as the lists above.
                        PART_Content.Content = string.Format(GetLanguageString("whatapp_notice_removed"), Util.SendId2Name(chatMessage.Send_id),sbremove.ToString());
                        break;
                    // All of these types are collapsed so they take up no space in the chat list.
                    // A type matched by no case keeps the default template and stays visible.
                    case ChatMsgType.ANDROID_MSG_CONTENT_INSTANT_VIDEO:
                    case ChatMsgType.ANDROID_MSG_CONTENT_CALL:
                    case ChatMsgType.ANDROID_MSG_CONTENT_VOICE_CALL:
                    case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO_CALL:
                    case ChatMsgType.ANDROID_MSG_CONTENT_RED_PACKET:
                    case ChatMsgType.ANDROID_MSG_CONTENT_MONEY_TRANSFER:
                    case ChatMsgType.ANDROID_MSG_CONTENT_SYSTEM_MESSAGE:
                    case ChatMsgType.ANDROID_MSG_CONTENT_PIC_AND_TEXT:
                    case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO_AND_TEXT:
                    case ChatMsgType.ANDROID_MSG_CONTENT_COUPONS_CARD:
                    case ChatMsgType.ANDROID_MSG_CONTENT_EMOJI:
                    case ChatMsgType.ANDROID_MSG_CONTENT_SMALL_APP:
                    case ChatMsgType.ANDROID_MSG_CONTENT_SUBSCRIBE_NEWS:
                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_ONE_TO_ONE_ADD:
                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_SELF_ADD:
                    case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_BECOME_ADMIN:
                        this.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }

        /// <summary>
        /// Parses vCard text and keeps only the formatted name and the first phone's full number.
        /// Description stays unset when the card has no phones, and a null input makes the
        /// StringReader constructor throw.
        /// </summary>
        private ContactInfo GetContactInfo(string vcardString)
        {
            var info = new ContactInfo();
            VCardReader.VCard card = new VCardReader.VCard();
            using (System.IO.TextReader reader = new System.IO.StringReader(vcardString))
            { 
                // The reader is disposed as soon as ReadInto has filled the card, so everything is
                // read out of card only after this block.
                new VCardReader.VCardReader().ReadInto(card,reader);
            }
            info.Name = card.FormattedName;
            if (card.Phones.Count > 0)
            {
                info.Description = card.Phones[0].FullNumber;
            }
            // The label text is localized, so it shows the raw key when no BaseView was found.
            info.TypeString = GetLanguageString("whatapp_notice_one_card");;
            return info;
        }

        /// <summary>
        /// Static callback for IsDeleted changes, run whenever the property value changes.
        /// </summary>
        private static void OnIsDeletedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null)
            {
                ChatContent chatContent = sender as ChatContent;
                // Only "deleted" acts, and it only ever sets red; no other value resets the
                // foreground.
                if (args.NewValue.ToString() == "deleted")
                {
                    chatContent.Foreground = new SolidColorBrush(Colors.Red);
                }
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Falls back to the key itself, so string.Format on an untranslated key returns the key
        /// unchanged, because a key contains no placeholders.
        /// </summary>
        private string GetLanguageString(string key)
        {
            string str = key;
            if (_baseView != null)
            {
                str = _baseView.GetRDString(key);
            }
            return str;
        }
    }
}
