/*
 * Three commands that record a watch event with the server through GET requests, with the ids in
 * the query string. The base command builds its URI from a class id, a student id and a course id.
 * The two subclasses replace only Uri. They keep the constructor settings and the response
 * handling, which deserializes a ClientResult without payload and passes it to
 * HandleRequestResult.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using Newtonsoft.Json;

namespace VeldaRel.Business {

    public class CommandOfAddWatchLog : Command {
        public CommandOfAddWatchLog() {
            this.Uid = 43;
            this.WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri() {
            // UriParam must be a StudentCourseWatchLogParam, or this cast throws
            // InvalidCastException.
            StudentCourseWatchLogParam param = (StudentCourseWatchLogParam)this.UriParam;
            string uri = "api/Student/AddClassStudentCourseWatchLog";

            uri += "?classId=" + param.ClassId + "&studentId=" + param.StudentId + "&courseId=" + param.CourseId;
            return uri;
        }

        protected override void HandleResponseContent(string json) {
            ClientResult result = JsonConvert.DeserializeObject<ClientResult>(json);
            this.HandleRequestResult(result);
        }
    }

    public class CommandOfAddWatchLogByGuid : CommandOfAddWatchLog {
        public CommandOfAddWatchLogByGuid()
            : base() {
        }
        public override string Uri() {
            // This subclass needs a StudentVedioCourseWatchLogParam instead of the base class's
            // param type, and its guid takes the place of the course id in the query.
            StudentVedioCourseWatchLogParam param = (StudentVedioCourseWatchLogParam)this.UriParam;
            string uri = "api/Student/AddClassStudentCourseWatchLogByGuid";

            uri += "?classId=" + param.ClassId + "&studentId=" + param.StudentId + "&guid=" + param.Guid;
            return uri;
        }
    }
    public class CommandOfAddCourseAccountWatch: CommandOfAddWatchLog {
        public CommandOfAddCourseAccountWatch()
            : base() {
        }
        public override string Uri() {
            // UriParam must be a CourseWatchLogParam; string.Format puts the account id at {0} and
            // the course id at {1}.
            VeldaRel.Business.Params.CourseWatchLogParam param = (VeldaRel.Business.Params.CourseWatchLogParam)this.UriParam;
            string uri = string.Format("api/Teacher/AddCourseAccountWatch?accountId={0}&courseId={1}",param.AccountId, param.CourseId);
            return uri;
        }
    }
}
