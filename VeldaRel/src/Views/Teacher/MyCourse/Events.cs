using System.Collections.Generic;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Enum;
using VeldaRel.Views.Teacher.MyCourse.Course;
using VeldaRel.Views.Teacher.MyCourse.Question;
using System.Collections.ObjectModel;
using System.Collections;

namespace VeldaRel.Views.Teacher.MyCourse
{
    public delegate void GotoCourseViewEventHandle();
    /// <summary>
    /// A non-generic IList is used, so handlers must cast each item to its element type.
    /// </summary>
    public delegate void SelectedClassListEventHandle(IList items);
    public delegate void RelatedInfoCountChangedEventHandle(int count);

    /// <summary>
    /// 添加阶梯
    /// </summary>
    public enum AddStemType
    {
        None = 0,
        Text,
        Picture,
        Photo,
        Whiteboard,
        ScreenCapture,
        ScreenCapture2
    }

    public delegate void UpdateCourseInfoEventHandle(CourseSourceType sourceType, DradarelCourse course);

    /// <summary>
    /// The course is passed by ref, so a replacement DradarelCourse reaches the raiser. The count is an
    /// int with no stated range.
    /// </summary>
    public delegate void UpdateClassListEventHandle(CourseSourceType sourceType, ref DradarelCourse dradarelCourse,int courseId, IntoPublishType intoType,int count);

    public delegate void PublishCourseEventHandle(CourseSourceType sourceType, IntoPublishType intoType, CourseAboutPublishInfo info, ObservableCollection<PublishClassInfos> classList);

    public delegate void EditCourseEventHandle(DradarelCourse course, bool isEdit, ObservableCollection<PublishClassInfos> classList);
    
    /// <summary>
    /// 向题库里添加一道新题请求
    /// </summary>
    /// <param name="dradarelQuestion"></param>
    public delegate void AppendQuestionEventHandle(DradarelQuestion dradarelQuestion);

    /// <summary>
    /// The manager is passed by ref, so a handler can swap it for another instance that the raiser
    /// then uses.
    /// </summary>
    public delegate void AddLibraryQuestionEventHandle(ref DradarelQuestionManager manager);
}
