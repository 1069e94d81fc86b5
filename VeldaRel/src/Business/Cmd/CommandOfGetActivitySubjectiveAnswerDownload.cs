/*
 * Fetches the download path of an image attached to an activity's subjective answer with a tokened
 * GET. The guid in UriParam is appended to the query without conversion.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取图片附件下载路径(活动问题)  
    /// </summary>
    public class CommandOfGetActivitySubjectiveAnswerDownload : Command<ClientResult<ActivityAnswerDownInfoModel>>
    {
        public CommandOfGetActivitySubjectiveAnswerDownload()
        {
            Uid = 91;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            string uri = "api/Activity/GetActivitySubjectiveAnswerDownload?guid=" + (string)UriParam;
            return uri;
        }
    }
}
