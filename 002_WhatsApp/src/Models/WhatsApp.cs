/*
 * Defines the chat session kinds and the message content types used for chat data. Only NONE (-1)
 * and TEXT (0) in ChatMsgType have explicit values, and every later member counts up by one.
 */
using System.Xml.Serialization;
using ChatSessionSerializer;

namespace WhatsApp.Models
{
    /// <summary>
    /// Members take 0, 1 and 2 in the order listed.
    /// </summary>
    public enum WhatsAppSessionType
    {
        CHAT_NORMAL,                   // 私聊
        CHAT_GROUP,                      // 群聊
        CHAT_BROADCAST              // 广播
    }

    public enum ChatMsgType
    {
        /// <summary>
        /// Inserting or reordering any member below TEXT shifts the number of every member after
        /// it, which matters wherever these numbers are stored or compared.
        /// </summary>
        ANDROID_MSG_CONTENT_NONE = -1,
        ANDROID_MSG_CONTENT_TEXT = 0,                      //文本
        ANDROID_MSG_CONTENT_PIC,                          //图片
        ANDROID_MSG_CONTENT_AUDIO,                   //语音
        ANDROID_MSG_CONTENT_VIDEO,                   //视频
        ANDROID_MSG_CONTENT_FILE_ATTACH,       // 附件
        ANDROID_MSG_CONTENT_INSTANT_VIDEO,   // 小视频
        ANDROID_MSG_CONTENT_STICKER,               //贴纸
        ANDROID_MSG_CONTENT_CALL,                      //通话记录   //语音、视频通话消息
        ANDROID_MSG_CONTENT_LOCATION,               //地图  
        ANDROID_MSG_CONTENT_CONTACT_CARD,      // 联系人名片
        /// <summary>
        /// VOICE_CALL is 10 and VIDEO_CALL is 11, separate from CALL at 7.
        /// </summary>
        ANDROID_MSG_CONTENT_VOICE_CALL, 
        ANDROID_MSG_CONTENT_VIDEO_CALL,
        ANDROID_MSG_CONTENT_RED_PACKET,       // 红包
        ANDROID_MSG_CONTENT_MONEY_TRANSFER, // WA 钱包转账
        ANDROID_MSG_CONTENT_SYSTEM_MESSAGE, // 系统消息

        /// <summary>
        /// Numbering continues across the blank line, so PIC_AND_TEXT is 15, right after
        /// SYSTEM_MESSAGE at 14.
        /// </summary>
        ANDROID_MSG_CONTENT_PIC_AND_TEXT,
        ANDROID_MSG_CONTENT_VIDEO_AND_TEXT,
        ANDROID_MSG_CONTENT_COUPONS_CARD,     // 优惠券
        ANDROID_MSG_CONTENT_EMOJI,                 // 小黄脸(打包前包表情)

        ANDROID_MSG_CONTENT_SMALL_APP,       // 小程序
        ANDROID_MSG_CONTENT_SUBSCRIBE_NEWS,  // 订阅号消息
        /// <summary>
        /// The group event members run from 21 here to 30 for GROUP_REMOVEED.
        /// </summary>
        ANDROID_MSG_CONTENT_GROUP_CHANGE_SUBJECT,           //群聊类型 修改群名称
        ANDROID_MSG_CONTENT_GROUP_ADD_IN,           //群聊类型 群成员加入
        ANDROID_MSG_CONTENT_GROUP_ONE_TO_ONE_ADD,           //群聊类型 一对一添加为好友
        ANDROID_MSG_CONTENT_GROUP_LEFT, //群聊类型 群成员退出    
        ANDROID_MSG_CONTENT_GROUP_BROADCAST, //群广播
        ANDROID_MSG_CONTENT_GROUP_CREATE, //创建群
        ANDROID_MSG_CONTENT_GROUP_SELF_ADD,//群聊类型 自我加群
        ANDROID_MSG_CONTENT_GROUP_BECOME_ADMIN, //成为管理员 
        ANDROID_MSG_CONTENT_GROUP_JOIN, //进群
        ANDROID_MSG_CONTENT_GROUP_REMOVEED, //被移除群聊 
    }
}
