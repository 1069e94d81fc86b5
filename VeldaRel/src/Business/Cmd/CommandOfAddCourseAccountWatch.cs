/*
 * Keeps the watch-log command's uid, token and GET settings and replaces only the path. Account
 * and course ids are read from a CourseWatchLogParam in UriParam.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfAddCourseAccountWatch : CommandOfAddWatchLog
    {
        public override string Uri()
        {
            var param = (CourseWatchLogParam)UriParam;
            var result = string.Format("api/Teacher/AddCourseAccountWatch?accountId={0}&courseId={1}",param.AccountId,param.CourseId);
            
            return result;
        }
    }
}
