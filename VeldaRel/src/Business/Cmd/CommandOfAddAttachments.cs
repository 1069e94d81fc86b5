/*
 * Posts attachment details to the teacher attachments endpoint as Uid 88 with a token; it does not
 * override the request body, so the body its base command builds is sent unchanged.
 */
namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 课件上传-更新附件信息
    /// </summary>
    public class CommandOfAddAttachments : CommandOfAddPlanDesignInfo
    {
        public CommandOfAddAttachments()
        {
            Uid = 88;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            string uri = "api/Teacher/AddAttachments";
            return uri;
        }
    }
}
