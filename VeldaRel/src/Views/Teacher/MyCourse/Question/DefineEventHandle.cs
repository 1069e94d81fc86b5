using VeldaRel.Bridger.Course;
using VeldaRel.Business.Enum;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace VeldaRel.Views.Teacher.MyCourse.Question
{
    /// <summary>
    /// 进入发布类型
    /// </summary>
    public enum IntoPublishType
    {
        /// <summary>
        /// Passed back through CompletePublishEventHandle so the handler can tell which flow ended.
        /// NewDradarel is the default value, 0.
        /// </summary>
        NewDradarel, //新建讲义
        EditDradarel, //编辑讲义
        Publish, //发布
        ImportVideo, //导入视频
        NewHomework, //新建作业
        EditHomeword, //编辑作业
        /// <summary>
        /// The name the recorder's save uses for a new recording; the publish screen reads it as NewDradarel.
        /// </summary>
        Record = NewDradarel
    }

    /// <summary>
    /// 完成习题
    /// </summary>
    /// <param name="course"></param>
    /// <param name="sourceType"></param>
    /// <param name="contentType"></param>
    /// <param name="isNewHomework"></param>
    public delegate void CompleteQuestionEventHandle(DradarelCourse course, CourseSourceType sourceType, DradarelCourseContentType contentType, bool isNewHomework);

    /// <summary>
    /// 完成发布
    /// </summary>
    /// <param name="isCancel"></param>
    public delegate void CompletePublishEventHandle(IntoPublishType type, bool isCancel, DradarelCourse course);

    /// <summary>
    /// 通知习题数量改变
    /// </summary>
    /// <param name="count"></param>
    public delegate void NotifyQuestionCountChangedEventHandle(DradarelCourse course ,int count);

    /// <summary>
    /// append的习题信息
    /// </summary>
    public struct QuestionAppendInfo
    {
        /// <summary>
        /// This is a struct, so each read from the list is a copy and assigning a field of list[i]
        /// does not compile. Unset Guid and CreateDate are null, not empty.
        /// </summary>
        public string Guid;
        public int Id;
        public int Version;
        public string CreateDate;
        public string Name;
    }

    /// <summary>
    /// 选择习题回调
    /// </summary>
    /// <param name="list"></param>
    /// <returns></returns>
    public delegate int AppendLibraryQuestionEventHandle(IList<QuestionAppendInfo> list);
} 
