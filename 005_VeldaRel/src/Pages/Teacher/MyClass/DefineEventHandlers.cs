using VeldaRel.Business.ViewModel;
using System.Collections.ObjectModel;

namespace VeldaRel.Pages.Teacher.MyClass
{
    /// <summary>
    /// 完成批阅
    /// </summary>
    /// <param name="changed"></param>
    public delegate void CompleteAnnotationEventHandle(bool changed);

    /// <summary>
    /// 批阅动作
    /// </summary>
    public enum NotaionAction
    {
        WillGoback, //要返回上一步操作 
        Notating  //批阅中
    }

    /// <summary>
    /// 批阅类型
    /// </summary>
    public enum NotationType
    {
        /// <summary>
        /// Both is Notation plus Score (1 + 2 = 3). No member is 0, so an unset NotationType field
        /// holds a value with no name.
        /// </summary>
        Notation =1,
        Score = 2,
        Both = 3
    }

    /// <summary>
    /// 查看题目
    /// </summary>
    /// <param name="classId"></param>
    /// <param name="courseId"></param>
    /// <param name="index"></param>
    public delegate void WatchQuestionEventHandle(int classId, int courseId, ObservableCollection<TestTotalInfos> totalInfos,int index);
}
