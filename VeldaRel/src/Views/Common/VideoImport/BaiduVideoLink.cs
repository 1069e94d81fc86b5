using System;

namespace VeldaRel.Views.Common.VideoImport
{
    /// <summary>
    /// 在外部浏览器中播放百度视频的地址：播放页地址加上本地播放页 Init 所用的同一组参数。
    /// </summary>
    public static class BaiduVideoLink
    {
        public static string GetVideoLink(string playUrl, string fileUrl, string picUrl, int width, int height,
            string accessKey, string secretKey)
        {
            // Each string value is escaped, so an & or = inside it cannot split the query. Width
            // and height go in as plain integers.
            return string.Format("{0}?fileUrl={1}&picUrl={2}&width={3}&height={4}&accessKey={5}&secretKey={6}",
                playUrl, Uri.EscapeDataString(fileUrl), Uri.EscapeDataString(picUrl), width, height,
                Uri.EscapeDataString(accessKey), Uri.EscapeDataString(secretKey));
        }
    }
}
