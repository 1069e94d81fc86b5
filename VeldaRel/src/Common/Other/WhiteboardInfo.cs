/*
 * Plain data holders for whiteboard tool settings, with one WhiteboardInfo per whiteboard mode
 * grouped in WhiteboardRecordInfo. WhiteboardRecordInfoManager reads and writes them as JSON, so
 * their property names are the keys in the stored file.
 */
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Views.Common.Record;

namespace VeldaRel.Common.Other
{
    public class WhiteboardInfo
    {
        public PenSize EraserSize { get; set; }
        public DradarelPenMode PenMode { get; set; }
        public PenSize PenSize { get; set; }
        public DradarelPenColor PenColor { get; set; }
        public DradarelPenColor ShapeColor { get; set; }
        public IndicatorMode IndicatorMode { get; set; }
        public PenSize LaserSize { get; set; }
        public DradarelPenColor LaserColor { get; set; }
        public BackgroundPatternType BoardType { get; set; }
        public DradarelRgb24 BoardColor { get; set; }
        /// <summary>
        /// Unlike the other settings this is a raw int; the manager's defaults set it to 2.
        /// </summary>
        public int BoardPattern { get; set; }
    }

    public class WhiteboardRecordInfo
    {
        public WhiteboardInfo CourseWhiteboardInfo { get; set; }
        public WhiteboardInfo TemplateWhiteboardInfo { get; set; }
        public WhiteboardInfo AnnotationWhiteboardInfo { get; set; }
        public WhiteboardInfo ActivityExplainWhiteboardInfo { get; set; }
        public WhiteboardInfo QuestionWhiteboardInfo { get; set; }
        public WhiteboardInfo AnswerWhiteboardInfo { get; set; }
    }
}
