/*
 * Sends a POST to api/Teacher/AddAttachmentsRecord and keeps all other behaviour from
 * CommandOfAddLearnPlanDownloadRecord.
 */
namespace VeldaRel.Business
{
    /// <summary>添加课件下载记录
    /// </summary>
    public class CommandOfAddAttachmentsRecord : CommandOfAddLearnPlanDownloadRecord
    {
        public CommandOfAddAttachmentsRecord()
        {
            Uid = 88;
            // WithoutToken is true, so this record is sent without the token that the upload
            // command requires.
            WithoutToken = true;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/AddAttachmentsRecord";
        }
    }
}
