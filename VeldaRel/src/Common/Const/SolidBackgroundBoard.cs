using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Common.Const
{
    /// <summary>
    /// 纯色底图：颜色与缩略图文件名
    /// </summary>
    public class SolidBackgroundBoard
    {
        public string Thumbnail { get; set; }

        /// <summary>
        /// A solid board is described by its color alone; it carries no pattern.
        /// </summary>
        public DradarelRgb24 Color { get; set; }
    }
}
