/*
 * Fetches the subjects tied to a teacher, with UriParam as a boxed Int32 teacher id, and then
 * rebuilds the list locally.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取教师相关学科
    /// </summary>
    public class CommandOfGetTeacherSubjectList : Command<ClientResult<IList<SubjectInfoModel>>>
    {
        public CommandOfGetTeacherSubjectList()
        {
            Uid = 7;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override String Uri()
        {
            return "api/Teacher/GetSubjectByTeacherId?teacherId=" + (Int32)UriParam;
        }
        protected override void HandleResponseContent(String json)
        {
            base.HandleResponseContent(json);
            if (LoadResult == Enum.LoadResult.Successed)
            {
                var model = (IList<SubjectInfoModel>)this.Model;
                // Each subject keeps only its Id, and its name comes from
                // PublicBusiness.GetSubjectName, so names sent by the server are dropped. Model
                // becomes a new List.
                this.Model = model.Select(t => new SubjectInfoModel()
                                                   {Id = t.Id, Name = VeldaRel.ViewModel.Account.PublicBusiness.GetSubjectName(t.Id)})
                    .ToList();

                // The outcome stays Successed; only Model has been swapped.
                LoadResult = Enum.LoadResult.Successed;
            }
        }
    }
}
