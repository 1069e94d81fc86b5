using VeldaRel.Bridger;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.Other;

namespace VeldaRel.Views.Common
{
    /// <summary>
    /// 形状列表的一项：图形目录加颜色与实心/空心，缩略图随颜色更新。
    /// </summary>
    public class WhiteboardShape : ViewModelBase
    {
        private string _thumbnail;

        public DradarelGraphicsDirectory Graphics { get; set; }

        public DradarelRgb24 Color { get; set; }

        public bool Fill { get; set; }

        /// <summary>
        /// 缩略图文件路径
        /// </summary>
        public string Thumbnail
        {
            get { return _thumbnail; }
            // PropertyChanged is raised on every set, even when the path is unchanged.
            set { _thumbnail = value; OnPropertyChanged(() => Thumbnail); }
        }

        public void UpdateThumbnail()
        {
            // Graphics must be set before this is called.
            Thumbnail = Graphics.Thumbnail(Color, Fill);
        }

        public void SetColor(DradarelRgb24 color, bool fill)
        {
            Color = color;
            Fill = fill;
            UpdateThumbnail();
        }
    }
}
