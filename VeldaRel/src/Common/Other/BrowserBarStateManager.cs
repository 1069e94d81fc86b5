/*
 * Keeps the toolbar settings of several browser views, such as title and answer visibility, pen
 * mode, pen sizes and colours, in public fields backed by sections of commentstate.ini under
 * AppDataPath. Init loads one section with defaults, and each Save method sets its field and
 * writes it to the file at once, so the file follows each Save immediately. Each derived class is
 * a lazily created singleton bound to its own section name, and the Answer one reads its colours
 * differently.
 */
using System.CodeDom;
using System.Diagnostics.CodeAnalysis;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.Const;
using VeldaRel.Common.Win32;

namespace VeldaRel.Common.Other
{
    public abstract class BrowserBarStateManager
    {
        /// <summary>
        /// Section name set by Init; the Save methods write under it, so they rely on Init having
        /// run first, which each Instance method ensures.
        /// </summary>
        private string _name;
        public bool ShowTitle;
        public bool ShowAnswer;
        public BrowserPenMode PenMode;
        public Views.Common.Record.PenSize EraserSize;
        public Views.Common.Record.PenSize InkingSize;
        public Views.Common.Record.PenSize MarkingSize;
        public DradarelPenColor InkingColor;
        public DradarelPenColor MarkingColor;
        /// <summary>
        /// Each instance opens its own IniFile over the same commentstate.ini; the four derived
        /// classes keep apart only through their section names.
        /// </summary>
        protected readonly IniFile IniFile = new IniFile(SitePathConst.AppDataPath + "commentstate.ini");

        protected virtual void Init(string name)
        {
            _name = name;

            // Values must parse: ShowTitle and ShowAnswer go through Convert.ToBoolean, which
            // accepts True or false in any case, and the others through Convert.ToInt32, which
            // throws on non-numeric text out of Init.
            ShowTitle = System.Convert.ToBoolean(IniFile.IniReadValue(name, "ShowTitle", "false"));
            ShowAnswer = System.Convert.ToBoolean(IniFile.IniReadValue(name, "ShowAnswer", "false"));
            // Enum casts are not range-checked, so a stored 7 becomes (BrowserPenMode)7 even if no
            // member has that value.
            PenMode = (BrowserPenMode)System.Convert.ToInt32(IniFile.IniReadValue(name, "PenMode", "0"));
            EraserSize = (Views.Common.Record.PenSize)System.Convert.ToInt32(IniFile.IniReadValue(name, "EraserSize", "0"));
            InkingSize = (Views.Common.Record.PenSize)System.Convert.ToInt32(IniFile.IniReadValue(name, "InkingSize", "0"));
            MarkingSize = (Views.Common.Record.PenSize)System.Convert.ToInt32(IniFile.IniReadValue(name, "MarkingSize", "0"));
            InkingColor = (DradarelPenColor)System.Convert.ToInt32(IniFile.IniReadValue(name, "InkingColor", "2"));
            MarkingColor = (DradarelPenColor)System.Convert.ToInt32(IniFile.IniReadValue(name, "MarkingColor", "2"));
        }

        public void SaveShowTitle(bool show)
        {
            ShowTitle = show;
            // Convert.ToString writes True or False, the same text Convert.ToBoolean reads back in
            // Init.
            IniFile.IniWriteValue(_name, "ShowTitle", System.Convert.ToString(ShowTitle));
        }

        public void SaveShowAnswer(bool show)
        {
            ShowAnswer = show;
            IniFile.IniWriteValue(_name, "ShowAnswer", System.Convert.ToString(ShowAnswer));
        }

        public void SavePenMode(BrowserPenMode mode)
        {
            PenMode = mode;
            // Enums are stored as their integer, so a mode with value 1 is written as "1".
            IniFile.IniWriteValue(_name, "PenMode", System.Convert.ToString((int)PenMode));
        }

        public void SaveEraserSize(Views.Common.Record.PenSize size)
        {
            EraserSize = size;
            IniFile.IniWriteValue(_name, "EraserSize", System.Convert.ToString((int)EraserSize));
        }

        public void SaveInkingSize(Views.Common.Record.PenSize size)
        {
            InkingSize = size;
            IniFile.IniWriteValue(_name, "InkingSize", System.Convert.ToString((int)InkingSize));
        }

        public void SaveMarkingSize(Views.Common.Record.PenSize size)
        {
            MarkingSize = size;
            IniFile.IniWriteValue(_name, "MarkingSize", System.Convert.ToString((int)MarkingSize));
        }

        public void SaveInkingColor(DradarelPenColor color)
        {
            InkingColor = color;
            IniFile.IniWriteValue(_name, "InkingColor", System.Convert.ToString((int)InkingColor));
        }

        public void SaveMarkingColor(DradarelPenColor color)
        {
            MarkingColor = color;
            IniFile.IniWriteValue(_name, "MarkingColor", System.Convert.ToString((int)MarkingColor));
        }
    }

    public class TeacherActivityMarkBarStateManager : BrowserBarStateManager
    {
        private static TeacherActivityMarkBarStateManager _manager;

        /// <summary>
        /// First call creates the instance and loads its section; later calls return the same
        /// object with its in-memory values, so later edits to the ini file are not read again.
        /// </summary>
        public static TeacherActivityMarkBarStateManager Instance()
        {
            if (_manager == null)
            {
                _manager = new TeacherActivityMarkBarStateManager();
                _manager.Init("TeacherActivityMark");
            }
            return _manager;
        }
    }
    public class TeacherWatchStudentAnswerBrowserBarStateManager : BrowserBarStateManager
    {
        private static TeacherWatchStudentAnswerBrowserBarStateManager _manager;

        public static TeacherWatchStudentAnswerBrowserBarStateManager Instance()
        {
            if (_manager == null)
            {
                _manager = new TeacherWatchStudentAnswerBrowserBarStateManager();
                _manager.Init("WatchStudentAnswer");
            }
            return _manager;
        }
    }

    public class AnswerBrowserBarStateManager : BrowserBarStateManager
    {
        private static AnswerBrowserBarStateManager _manager;

        public static AnswerBrowserBarStateManager Instance()
        {
            if (_manager == null)
            {
                _manager = new AnswerBrowserBarStateManager();
                _manager.Init("Answer");
            }
            return _manager;
        }

        /// <summary>
        /// For the Answer section the inking colour comes from the InkingColor key, falling back to
        /// the PenColor key, and both colours default to 0 instead of 2.
        /// </summary>
        protected override void Init(string name)
        {
            // base.Init must run first: it sets _name and every field, and the two colour lines
            // then overwrite its colour values. With no InkingColor key and PenColor set to 3,
            // InkingColor becomes 3; with neither key it becomes 0.
            base.Init(name);

            InkingColor = (DradarelPenColor)System.Convert.ToInt32(IniFile.IniReadValue(name, "InkingColor", IniFile.IniReadValue(name, "PenColor", "0")));
            MarkingColor = (DradarelPenColor)System.Convert.ToInt32(IniFile.IniReadValue(name, "MarkingColor", "0"));

        }
    }

    public class MarkingBrowserBarStateManager : BrowserBarStateManager
    {
        private static MarkingBrowserBarStateManager _manager;

        public static MarkingBrowserBarStateManager Instance()
        {
            if (_manager == null)
            {
                _manager = new MarkingBrowserBarStateManager();
                _manager.Init("Marking");
            }
            return _manager;
        }
    }
}
