/*
 * Collects the teacher commands that count course publishing and list the classes a course or
 * notice goes to. Four of the five post to fixed endpoints. The notice class list is a GET whose
 * query is built from a GetNoticeClassListParams.
 */
using System;
using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetCoursePublishCountOfTeacher : Command<ClientResult<IList<CoursePublishInfoModel>>>
    {
        public CommandOfGetCoursePublishCountOfTeacher()
        {
			Uid = 17;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/GetLocalCoursePublishCountList";
        }
    }


	public class CommandOfGetCoursePublishCountByGuid : Command<ClientResult<IList<CoursePublishCountInfoModel>>>
    {
        public CommandOfGetCoursePublishCountByGuid()
        {
			// Shares Uid 17 with the publish count command above.
			Uid = 17;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/GetLocalCoursePublishCountListByGuid";
        }
    }

	/// <summary>
	/// Has no constructor of its own, so the base one sets Uid 17 and POST; only the endpoint
	/// differs.
	/// </summary>
	public class CommandOfGetLocalCourseNoPublishCountListByGuid : CommandOfGetCoursePublishCountByGuid
	{
		public override string Uri()
		{
			return "api/Teacher/GetLocalCourseNoPublishCountListByGuid";
		}
	}

    public class CommandOfGetLocalCoursePublishClassList : Command<ClientResult<IList<ClassListModel>>>
    {
        public CommandOfGetLocalCoursePublishClassList()
        {
			Uid = 16;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/GetCourseClassList";
        }
    }

    public class CommandOfGetNoticeClassListByGuid : Command<ClientResult<IList<NoticeClassListModel>>>
    {
        public CommandOfGetNoticeClassListByGuid()
        {
			Uid = 77;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            //api/Teacher/GetNoticeClassListByGuid?teacherId=1&guid=3
            var p = (GetNoticeClassListParams)UriParam;
            // The Guid goes through GetUrlUtf8String before insertion, while TeacherId goes in as
            // string.Format renders it.
            return string.Format("api/Teacher/GetNoticeClassListByGuid?teacherId={0}&guid={1}", p.TeacherId, p.Guid.GetUrlUtf8String());
        }
    }
}
