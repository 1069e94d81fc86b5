/*
 * Builds the activity image-attachment lookup on BaseCommandOfGetQuestionInfo, passing
 * CmdType.GetActivityDownload to its constructor and overriding only the path.
 */
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取图片附件下载路径(活动)  
    /// </summary>
    public class CommandOfGetActivityQuestionDownloadByGuid : BaseCommandOfGetQuestionInfo
    {
        public CommandOfGetActivityQuestionDownloadByGuid() : base(CmdType.GetActivityDownload) { }

        public override string Uri()
        {
            // UriParam must be a string and is appended as it is; a null string adds nothing.
            string uri = "api/Activity/GetQuestionDownloadByGuid?guid=" + (string)UriParam;
            return uri;
        }
    }
}
