using System.Collections.Generic;
using VeldaRel.Business.ViewModel;

namespace VeldaRel.Views.Student.MyClass
{
    public delegate void GoBackEventHandle();

    /// <summary>
    /// 回答问题
    /// </summary>
    /// <param name="classId"></param>
    /// <param name="courseId"></param>
    /// <param name="list"></param>
    /// <param name="index"></param>
    /// <param name="canAnswer">老师开关打开时相应的问题可答(True),关闭时相应的问题不可答(False)</param>
    public delegate void AnswerQuestionEventHandle(int classId, int courseId, IList<TestAnswerInfos> list,int index,bool canAnswer);

    /// <summary>
    /// 查活动记录
    /// </summary>
    public delegate void WatchActivityRecordEventHandle(int classId);

    /// <summary>
    /// 查通知
    /// </summary>
    public delegate void WatchNoticeEventHandle(int classId, int subjectId);
}
