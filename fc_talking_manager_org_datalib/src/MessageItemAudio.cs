namespace fc_talking_manager_org_datalib
{
    public class MessageItemAudio : MessageItem
    {
        /// <summary>
        /// Clip length in milliseconds, as text.
        /// </summary>
        public string duration;
    }
}
