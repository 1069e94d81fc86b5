/*
 * Posts to a fixed URI for a student's class-course list and deserializes a PagedList of
 * ClassCourseListOfStudentModel. Each non-blank PicUrl becomes a full small-thumbnail URL built
 * from the course thumbnail root. The page is stored as Model, and LoadResult then reports whether
 * more pages may follow, by the same rule as the class-list command.
 */
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business
{

    public class CommandOfCourseListOfMyClassInStudent : Command
    {
        public CommandOfCourseListOfMyClassInStudent()
        {
           this.Uid = 24;
           this.WithoutToken = false;
           Type = RequestType.Post;
        }

        public override string Uri()
        {
            string uri = "api/Student/LoadClassCourseList";
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<PagedList<ClassCourseListOfStudentModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    var baseRootUrl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                    if (!string.IsNullOrWhiteSpace(baseRootUrl))
                    {
                        baseRootUrl += PicSize.GetSizeString(PicSize.SizeType.Small);
                        foreach (var dataInfo in result.Result.Items)
                        {
                            if (!string.IsNullOrWhiteSpace(dataInfo.PicUrl))
                            {
                                dataInfo.PicUrl = baseRootUrl + dataInfo.PicUrl;
                            }
                        }
                    }
                    this.Model = result.Result;
                    // For example, PageSize 10 and PageIndex 2 with 10 items gives Successed,
                    // while 4 items gives NoMoreData. An empty page 2 of size 10 also gives
                    // NoMoreData, and a PageIndex below 1 gives Successed whatever the count.
                    if (result.Result.PageIndex < 1 || result.Result.Items.Count >= result.Result.PageSize)
                    {
                        this.LoadResult = Common.LoadResult.Successed;
                    }
                    else
                    {
                        LoadResult = Common.LoadResult.NoMoreData;
                    }
                }
                else
                {
                    this.LoadResult = Common.LoadResult.Failed;
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                this.LoadResult = Common.LoadResult.Failed;
            }
        }
    }
}
