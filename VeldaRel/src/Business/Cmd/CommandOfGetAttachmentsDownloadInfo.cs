/*
 * Gets download information for a normal courseware file by guid with a GET that sends no token
 * (WithoutToken is true).
 */
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 课件下载文件信息获取(普通课件)
    /// </summary>
    public class CommandOfGetAttachmentsDownloadInfo : Command<ClientResult<PlanDesignDownloadInfoModel>>
    {
        public CommandOfGetAttachmentsDownloadInfo()
        {
            Uid = 88;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // The type value is always 3 here, as in the pre-upload check.
            string uri = string.Format("api/Teacher/GetAttachmentsDownload?guid={0}&type=3", (string)UriParam);
            return uri;
        }
    }
}
