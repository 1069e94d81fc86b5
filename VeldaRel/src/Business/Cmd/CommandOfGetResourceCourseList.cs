/*
 * Loads a page of school resource-pool courses by POST. PostParam sends a copy of
 * ResourcePoolCourseParams with the keyword encoded. After the base parse, HandleResponseContent
 * prefixes item pictures with the small thumbnail root and sets LoadResult from how full the page
 * is. The relevant-resource command inherits all of it.
 */
using System;
using System.Linq;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Const;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取资源池课程列表
    /// </summary>
    public class CommandOfGetResourceCourseList : Command<ClientResult<PagedList<SchoolCourseListItemModel>>>
    {
        public CommandOfGetResourceCourseList()
        {
            this.Uid = (int)CmdType.LoadResourceCourseList;  
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/LoadSchoolCourseList2";
        }
        public override object PostParam()
        {
            var param = (ResourcePoolCourseParams)DeliveryParam;
            // Thirteen fields are copied, CourseTypes among them. Only KeyWord is changed, so
            // DeliveryParam itself stays unencoded.
            var newParam = new ResourcePoolCourseParams
            {
                PageIndex = param.PageIndex,
                PageSize = param.PageSize,
                TeacherId = param.TeacherId,
                SubjectId = param.SubjectId,
                KeyWord = DradarelStringConverter.GetUrlUtf8String(param.KeyWord),
                SchoolId = param.SchoolId,
                SchoolStageId = param.SchoolStageId,
                GradeId = param.GradeId,
                SortType = param.SortType,
                SearchType = param.SearchType,
                StartTime = param.StartTime,
                EndTime = param.EndTime,
                CourseTypes = param.CourseTypes
            };
            return newParam;
        }
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != Enum.LoadResult.Failed)
            {
                var model = (PagedList<SchoolCourseListItemModel>)Model;
                var url = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                // A blank thumbnail root leaves every PicUrl relative. Otherwise each non-blank
                // PicUrl becomes root + small size string + name.
                if (!string.IsNullOrWhiteSpace(url))
                {
                    url += PicSize.GetSizeString(PicSize.SizeType.Small);
                    foreach (var item in model.Items.Where(t=>!string.IsNullOrWhiteSpace(t.PicUrl)))
                    {
                        item.PicUrl = url + item.PicUrl;
                    }
                }
                // A PageIndex below 1 or a full page gives Successed. For example, PageIndex 1 and
                // PageSize 15 with 9 items gives SomeMore.
                LoadResult = model.PageIndex < 1 || model.Items.Count >= model.PageSize ? Enum.LoadResult.Successed : Enum.LoadResult.SomeMore;
            }
        }
    }
}
