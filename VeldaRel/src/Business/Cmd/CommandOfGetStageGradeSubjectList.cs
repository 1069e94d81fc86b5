/*
 * Loads the cascading stage, grade and subject filters for a teacher with the login token.
 * UriParam must be a boxed Int32 teacher id, appended as teacherId.
 */
using System;
using System.Collections.Generic;

using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetStageGradeSubjectList : Command<ClientResult<IList<StageFilterModel>>>
    {
        public CommandOfGetStageGradeSubjectList()
        {
            Uid = 86;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override String Uri()
        {
            return "api/Public/GetCascadeStageGradeSubjectByTeacherId?teacherId=" + (Int32)UriParam;
        }
    }
}
