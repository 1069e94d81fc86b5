using System.Collections.Generic;
using VeldaRel.Bridger;
using VeldaRel.Business.ViewModel;
using System.Collections.ObjectModel;
using System.Collections;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    public delegate void GotoCourseViewEventHandle();
    /// <summary>
    /// When cancel is true, the course info passed alongside describes the relation being undone.
    /// </summary>
    public delegate void RelatedCourseEventHandle(bool cancel, CourseInfosViewModel courseInfo,DradarelCourseLocationType type);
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

    public delegate void NotifyAddTypeEventHandle(AddStemType type);

    /// <summary>
    /// The course is passed by ref, so a handler may replace the instance, and the caller sees the
    /// new object afterwards.
    /// </summary>
    public delegate void UpdateCourseInfoEventHandle(VeldaRel.Common.CourseSourceType sourceType, ref DradarelCourse course);

    /// <summary>
    /// The course is passed by ref, so a replacement DradarelCourse reaches the raiser. The count is an
    /// int with no stated range.
    /// </summary>
    public delegate void UpdateClassListEventHandle(VeldaRel.Common.CourseSourceType sourceType, ref DradarelCourse dradarelCourse,int courseId, IntoPublishType intoType,int count);

    public delegate void PublishCourseEventHandle(VeldaRel.Common.CourseSourceType sourceType, IntoPublishType intoType, CourseAboutPublishInfo info, ObservableCollection<VeldaRel.Business.ViewModel.PublishClassInfos> classList);

    public delegate void EditCourseEventHandle(DradarelCourse course, bool isEdit, ObservableCollection<PublishClassInfos> classList);
    
    /// <summary>
    /// 向题库里添加一道新题请求
    /// </summary>
    /// <param name="dradarelQuestion"></param>
    public delegate void AppendQuestionEventHandle(ref DradarelQuestion dradarelQuestion);

    /// <summary>
    /// The manager is passed by ref, so a handler can swap it for another instance that the raiser
    /// then uses.
    /// </summary>
    public delegate void AddLibraryQuestionEventHandle(ref DradarelQuestionManager manager);

    /// <summary>
    /// Cancel tells the handler to ignore the text instead of committing it.
    /// </summary>
    public delegate void CompleteInputEventHandle(string text, bool cancel);
}
