using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 提交课程评价，返回课程新的评分
    /// </summary>
    public class CommandOfAddCourseCommentDetial : Command<ClientResult<double>>
    {
        /// <summary>
        /// Sent with the token and posted; the body comes from the base Command, as no PostParam
        /// override exists here.
        /// </summary>
        public CommandOfAddCourseCommentDetial()
        {
            this.Uid = (int)CmdType.AddCourseCommentDetial;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        /// <summary>
        /// The response is the course's new score as a double.
        /// </summary>
        public override string Uri()
        {
            return "api/Course/AddCourseCommentDetial";
        }
    }
}
