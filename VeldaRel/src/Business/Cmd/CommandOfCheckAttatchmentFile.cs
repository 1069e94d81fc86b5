/*
 * Asks the server, before an upload, whether an attachment file is already known, using a tokened
 * GET that returns a CheckPlanDesignModel.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 附件文件信息上传前服务器检查  
    /// </summary>
    public class CommandOfCheckAttatchmentFile : Command<ClientResult<CheckPlanDesignModel>>
    {
        public CommandOfCheckAttatchmentFile()
        {
            Uid = 88;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            var param = (CheckAttatchmentFileParams)UriParam;
            // The file's Md5 is sent as the guid value and type is always 3. For example, Md5
            // "ab12" and FileSize 2048 give "...?guid=ab12&type=3&filesize=2048".
            string uri = string.Format("api/Teacher/IsAttachmentsUpload?guid={0}&type=3&filesize={1}", param.Md5, param.FileSize);
            return uri;

        }
    }
}
