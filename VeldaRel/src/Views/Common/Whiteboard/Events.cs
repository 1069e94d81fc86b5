using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Business.ViewModel;
using VeldaRel.Views.Common.Record;
using System.Collections.ObjectModel;

namespace VeldaRel.Views.Common.Whiteboard
{
    /// <summary>
    /// 白板委托
    /// </summary>
    /// <param name="suc"></param>
    public delegate void WhiteboardInitedEventHandle(bool suc,string msg);

    /// <summary>
    /// 文本插入
    /// </summary>
    /// <param name="first">首次创建文本</param>
    public delegate void TextInsertRequestEventHandle(DradarelTextShape shape,bool first);

    public delegate void RedoChangedEventHandle(bool can);

    public delegate void UndoChangedEventHandle(bool can);

    /// <summary>
    /// The pen size and the eraser size are separate arguments, so one notification carries both
    /// tool settings.
    /// </summary>
    public delegate void WhiteboardConfigNotifyEventHandle(DradarelPenMode mode, PenSize size, DradarelPenColor color,PenSize eraserSize);

    public delegate void PreviewCourseEventHandle(DradarelCourse course);

    public enum DrawType
    {
        Select=0,
        Stroke,
        Eraser
    }

    /// <summary>
    /// Both the recorder and the class list are passed by ref, so a save handler may replace either
    /// and the raiser sees the new instances.
    /// </summary>
    public delegate void SaveCourseEventHandle(ref DradarelRecorder recorder, DradarelCourse course,bool isEdit,ref ObservableCollection<PublishClassInfos> classList, bool canGiveup);

    public delegate void PhotoRequestEventHandle();

    public delegate void CropRequestEventHandle(BitmapImage bitmap);

    public enum PointType
    {
        Mouse,
        Touch,
        Stylus
    }

    public delegate void NotifyBackgrounVisibleEventHandle();

    public delegate void NotifyShapeSelectVisibleEventHandle(VeldaRel.Common.Other.WhiteboardInfo info);

    /// <summary>
    /// A failed answer still passes a directory argument, so check suc before using dir.
    /// </summary>
    public delegate void WhiteboardAnswerEventHandle(bool suc, DradarelWhiteboardDirectory dir);

    public delegate void CompleteTemplateEventHandle(DradarelWhiteboardTemplate template);

    public delegate void WhiteboardQuestionChangedEventHandle(DradarelWhiteboardDirectory dir);

    /// <summary>
    /// The course is passed by ref, so a handler that adds a question may replace the whole course
    /// object.
    /// </summary>
    public delegate void AddQuestionEventHandle(ref DradarelCourse dradarelCourse);
    public delegate void NotifySaveTempCourseEventHandle();

    /// <summary>
    /// Numbering starts at 1, so default(NotationType), which is 0, matches no member and can mark
    /// an unset value.
    /// </summary>
    public enum NotationType
    {
        Notation=1,
        Score,
        Both
    }

    /// <summary>
    /// The Will members signal an intent before the action takes effect. Notating and Looking
    /// describe the current state.
    /// </summary>
    public enum NotaionAction
    {
        WillInto,
        WillExit,
        WillGoback,
        Notating,
        Looking,
    }

    public enum WhiteboardMode
    {
        Course,
        Annotation,
        AddQuestion,
        Answer,
        Template,
        AcivityExplain,
    }

    public enum AnnotationOperateType
    {
        /// <summary>
        /// 插入图片
        /// </summary>
        InsertPicture = 0,

        /// <summary>
        /// 插入文字
        /// </summary>
        InsertText,

        /// <summary>
        /// 插入图形
        /// </summary>
        InsertShape,

        /// <summary>
        /// 橡皮擦
        /// </summary>
        Eraser,

        /// <summary>
        /// 笔锋
        /// </summary>
        Selector,

        /// <summary>
        /// 激光笔
        /// </summary>
        Indicator,

        /// <summary>
        /// 画笔颜色选择
        /// </summary>
        PenColorSelect,

        /// <summary>
        /// 撤销
        /// </summary>
        Undo,

        /// <summary>
        /// 重复
        /// </summary>
        Redo,
    }
}
