using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 课程评价状态：是否开放评价、本人是否已评价、平均分
    /// </summary>
    public class CommandOfGetCourseCommented : Command<ClientResult<CourseCommentStatusModel>>
    {
        /// <summary>
        /// Posted with the token; the body comes from the base Command.
        /// </summary>
        public CommandOfGetCourseCommented()
        {
            this.Uid = (int)CmdType.GetCourseCommented;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        /// <summary>
        /// One CourseCommentStatusModel for the course and the current user.
        /// </summary>
        public override string Uri()
        {
            return "api/Course/GetCourseCommented";
        }
    }
}
