namespace fc_talking_manager_org_datalib
{
    /// <summary>
    /// One piece of a message: text in msgContent, or an emoticon, picture or voice clip named by
    /// filePath.
    /// </summary>
    public class MessageItem
    {
        public EnumType.MessageType msgType;
        public string msgContent;
        public string filePath;
    }
}
