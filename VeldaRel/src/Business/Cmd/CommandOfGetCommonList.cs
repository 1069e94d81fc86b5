/*
 * Loads the stage, grade and subject lists from GetCommonList2 with the login token. The reply
 * parses into SchoolStageGradeSubjectListModel.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 学段年级学科
    /// </summary>
    public class CommandOfGetCommonList : Command<ClientResult<SchoolStageGradeSubjectListModel>>
    {
        public CommandOfGetCommonList()
        {
            Uid = 6;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            return "api/Public/GetCommonList2";
        }
    }
}
