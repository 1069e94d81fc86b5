/*
 * Question-reading commands that each pass their own CmdType to the BaseCommandOfGetQuestionInfo
 * constructor, plus an answer-count command that reuses the answer-list command.
 */
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfGetQuestionInfo : BaseCommandOfGetQuestionInfo
    {
        public CommandOfGetQuestionInfo()
            : base(CmdType.GetQuestionInfo)
        {
        }
    }



    public class CommandOfGetCloudQuestionInfo : BaseCommandOfGetQuestionInfo
    {
        public CommandOfGetCloudQuestionInfo()
            : base(CmdType.GetCloudQuestionInfo)
        {
           
        }

        public override string Uri()
        {
            // The cloud variant puts the int id in the URI path, not in a query string, so
            // UriParam must be a boxed int.
            string uri = "api/Question/GetCloudQuestionById/" + (int)this.UriParam;
            return uri;
        }
    }


    public class CommandOfGetAnswerListCountInStudent : CommandOfCourseDetailsIsListInfoOfMyClassInStudent
    {
        public CommandOfGetAnswerListCountInStudent()
        {
            // The base constructor runs first and sets Uid to 25, and this value replaces it. The
            // URI and the paged answer parsing come unchanged from the base class.
            this.Uid = 30;
            this.WithoutToken = false;
            Type = RequestType.Post;
        }
    }
}
