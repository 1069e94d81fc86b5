/*
 * Fetches the course comment templates as a list of CouresCommentTypeModel with a tokened GET that
 * has no query parameters.
 */
using System.Collections.Generic;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    ///课程评论模版 
    /// </summary>
    public class CommandOfGetCourseCommentTemplate : Command<ClientResult<IList<CouresCommentTypeModel>>>
    {
        public CommandOfGetCourseCommentTemplate()
        {
            Uid = 125;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            return "api/Course/GetCourseCommentTemplate";

        }
    }
}
