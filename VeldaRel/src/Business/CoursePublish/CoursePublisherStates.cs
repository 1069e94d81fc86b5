/*
 * Shared vocabulary for course publishing: the stages an upload passes through, how it ended, and
 * the callback signatures used to report progress, step text, completion and a guid notification.
 */
using VeldaRel.Business.Model;
using VeldaRel.Log;

namespace VeldaRel.Business.CoursePublish
{
    //课程发布的部分
    public enum UploadPartType
    {
        /// <summary>
        /// Values are implicit, so each member's number follows its position (GetCourseInfo is 0,
        /// PublishClass 11, Compeleted 12); reordering or inserting members shifts them.
        /// </summary>
        GetCourseInfo,//课程发布中
        DelQuestion,//删除问题（上传课程）
        UploadCourseContent,//课程内容上传（上传课程）
        AddCourseContent,//添加课程内容数据（上传课程）
        AddCourseInfo,//添加课程信息（上传课程）
        UploadExtendInfo,//上传扩展属性（上传课程）
        AddExtendInfo,//直播课堂添加发布信息（上传课程）
        UploadQuestion,//问题上传
        AddQuestion,//添加问题（上传课程）
        AddQuestionInfo,//添加问题信息（上传课程）
        AddCloudCourseQuestion,//更新云课堂问题数（上传课程）
        PublishClass,//发布到班级（上传课程）
        Compeleted,//完成
    }

    public enum UploadResultType
    {
        Failed,
        Succeed,
        Cancel
    }

    public delegate void UploadProgressEventHandle(double progress);
    public delegate void UploadStepEventHandle(string step);
    /// <summary>
    /// Completion carries the outcome, an error message, which stage it concerns and a publish
    /// flag.
    /// </summary>
    public delegate void UploadCompletedEventHandle(UploadResultType result,string errorMessage,UploadPartType type,bool isPublish);

    public delegate void MoveCourseFromAssociateCourseManagerNotifyEventHandle(string guid);

    
}
