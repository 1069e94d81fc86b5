/*
 * Retrieves the full subject list with the login token and no parameters. The reply's Result, an
 * IList of SubjectInfoModel, is placed in Model.
 */
using System;
using System.Collections.Generic;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取学科
    /// </summary>
    public class CommandOfGetSubjectList : Command<ClientResult<IList<SubjectInfoModel>>>
    {
        public CommandOfGetSubjectList()
        {
            Uid = 5;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            return "api/Subject/GetSubjectList";
        }
    }
}
