using System.Windows.Media.Imaging;
using VeldaRel.Bridger.Course;
using VeldaRel.Common.Other;

namespace VeldaRel.Utils.ImageLoad
{
    /// <summary>
    /// 图片加载任务：地址、来源与加载结果。Image 变化时通知绑定。
    /// </summary>
    public class ImageTask : ViewModelBase
    {
        private BitmapImage _image;

        public ThumbnailType Type { get; set; }

        public string ImgUrl { get; set; }

        public bool IsLocalPicture { get; set; }

        public BitmapImage Image
        {
            get { return _image; }
            set
            {
                _image = value;
                // Raised on whichever thread sets Image; ImageLoader sets it from a worker thread.
                OnPropertyChanged(() => Image);
            }
        }

        /// <summary>
        /// 课件缩略图任务：作业用作业图片，其它用课件图片。
        /// </summary>
        public static ImageTask CreateImageTask(DradarelCourseContentType type, string url, bool isLocalPicture = false)
        {
            // Only Homework maps to the homework picture; every other content type uses the course
            // picture.
            return new ImageTask
            {
                Type = type == DradarelCourseContentType.Homework ? ThumbnailType.HomeWork : ThumbnailType.Course,
                ImgUrl = url,
                IsLocalPicture = isLocalPicture
            };
        }
    }
}
