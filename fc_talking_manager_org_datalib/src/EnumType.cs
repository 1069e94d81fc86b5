namespace fc_talking_manager_org_datalib
{
    public static class EnumType
    {
        /// <summary>
        /// The parser, the input helper and the control spell the same kinds differently, so the
        /// spellings of one kind share a value.
        /// </summary>
        public enum MessageType
        {
            text,
            msgText = text,
            Text = text,
            emo,
            msgIcon = emo,
            image,
            Image = image,
            audio,
            Audio = audio,
            file,
            Vedio
        }
    }
}
