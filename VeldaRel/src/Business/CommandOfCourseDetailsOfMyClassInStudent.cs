/*
 * Reads one course's details for a student by GET, with the student and course ids in the query.
 * The relative picture and extension-file paths become full URLs before the model is stored. On
 * failure, LoadResult is set to Failed, and the server message is copied when the reply parsed.
 */
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfCourseDetailsOfMyClassInStudent : Command
    {
        public CommandOfCourseDetailsOfMyClassInStudent()
        {
           this.Uid = 25;
           this.WithoutToken = false;
           Type = RequestType.Get;
        }

        public override string Uri()
        {
            CourseDetailsOfStudentParam param = (CourseDetailsOfStudentParam)this.UriParam;
            string uri = "api/Student/GetCourseDetailByStudent";

            uri += "?studentId=" + param.StudentId + "&courseId=" + param.CourseId;

            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<ClassCourseDetailOfStudentModel>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    var dataInfo = result.Result;
                    // The picture gets the course thumbnail root plus the medium size string.
                    // PicUrl is prefixed whenever the root is non-blank, so a blank PicUrl becomes
                    // just the root and the size string.
                    var baseRootUrl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                    if (!string.IsNullOrWhiteSpace(baseRootUrl))
                    {
                        baseRootUrl += PicSize.GetSizeString(PicSize.SizeType.Medium);
                        dataInfo.PicUrl = baseRootUrl + dataInfo.PicUrl;
                    }
                    if (!string.IsNullOrWhiteSpace(dataInfo.FileName))
                    {
                        // FileName is prefixed only when it is non-blank, and the extension-file
                        // root is not checked. A null root concatenates as an empty string, which
                        // leaves FileName as it was.
                        dataInfo.FileName = PublicBusiness.RootUrlListModel.CourseExtendFileUrl + dataInfo.FileName;
                    }
                    this.Model = dataInfo; 
                    this.LoadResult = Common.LoadResult.Successed;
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
