using VeldaRel.Business.ViewModel;
using System.Collections.ObjectModel;
using VeldaRel.Views.Teacher.MyClass.Total;

namespace VeldaRel.Views.Teacher.MyClass.Course
{
    /// <summary>
    /// 完成批阅
    /// </summary>
    /// <param name="changed"></param>
    public delegate void CompleteAnnotationEventHandle(bool changed);

    /// <summary>
    /// 查看题目
    /// </summary>
    /// <param name="classId"></param>
    /// <param name="courseId"></param>
    /// <param name="index"></param>
    public delegate void WatchQuestionEventHandle(int classId, int courseId, ObservableCollection<TestTotalInfos> totalInfos,int index);
}
