/*
 * Reuses the resource course request and paging logic, changing only the uid to
 * LoadRelevantCloudCourseList, the value the relevant cloud list also sets.
 */
using System;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取资源池课程列表
    /// </summary>
    public class CommandOfGetRelevantResourceCourseList : CommandOfGetResourceCourseList
    {
        public CommandOfGetRelevantResourceCourseList()
        {
            this.Uid = (int)CmdType.LoadRelevantCloudCourseList;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
    }
}
