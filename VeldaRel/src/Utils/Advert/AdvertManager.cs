using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VeldaRel.Business.Model;
using VeldaRel.Common.Const;
using VeldaRel.Log;

namespace VeldaRel.Utils.Advert
{
    /// <summary>
    /// 学校推广图片的本地缓存：图片下载到 advertdir\Image，每所学校一个清单文件。
    /// 登录时先显示已缓存的推广图片，再按服务器返回的列表更新缓存供下次使用。
    /// </summary>
    public class AdvertManager
    {
        /// <summary>
        /// Created on first use.
        /// </summary>
        private static AdvertManager _manager;

        public static AdvertManager Instance()
        {
            return _manager ?? (_manager = new AdvertManager());
        }

        private static string AdvertFile(int schoolId)
        {
            // The id is appended straight to the image path, so id 12 gives AdvertImagePath +
            // "12.json"; AdvertImagePath must end with a separator.
            return SitePathConst.AdvertImagePath + schoolId + ".json";
        }

        /// <summary>
        /// 已缓存的推广图片；没有清单或图片不全时返回 null。
        /// </summary>
        public UserAdvert Select(int schoolId)
        {
            try
            {
                string file = AdvertFile(schoolId);
                if (!File.Exists(file)) return null;

                UserAdvert advert = JsonConvert.DeserializeObject<UserAdvert>(File.ReadAllText(file));
                // A single missing image invalidates the whole manifest, so a partial set is never
                // shown.
                if (advert == null || advert.Items.Any(t => !File.Exists(SitePathConst.AdvertImagePath + t)))
                {
                    return null;
                }

                return advert;
            }
            catch (Exception ex)
            {
                // An unreadable or corrupt manifest is logged and treated as no cache.
                LogHelper.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// 在后台下载列表中的图片，全部成功后写入该学校的清单。
        /// </summary>
        public void Load(SchoolImageListModel model)
        {
            // Blank names are dropped, and each Name is used as an image URL; the list is copied
            // before the background task starts.
            List<string> urls = model.ImageList.Where(t => !string.IsNullOrWhiteSpace(t.Name)).Select(t => t.Name).ToList();
            int schoolId = model.SchoolId;

            Task.Run(async () =>
            {
                try
                {
                    Directory.CreateDirectory(SitePathConst.AdvertImagePath);

                    UserAdvert advert = new UserAdvert { SchoolId = schoolId };
                    using (HttpClient client = new HttpClient())
                    {
                        foreach (string url in urls)
                        {
                            // The cached file is named after the last segment of the URL path,
                            // ignoring any query, so URLs with the same file name share one file.
                            string name = Path.GetFileName(new Uri(url).LocalPath);
                            string file = SitePathConst.AdvertImagePath + name;
                            // Files already on disk are reused without downloading again.
                            if (!File.Exists(file))
                            {
                                byte[] data = await client.GetByteArrayAsync(url);
                                File.WriteAllBytes(file, data);
                            }
                            advert.Items.Add(name);
                        }
                    }

                    // The manifest is written only after every image exists; any failure leaves
                    // the previous manifest untouched.
                    File.WriteAllText(AdvertFile(schoolId), JsonConvert.SerializeObject(advert));
                }
                catch (Exception ex)
                {
                    LogHelper.WriteException(ex);
                }
            });
        }
    }
}
