using System.Windows.Controls;

namespace VeldaRel.Pages.Teacher
{
    /// <summary>
    /// 完成上传
    /// </summary>
    /// <param name="result"></param>
    public delegate void UploadCompletedEventHandle(UploadResultType result, string errorMessage, UploadPartType type);

    /// <summary>
    /// 上传内容到资源服务器
    /// </summary>
    public enum UploadPartType
    {
        /// <summary>
        /// Passed with UploadCompletedEventHandle so a result and error message can be tied to one
        /// step. Numbering is implicit, from 0 for GetCourseInfo to 12 for Compeleted.
        /// </summary>
        GetCourseInfo, //获取课程信息
        DelQuestion,   //删除习题
        UploadCourseContent, //上传课程内容
        AddCourseContent, //上传课程内容到考拉云
        AddCourseInfo,    //添加课程信息到考拉云
        UploadExtendInfo, //上传课程扩展信息
        AddExtendInfo,   //添加扩展信息到考拉云
        UploadQuestion,  //上传习题
        AddQuestion,     //添加习题到考拉云
        AddQuestionInfo, //添加习题信息到考拉云
        AddCloudCourseQuestion, //添加云管理习题并且下发给班级
        PublishClass, //发布课程
        Compeleted //完成
    }

    /// <summary>
    /// 完成习题上传
    /// </summary>
    /// <param name="result"></param>
    /// <param name="errorMessage"></param>
    public delegate void UploadQuestionCompletedEventHandle(UploadQuestionResultType result, string errorMessage);
}
