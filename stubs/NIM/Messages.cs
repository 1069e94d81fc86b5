// Stand-in for the NIM IM SDK (not served by any package registry): only the members this project uses.
using System;
using NIM.Messagelog;
using NIM.Session;
using NIM.Team;

namespace NIM
{
    /// <summary>
    /// Each type has two equal spellings, as the callers use both.
    /// </summary>
    public enum NIMMessageType
    {
        kNIMMessageTypeText = 0,
        MessageTypeText = 0,
        kNIMMessageTypeImage = 1,
        MessageTypeImage = 1,
        kNIMMessageTypeAudio = 2,
        MessageTypeAudio = 2,
        kNIMMessageTypeVedio = 3,
        MessageTypeVideo = 3,
        kNIMMessageTypeNotification = 5,
        kNIMMessageTypeFile = 6
    }

    public abstract class NIMIMMessage
    {
        protected NIMIMMessage(NIMMessageType type)
        {
            MessageType = type;
        }

        public NIMMessageType MessageType { get; private set; }
        public string TalkID { get; set; }
        public string SenderID { get; set; }
        public string ReceiverID { get; set; }
        public string SenderNickname { get; set; }
        public NIMSessionType SessionType { get; set; }
        public long TimeStamp { get; set; }
        public string ClientMsgID { get; set; }
        public int ResendFlag { get; set; }
        public NIMMsgLogStatus MsgLogStatus { get; set; }

        internal virtual NIMMessageAttachment Media
        {
            get { return null; }
        }

        internal virtual string MediaFile
        {
            get { return null; }
        }
    }

    public class NIMTextMessage : NIMIMMessage
    {
        public NIMTextMessage() : base(NIMMessageType.kNIMMessageTypeText) { }

        public string TextContent { get; set; }
    }

    public class NIMImageMessage : NIMIMMessage
    {
        public NIMImageMessage() : base(NIMMessageType.kNIMMessageTypeImage) { }

        public string LocalFilePath { get; set; }
        public NIMImageAttachment ImageAttachment { get; set; }
        internal override NIMMessageAttachment Media { get { return ImageAttachment; } }
        internal override string MediaFile { get { return LocalFilePath; } }
    }

    public class NIMFileMessage : NIMIMMessage
    {
        public NIMFileMessage() : base(NIMMessageType.kNIMMessageTypeFile) { }

        public string LocalFilePath { get; set; }
        public NIMMessageAttachment FileAttachment { get; set; }
        internal override NIMMessageAttachment Media { get { return FileAttachment; } }
        internal override string MediaFile { get { return LocalFilePath; } }
    }

    public class NIMAudioMessage : NIMIMMessage
    {
        public NIMAudioMessage() : base(NIMMessageType.kNIMMessageTypeAudio) { }

        public NIMAudioAttachment AudioAttachment { get; set; }
        internal override NIMMessageAttachment Media { get { return AudioAttachment; } }
    }

    public class NIMVedioMessage : NIMIMMessage
    {
        public NIMVedioMessage() : base(NIMMessageType.kNIMMessageTypeVedio) { }

        public NIMMessageAttachment VedioAttachment { get; set; }
        internal override NIMMessageAttachment Media { get { return VedioAttachment; } }
    }

    public class NIMTeamNotificationMessage : NIMIMMessage
    {
        public NIMTeamNotificationMessage() : base(NIMMessageType.kNIMMessageTypeNotification) { }

        public NIMTeamNotificationData NotifyMsgData { get; set; }
    }

    public class NIMTeamNotificationData
    {
        public NIMNotificationType NotificationId { get; set; }
        public NIMTeamEvent Data { get; set; }
    }

    public class NIMMessageAttachment
    {
        public string DisplayName { get; set; }
        public string FileExtension { get; set; }
        /// <summary>MD5 of the file content; also its file name in the download folders.</summary>
        public string MD5 { get; set; }
    }

    public class NIMImageAttachment : NIMMessageAttachment
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class NIMAudioAttachment : NIMMessageAttachment
    {
        /// <summary>Length in milliseconds.</summary>
        public int Duration { get; set; }
    }

    public class MessageArc
    {
        public ResponseCode Response { get; set; }
        public string MsgId { get; set; }
        public string TalkId { get; set; }
    }

    public class MessageArcEventArgs : EventArgs
    {
        public MessageArc ArcInfo { get; set; }
    }

    public class NIMReceiveMessageEventArgs : EventArgs
    {
        public NIM.Message.NIMReceivedMessage Message { get; set; }
    }

    /// <summary>
    /// Sending stores the message in process (pictures and files are copied into the store by
    /// MD5) and reports the result through OnSendMessageCompleted. Only one account is signed in
    /// per process, so nothing arrives through OnReceiveMessageHandler.
    /// </summary>
    public static class TalkAPI
    {
        public static event EventHandler<MessageArcEventArgs> OnSendMessageCompleted;
        public static event EventHandler<NIMReceiveMessageEventArgs> OnReceiveMessageHandler;

        public static void SendMessage(NIMIMMessage message, Action<long, long> progress)
        {
            ResponseCode code = NimStore.Send(message);
            if (OnSendMessageCompleted != null)
            {
                OnSendMessageCompleted(null, new MessageArcEventArgs { ArcInfo = new MessageArc { Response = code, MsgId = message.ClientMsgID, TalkId = message.TalkID } });
            }
        }
    }
}

namespace NIM.Message
{
    public class NIMReceivedMessage
    {
        public NIMIMMessage MessageContent { get; set; }
    }
}
