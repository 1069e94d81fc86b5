/*
 * Delegate signatures and result enums for teacher uploads: progress arrives as a fraction from 0
 * to 1, steps arrive as text, and separate enums report whole-upload, plan-upload and
 * question-upload outcomes.
 */
namespace VeldaRel.Pages.Teacher
{
    /// <summary>
    /// 上传进度
    /// </summary>
    /// <param name="progress">[0,1]</param>
    public delegate void UploadProgressEventHandle(double progress);

    /// <summary>
    /// 通知当前步骤
    /// </summary>
    /// <param name="step"></param>
    public delegate void UploadStepEventHandle(string step);

    /// <summary>
    /// Unlike the plan and question results, this enum tells Completed apart from Published.
    /// </summary>
    public enum UploadResultType
    {
        Failed,
        Completed,
        Published,
        Cancel
    }

    public enum UploadPlanResultType
    {
        Failed,
        Successed,
        Cancel
    }

    public enum UploadQuestionResultType
    {
        Failed,
        Successed,
        Cancel
    }

    /// <summary>
    /// Pairs the plan outcome with message text.
    /// </summary>
    public delegate void UploadPlanDesignCompletedEventHandle(UploadPlanResultType action, string errorMessage);
    /// <summary>
    /// TeacherCourseManageManager 通知发送上传备课任务
    /// </summary>
    public delegate void MoveCourseFromAssociateCourseManagerNotifyEventHandle(string guid);
    public delegate void MoveOneFromAssociatePlaceNotifyEventHandle(string guid);
}
