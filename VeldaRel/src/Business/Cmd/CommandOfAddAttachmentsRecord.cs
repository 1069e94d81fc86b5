/*
 * Tells the server that a normal courseware download finished by posting to the attachments record
 * endpoint; WithoutToken is true here, unlike the upload command, and the body comes from the base
 * command.
 */
namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 课件下载成功后更新服务器下载记录(普通课件)
    /// </summary>
    public class CommandOfAddAttachmentsRecord : CommandOfAddLearnPlanDownloadRecord
    {
        public CommandOfAddAttachmentsRecord()
        {
            Uid = 88;
            WithoutToken = true;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            string uri = "api/Teacher/AddAttachmentsRecord";

            return uri;
        }
    }
}
