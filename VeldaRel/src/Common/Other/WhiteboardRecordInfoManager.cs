/*
 * Keeps whiteboard settings for each whiteboard mode across runs, in a JSON file under the app
 * data path. The file is read once, on the first Get, into a static WhiteboardRecordInfo. Get then
 * hands out the per-mode objects from that record, filling in defaults for missing ones, and
 * callers change those shared objects in place. Save writes the whole cached record back, so
 * changes reach disk only when Save is called after a Get.
 */
using System;
using System.IO;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.Const;
using VeldaRel.Log;
using VeldaRel.Views.Common.Record;
using Newtonsoft.Json;
using VeldaRel.Views.Common.Whiteboard;

namespace VeldaRel.Common.Other
{
    public class WhiteboardRecordInfoManager
    {
        private static WhiteboardRecordInfo _recordInfo;

        /// <summary>
        /// Built by plain string concatenation, so no separator is added between the folder and the
        /// file name.
        /// </summary>
        private static readonly string IniPath = SitePathConst.AppDataPath + @"whiteboard.ini";

        /// <summary>
        /// A missing file gives an empty record without logging. A read or JSON error is logged and
        /// also gives an empty record, as does a file whose JSON is null, so the caller never gets
        /// null.
        /// </summary>
        private static WhiteboardRecordInfo Read(string file)
        {
            WhiteboardRecordInfo whiteboardRecordInfo = null;
            if (!File.Exists(file))
                return new WhiteboardRecordInfo();
            try
            {
                string value;
                using (StreamReader sr = new StreamReader(file))
                {
                    value = sr.ReadToEnd();
                    sr.Close();
                    whiteboardRecordInfo = JsonConvert.DeserializeObject<WhiteboardRecordInfo>(value);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
            return whiteboardRecordInfo ?? new WhiteboardRecordInfo();
        }

        public static WhiteboardInfo Get(WhiteboardMode mode)
        {
            if (_recordInfo == null)
            {
                // Loaded only once. Later changes to the file on disk are not read while this
                // record is cached.
                _recordInfo = Read(IniPath);
            }

            switch (mode)
            {
                case WhiteboardMode.Course:
                    // Defaults are filled in only when the mode has no saved settings; saved
                    // values are kept as read.
                    if (_recordInfo.CourseWhiteboardInfo == null)
                    {
                        // Course and Template share these defaults: white pen, black shapes,
                        // system pattern 2 and a medium laser. Annotation and ActivityExplain
                        // differ only in using a red pen.
                        _recordInfo.CourseWhiteboardInfo = new WhiteboardInfo();
                        _recordInfo.CourseWhiteboardInfo.ShapeColor = DradarelPenColor.Black;
                        _recordInfo.CourseWhiteboardInfo.PenColor = DradarelPenColor.White;
                        _recordInfo.CourseWhiteboardInfo.BoardType = BackgroundPatternType.System;
                        _recordInfo.CourseWhiteboardInfo.BoardPattern = 2;
                        _recordInfo.CourseWhiteboardInfo.LaserSize = PenSize.Medium;
                    }
                    return _recordInfo.CourseWhiteboardInfo;
                case WhiteboardMode.Template:
                    if (_recordInfo.TemplateWhiteboardInfo == null)
                    {
                        _recordInfo.TemplateWhiteboardInfo = new WhiteboardInfo();
                        _recordInfo.TemplateWhiteboardInfo.ShapeColor = DradarelPenColor.Black;
                        _recordInfo.TemplateWhiteboardInfo.PenColor = DradarelPenColor.White;
                        _recordInfo.TemplateWhiteboardInfo.BoardType = BackgroundPatternType.System;
                        _recordInfo.TemplateWhiteboardInfo.BoardPattern = 2;
                        _recordInfo.TemplateWhiteboardInfo.LaserSize = PenSize.Medium;
                    }
                    return _recordInfo.TemplateWhiteboardInfo;
                case WhiteboardMode.Annotation:
                    if (_recordInfo.AnnotationWhiteboardInfo == null)
                    {
                        _recordInfo.AnnotationWhiteboardInfo = new WhiteboardInfo();
                        _recordInfo.AnnotationWhiteboardInfo.ShapeColor = DradarelPenColor.Black;
                        _recordInfo.AnnotationWhiteboardInfo.PenColor = DradarelPenColor.Red;
                        _recordInfo.AnnotationWhiteboardInfo.BoardType = BackgroundPatternType.System;
                        _recordInfo.AnnotationWhiteboardInfo.BoardPattern = 2;
                        _recordInfo.AnnotationWhiteboardInfo.LaserSize = PenSize.Medium;
                    }
                    return _recordInfo.AnnotationWhiteboardInfo;
                case WhiteboardMode.AcivityExplain:
                    if (_recordInfo.ActivityExplainWhiteboardInfo == null)
                    {
                        _recordInfo.ActivityExplainWhiteboardInfo = new WhiteboardInfo();
                        _recordInfo.ActivityExplainWhiteboardInfo.ShapeColor = DradarelPenColor.Black;
                        _recordInfo.ActivityExplainWhiteboardInfo.PenColor = DradarelPenColor.Red;
                        _recordInfo.ActivityExplainWhiteboardInfo.BoardType = BackgroundPatternType.System;
                        _recordInfo.ActivityExplainWhiteboardInfo.BoardPattern = 2;
                        _recordInfo.ActivityExplainWhiteboardInfo.LaserSize = PenSize.Medium;
                    }
                    return _recordInfo.ActivityExplainWhiteboardInfo;
                case WhiteboardMode.AddQuestion:
                    if (_recordInfo.QuestionWhiteboardInfo == null)
                    {
                        _recordInfo.QuestionWhiteboardInfo = new WhiteboardInfo();
                        _recordInfo.QuestionWhiteboardInfo.ShapeColor = DradarelPenColor.Black;
                        _recordInfo.QuestionWhiteboardInfo.PenColor = DradarelPenColor.Black;
                        _recordInfo.QuestionWhiteboardInfo.LaserSize = PenSize.Medium;
                    }
                    // Question and Answer boards are set to a solid white background on every
                    // call, after any defaults, so a saved board type or color for these modes
                    // never survives Get.
                    _recordInfo.QuestionWhiteboardInfo.BoardType = BackgroundPatternType.Solid;
                    _recordInfo.QuestionWhiteboardInfo.BoardColor =new DradarelRgb24{r = 255,b = 255,g = 255};
                    return _recordInfo.QuestionWhiteboardInfo;
                case WhiteboardMode.Answer:
                    if (_recordInfo.AnswerWhiteboardInfo == null)
                    {
                        _recordInfo.AnswerWhiteboardInfo = new WhiteboardInfo();
                        // Answer is the only mode whose defaults set PenMode.
                        _recordInfo.AnswerWhiteboardInfo.PenMode = DradarelPenMode.Pen;
                        _recordInfo.AnswerWhiteboardInfo.ShapeColor = DradarelPenColor.Black;
                        _recordInfo.AnswerWhiteboardInfo.PenColor = DradarelPenColor.Black;
                        _recordInfo.AnswerWhiteboardInfo.LaserSize = PenSize.Medium;
                    }
                    _recordInfo.AnswerWhiteboardInfo.BoardType = BackgroundPatternType.Solid;
                    _recordInfo.AnswerWhiteboardInfo.BoardColor = new DradarelRgb24 { r = 255, b = 255, g = 255 };
                    return _recordInfo.AnswerWhiteboardInfo;
                default:
                    // A mode without a case gets a fresh object that is not stored in the record,
                    // so changes to it are never saved.
                    return new WhiteboardInfo();
            }
        }

        public static void Save()
        {
            try
            {
                // Nothing is written if Get has never loaded the record, which keeps an unread
                // file from being overwritten with empty settings.
                if (_recordInfo == null)
                    return;
                var str = JsonConvert.SerializeObject(_recordInfo);
                if (string.IsNullOrWhiteSpace(str))
                {
                    return;
                }
                // Passing false replaces the whole file each time. A missing folder or an access
                // error is caught and logged like any other failure.
                using (StreamWriter streamWriter = new StreamWriter(IniPath, false))
                {
                    streamWriter.Write(str);
                    streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
    }
}
