using System;
using System.IO;
using VeldaRel.Common.Const;
using VeldaRel.Log;

namespace VeldaRel.Utils.ImageLoad
{
    /// <summary>
    /// 图片缓存目录（SitePathConst.PictureCachePath）的管理
    /// </summary>
    public static class ImageManager
    {
        /// <summary>
        /// 清空图片缓存目录；失败只写日志
        /// </summary>
        public static void Clear()
        {
            try
            {
                if (Directory.Exists(SitePathConst.PictureCachePath))
                {
                    // The recursive delete also removes the directory itself. A file in use makes
                    // it throw, which is only logged, and part of the cache may already be gone.
                    Directory.Delete(SitePathConst.PictureCachePath, true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
    }
}
