using System.Collections.Generic;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 课程评价汇总
    /// </summary>
    public class CommandOfGetCourseCommentComposite : Command<ClientResult<IList<CouresCommentCompositeModel>>>
    {
        /// <summary>
        /// Posted with the token; the body comes from the base Command.
        /// </summary>
        public CommandOfGetCourseCommentComposite()
        {
            this.Uid = (int)CmdType.GetCourseCommentComposite;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        /// <summary>
        /// Returns one CouresCommentCompositeModel per summary entry as an IList.
        /// </summary>
        public override string Uri()
        {
            return "api/Course/GetCourseCommentComposite";
        }
    }
}
