/*
 * Fetches the classes a teacher can publish to by GET, filtered by school, stage and grade. The
 * base form keys on a course id and the subclass on a guid, and each reads a different parameter
 * type.
 */
using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfSchoolClassListInTeacher : Command<ClientResult<IList<PublishClassListModel>>>
    {
        public CommandOfSchoolClassListInTeacher()
        {
			Uid = 29;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // http://localhost:8008/api/Teacher/GetSchoolClassListByTeacherId2?teacherId=31&courseId=1%22
            var p = (SchoolClassListToSchoolParam)UriParam;
            var u = string.Format("api/Teacher/GetSchoolClassListByTeacherId2?teacherId={0}&courseId={1}&schoolid={2}&schoolstageid={3}&gradeid={4}", p.TeacherId, p.CourseId, p.SchoolId, p.StageId, p.GradeId);
            return u;
        }
    }

    public class CommandOfSchoolClassListByGuidInTeacher : CommandOfSchoolClassListInTeacher
    {
        public CommandOfSchoolClassListByGuidInTeacher()
        {
			Uid = 29;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // http://localhost:8008/api/Teacher/GetSchoolClassListByGuid2?teacherId=31&guid=1
            var p = (SchoolClassListParam)UriParam;
            // StageId is sent under the schoolstageid key.
            var u = string.Format("api/Teacher/GetSchoolClassListByGuid2?teacherId={0}&guid={1}&schoolid={2}&schoolstageid={3}&gradeid={4}", p.TeacherId, p.Guid, p.SchoolId, p.StageId, p.GradeId);
            return u;
        }
    }
}
