namespace VeldaRel.Common.Const
{
    /// <summary>
    /// 预设底图：底图样式与缩略图文件名
    /// </summary>
    public class SystemBackgroundBoard
    {
        /// <summary>
        /// Pattern is a byte, so a style value lies between 0 and 255.
        /// </summary>
        public byte Pattern { get; set; }

        public string Thumbnail { get; set; }
    }
}
