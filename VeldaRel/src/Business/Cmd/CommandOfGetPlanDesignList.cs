/*
 * Loads a page of school learn plans by POST, reusing ResourcePoolCourseParams for its filters and
 * the LoadResourceCourseList uid. PostParam sends an encoded copy of the parameters.
 * HandleResponseContent only decides whether the page came back full.
 */
using System;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Const;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetPlanDesignList : Command<ClientResult<PagedList<SchoolLearnPlanInfoModel>>>
    {

        public CommandOfGetPlanDesignList()
        {
            this.Uid = (int)CmdType.LoadResourceCourseList;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/LoadSchoolLearnPlan";
        }
        public override object PostParam()
        {
            var param = (ResourcePoolCourseParams)DeliveryParam;
            // Copying keeps the caller's keyword unencoded, and only KeyWord goes through
            // GetUrlUtf8String. CourseTypes is not among the copied fields, so the sent object
            // holds its default.
            var newParam = new ResourcePoolCourseParams
            {
                PageIndex = param.PageIndex,
                PageSize = param.PageSize,
                TeacherId = param.TeacherId,
                SchoolId = param.SchoolId,
                SchoolStageId = param.SchoolStageId,
                GradeId = param.GradeId,
                SubjectId = param.SubjectId,
                SortType=param.SortType,
                KeyWord=DradarelStringConverter.GetUrlUtf8String(param.KeyWord),
                SearchType = param.SearchType,
                StartTime = param.StartTime,
                EndTime = param.EndTime
            };
            return newParam;
        }
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != Enum.LoadResult.Failed)
            {
                var model = (PagedList<SchoolLearnPlanInfoModel>)Model;
                
                // No picture rewriting happens here. For example, PageIndex 2 and PageSize 10 with
                // 10 items gives Successed, and with 3 items gives SomeMore.
                LoadResult = model.PageIndex < 1 || model.Items.Count >= model.PageSize ? Enum.LoadResult.Successed : Enum.LoadResult.SomeMore;
            }
        }
    }
}
