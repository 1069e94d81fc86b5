/*
 * Reuses the cloud course list command unchanged except for its uid, LoadRelevantCloudCourseList.
 */
using System;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetRelevantCloudCourseList : CommandOfGetCloudCourseList
    {
        public CommandOfGetRelevantCloudCourseList()
        {
            this.Uid = (int)CmdType.LoadRelevantCloudCourseList;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
    }
}
