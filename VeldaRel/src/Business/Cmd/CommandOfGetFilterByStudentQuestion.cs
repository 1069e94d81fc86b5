/*
 * Fetches the stage filter tree for a student's wrong questions with a tokened GET that returns a
 * list of StageFilterModel.
 */
using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 学生错题筛选
    /// </summary>
    public class CommandOfGetFilterByStudentQuestion : Command<ClientResult<IList<StageFilterModel>>>
    {
        public CommandOfGetFilterByStudentQuestion()
        {
            Uid = 109;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {

            // UriParam must be a boxed int account id; any other type throws when unboxed.
            return string.Format("api/Public/GetFilterByStudentQuestion?accountId={0}", (int)UriParam);

        }
    }
}
