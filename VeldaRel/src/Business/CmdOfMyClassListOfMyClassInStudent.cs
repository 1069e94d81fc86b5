/*
 * Two student-side class commands. The list command posts to a fixed URI and deserializes a paged
 * list of ClassListModel. It turns each relative picture path into a full small-thumbnail URL,
 * then sets LoadResult from how full the page is. The details command sends class and student ids
 * in a GET query and passes the ClassStudentDetailModel result to HandleRequestResult.
 */
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business
{

    public class CommandOfClassListOfMyClassInStudent : Command
    {
        public CommandOfClassListOfMyClassInStudent()
        {
           this.Uid = 22;
           this.WithoutToken = false;
           Type = RequestType.Post;
        }

        public override string Uri()
        {
            string uri = "api/Student/LoadClassList";
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<PagedList<ClassListModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    // For root R, size string S and PicUrl P, the new PicUrl is R + S + P. If the
                    // root is blank, no item changes, and items with a blank PicUrl keep it as it
                    // is.
                    var baseRootUrl = PublicBusiness.RootUrlListModel.ClassThumbnailRootUrl;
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
                    // A page means more data may follow when it is full or when its index is below
                    // 1. For example, PageSize 20 and PageIndex 3 with 20 items gives Successed,
                    // while 7 items gives NoMoreData; PageIndex 0 gives Successed whatever the
                    // count.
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
                // This branch runs when the body deserializes to null, such as the JSON literal
                // null, and no ErrorMessage is set.
                this.LoadResult = Common.LoadResult.Failed;
            }
        }
    }





    public class CommandOfClassDetailsOfMyClassInStudent : Command
    {
        public CommandOfClassDetailsOfMyClassInStudent()
        {
           this.Uid = 23;
           this.WithoutToken = false;
           Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a ClassDetailsOfStudentParam; its class id and student id are
            // appended in their default string form.
            ClassDetailsOfStudentParam param = (ClassDetailsOfStudentParam)this.UriParam;
            string uri = "api/Student/GetClassDetailByStudentId";

            uri += "?classId=" + param.ClassId + "&studentId=" + param.StudentId;

            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<ClassStudentDetailModel>>(json);
            this.HandleRequestResult(result);
        }
    }
}
