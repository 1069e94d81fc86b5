/*
 * Delegate types for class actions, each keyed by an int class id; starting a test also passes the
 * subject list plus stage and grade ids.
 */
using System.Collections.Generic;

namespace VeldaRel.Pages.Teacher.MyClass
{
    /// <summary>
    /// 发通知
    /// </summary>
    public delegate void SendNoticeEventHandle(int classId, string  className, int teacherId, int subjectId, string guid);

    public delegate void WatchClassMembersEventHandle(int classId);
    public delegate void StartClassTestEventHandle(int classId, string className, IList<Business.Model.SubjectInfoModel> subjectList, int stageId, int gradeId);
}
