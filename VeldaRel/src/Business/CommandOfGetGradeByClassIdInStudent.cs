/*
 * Reads the grades for a class by GET and passes the ClientResult list of GradeModel to
 * HandleRequestResult.
 */
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business
{

    public class CommandOfGetGradeByClassIdInStudent : Command
    {
        public CommandOfGetGradeByClassIdInStudent()
        {
           this.Uid = 24;
           this.WithoutToken = false;
           Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a boxed int class id, and the query key is written in lower case as
            // classid.
            string uri = "api/Public/GetGradeByClassId?classid=" + (int)UriParam;
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<System.Collections.Generic.IList<GradeModel>>>(json);
            this.HandleRequestResult(result);
        }
    }
}
