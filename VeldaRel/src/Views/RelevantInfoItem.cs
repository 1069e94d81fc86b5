using VeldaRel.Bridger;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Common.Other;
using VeldaRel.Utils.ImageLoad;

namespace VeldaRel.Views
{
    /// <summary>
    /// 关联内容列表的一项（课件、文本、网址或附件）。名称与内容可在列表里原地修改；
    /// Equals 按内容比较，用来判断关联内容是否有改动。
    /// </summary>
    public class RelevantInfoItem : ViewModelBase
    {
        private string _name;
        private string _content;
        private ImageTask _imageTask = new ImageTask();

        public DradarelCourseExtItemType Type { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(() => Name); }
        }

        /// <summary>
        /// 文本内容或网址；附件为文件名加扩展名
        /// </summary>
        public string Content
        {
            get { return _content; }
            set { _content = value; OnPropertyChanged(() => Content); }
        }

        public int Id { get; set; }

        public string Guid { get; set; }

        public DradarelCourseLocationType LocationType { get; set; }

        public DradarelCourseContentType CourseContentType { get; set; }

        public ImageTask ImageTask
        {
            get { return _imageTask; }
            set { _imageTask = value; OnPropertyChanged(() => ImageTask); }
        }

        public string Md5 { get; set; }

        public string ExtName { get; set; }

        /// <summary>
        /// Compares every stored field except ImageTask, so a different thumbnail task alone does
        /// not count as a change.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as RelevantInfoItem;
            if (other == null) return false;
            return Type == other.Type && Name == other.Name && Content == other.Content && Id == other.Id &&
                   Guid == other.Guid && LocationType == other.LocationType &&
                   CourseContentType == other.CourseContentType && Md5 == other.Md5 && ExtName == other.ExtName;
        }

        /// <summary>
        /// Uses only Type and Id, both of which Equals also compares, so equal items always hash
        /// alike. Items that differ only in name or content fall into the same bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)Type ^ Id;
        }
    }
}
