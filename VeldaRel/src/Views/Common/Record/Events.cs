using System.Windows;
using System.Windows.Media.Imaging;
using VeldaRel.Business.ViewModel;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// Handlers receive the fixed position to apply to the inserted picture.
    /// </summary>
    public delegate void UpdatePicturePositionEventHandle(DradarelFixedPos pos);
    public delegate void NotifyWatermarkChangedEventHandle(bool delete);

    public delegate void UpdateQuestionEventHandle(int courseId, int answerCount);

    public delegate void FinishRecordEventHandle();
    /// <summary>
    /// The flag carries the user's choice when a recording already exists: cancel, overwrite it, or
    /// keep recording.
    /// </summary>
    public delegate void NotifyEventHandle(ContinueRecordFlag flag);

    public enum ContinueRecordFlag
    {
        Cancel,
        Cover,
        Continue,
    }

    /// <summary>
    /// Only System is pinned to 0. Solid and User follow at 1 and 2, so inserting a member before
    /// them renumbers any stored values.
    /// </summary>
    public enum BackgroundPatternType
    {
        System = 0,
        Solid,
        User,
    }

    /// <summary>
    /// None is 0, so an unset ImageAction field reads as no pending image request.
    /// </summary>
    public enum ImageAction
    {
        None = 0,
        Photo,
        InsertPicture,
        ScreenCapture,
        ScreenCapture2,
        ImportPpt,
        Background,
        Watermark,
    }

    /// <summary>
    /// 插入图片请求
    /// </summary>
    /// <param name="action"></param>
    public delegate void InsertImageEventHandle(ImageAction action);

    /// <summary>
    /// The time is passed as an int with no unit stated, so check the raiser before converting it.
    /// </summary>
    public delegate void ContinueRecordEventHandle(int time);

    /// <summary>
    /// The template is nullable, so handlers must accept null as well as a template.
    /// </summary>
    public delegate void WhiteboardTemplateChangedEventHandle(WhiteboardTemplate? template);

    public enum TemplateSelectType
    {
        Edit = 0,
        Change,
    }

    public delegate void TemplateSelectEventHandle(TemplateSelectType type);

    /// <summary>
    /// 白板文本插入通知
    /// </summary>
    /// <param name="shape"></param>
    /// <param name="first"></param>
    /// <param name="cancel"></param>
    public delegate void TextInsertEventHandle(DradarelTextShape shape, BitmapImage image, bool first, bool cancel, ShapePosition pos, bool hadPos);

    public delegate void InsertShapeEventHandle(WhiteboardShape shape);

    public delegate void SelectColorEventHandle(DradarelPenColor color);

    public delegate void PenChangedEventHandle(DradarelPenMode mode, PenSize size);

    public delegate void EraserChangedEventHandle(EraserMode mode, PenSize size);

    public delegate void PageCountSwitchEventHandle(int index);

    public delegate void IndicatorChangedEventHandle(IndicatorMode mode, PenSize size);

    /// <summary>
    /// None comes first, so default(PlayCourseMode) means no source has been chosen.
    /// </summary>
    public enum PlayCourseMode
    {
        None,
        Local,
        Url,
        Guide,
        Cloud,
    }

    public enum WhiteboardTemplateType
    {
        Empty,
        New,
        System,
        User,
        Edit
    }

    /// <summary>
    /// Members use implicit values from 0, so reordering them changes any value that was persisted
    /// or compared by number.
    /// </summary>
    public enum EraserMode
    {
        Stroke = 0,
        Eraser,
        Screen
    }
    public enum PenSize
    {
        Small = 0,
        Medium,
        Large
    }

    public enum IndicatorMode
    {
        Indicator = 0,

        Laser,

        Aperture
    }
}
