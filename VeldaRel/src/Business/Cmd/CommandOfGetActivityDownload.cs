/*
 * Fetches the download path of a test paper file for one activity with a tokened GET that returns
 * an ActivityDownloadInfoModel.
 */
using System;
using VeldaRel.Business.Model;


namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取试卷文件下载路径  
    /// </summary>
    public class CommandOfGetActivityDownload : Command<ClientResult<ActivityDownloadInfoModel>>
    {
        public CommandOfGetActivityDownload()
        {
            Uid = 91;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must hold a boxed int; unboxing null or any other type throws.
            string uri = "api/Activity/GetActivityDownload?activityId=" + (int)UriParam;
            return uri;
        }
    }
}
