using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using VeldaRel.Common.Const;
using VeldaRel.Log;

namespace VeldaRel.Utils.ImageLoad
{
    /// <summary>
    /// 在后台读取本地文件或下载网络图片，完成后设置 ImageTask.Image；无地址或失败时使用该类型的默认图片。
    /// </summary>
    public class ImageLoader
    {
        /// <summary>
        /// One client is shared by all loads instead of being created for each call.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public static void LoadImage(ImageTask task)
        {
            // Values are read before Task.Run, so later changes to the task don't affect this
            // load.
            var url = task.ImgUrl;
            var isLocal = task.IsLocalPicture;
            Task.Run(async () =>
            {
                BitmapImage image = null;
                try
                {
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        var bytes = isLocal ? File.ReadAllBytes(url) : await _httpClient.GetByteArrayAsync(url);
                        image = new BitmapImage();
                        image.BeginInit();
                        // OnLoad decodes the image during EndInit, so the image no longer depends
                        // on the stream afterwards.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = new MemoryStream(bytes);
                        image.EndInit();
                        // Freezing lets the UI thread use an image that was created on a worker
                        // thread.
                        image.Freeze();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Write(url + " " + ex.Message);
                    image = null;
                }
                // Set from the worker thread; an empty URL or any failure gives the type's default
                // picture.
                task.Image = image ?? DefaultPicture(task.Type);
            });
        }

        private static BitmapImage DefaultPicture(ThumbnailType type)
        {
            switch (type)
            {
                case ThumbnailType.Class:
                    return SiteConst.ClassDefaultPicture;
                case ThumbnailType.Logo:
                    return SiteConst.LogoDefaultPicture;
                case ThumbnailType.HomeWork:
                    return SiteConst.HomeWorkDefaultPicture;
                case ThumbnailType.Course:
                    return SiteConst.CourseDefaultPicture;
                // Any type not listed above gets the question default picture.
                default:
                    return SiteConst.QuestionDefaultPicture;
            }
        }
    }
}
