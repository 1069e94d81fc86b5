/*
 * Loads one page of cloud courses by POST. PostParam sends a copy of CloudCourseParams with the
 * keyword encoded. HandleResponseContent then prefixes item pictures and grades the page by how
 * full it is. The relevant-course command reuses all of this under another uid.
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
    public class CommandOfGetCloudCourseList : Command<ClientResult<PagedList<CloudCourseListItemModel>>>
    {
        public CommandOfGetCloudCourseList()
        {
            this.Uid = (int)CmdType.LoadCloudCourseList;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Cloud/LoadCloudCourseList";
        }
        public override object PostParam()
        {
            var param = (CloudCourseParams)DeliveryParam;
            // Building a new object lets only KeyWord be URL-encoded, so the caller's
            // DeliveryParam keeps its raw text.
            var newParam = new CloudCourseParams
            {
                PageIndex = param.PageIndex,
                PageSize = param.PageSize,
                TeacherId = param.TeacherId,
                KeyWord = DradarelStringConverter.GetUrlUtf8String(param.KeyWord),
                SchoolStageId = param.SchoolStageId,
                GradeId = param.GradeId,
                SubjectId = param.SubjectId,
                CourseTypes = param.CourseTypes
            };
            return newParam;
        }
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != Enum.LoadResult.Failed)
            {
                var model = (PagedList<CloudCourseListItemModel>)Model;
                var url = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                if (!string.IsNullOrWhiteSpace(url))
                {
                    url += PicSize.GetSizeString(PicSize.SizeType.Small);
                    // Items with blank PicUrl are skipped, so they stay blank instead of becoming
                    // a bare root address.
                    foreach (var item in model.Items.Where(t => !string.IsNullOrWhiteSpace(t.PicUrl)))
                    {
                        item.PicUrl = url + item.PicUrl;
                    }
                }
                // A full page gives Successed and a short page gives SomeMore. For example, with
                // PageSize 20, 20 items gives Successed and 7 gives SomeMore. A PageIndex below 1
                // always gives Successed.
                LoadResult = model.PageIndex < 1 || model.Items.Count >= model.PageSize ? Enum.LoadResult.Successed : Enum.LoadResult.SomeMore;
            }
        }
    }
}
