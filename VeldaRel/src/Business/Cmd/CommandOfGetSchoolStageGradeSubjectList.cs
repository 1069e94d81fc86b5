/*
 * Loads the stage, grade and subject data for one account with the login token. UriParam must be a
 * boxed Int32 account id, or the cast throws.
 */
using System;

using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetSchoolStageGradeSubjectList : Command<ClientResult<CommonStuAndTeaModel>>
    {
        public CommandOfGetSchoolStageGradeSubjectList()
        {
            Uid = 85;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override String Uri()
        {
            return "api/Public/GetStageGradeSubjectByAccountId?accountId=" + (Int32)UriParam;
        }
    }
}
