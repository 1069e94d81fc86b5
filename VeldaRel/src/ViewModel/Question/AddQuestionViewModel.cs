using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Business.Enum;
using VeldaRel.Common;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 出题：题干、选项、答案与解析，保存时写入一道 DradarelQuestion。
    /// 可作答的选项（A、B、C…）取文字选项；没有文字选项或选项已在题干中时，取题干选项个数。
    /// </summary>
    public class AddQuestionViewModel : ViewModelBase
    {
        /// <summary>
        /// 选项个数上限（滑块 0-8 加 2）
        /// </summary>
        private const int MaxOptionCount = 10;

        /// <summary>
        /// Typed option texts; they decide the option count unless the options are in the stem.
        /// </summary>
        private readonly ObservableCollection<QuestionOption> _optionTexts = new ObservableCollection<QuestionOption>();
        /// <summary>
        /// Answerable options, rebuilt by ResetOptions each time their count inputs change.
        /// </summary>
        private readonly ObservableCollection<OptionViewModel> _options = new ObservableCollection<OptionViewModel>();
        /// <summary>
        /// Replaced, never edited in place; ResetOptions discards it whenever Options is rebuilt.
        /// </summary>
        private List<OptionViewModel> _answers = new List<OptionViewModel>();
        private QuestionType _questionType = QuestionType.SingleChoice;
        private TitleType _titleType;
        private AnswerType _answerType;
        private DradarelQuestionExplainType _explainType;
        private string _stemText;
        private string _answerText;
        private string _explainText;
        private BitmapImage _stemImage;
        private BitmapImage _answerImage;
        private BitmapImage _explainImage;
        /// <summary>
        /// Used only when there are no text options, or when IsAlreadyHasOptions is true.
        /// </summary>
        private int _stemOptionsCount = 4;

        public AddQuestionViewModel()
        {
            // Builds the first four options from the default stem count.
            ResetOptions();
        }

        public string Name { get; set; }

        public int StageId { get; set; }

        public int GradeId { get; set; }

        public int SubjectId { get; set; }

        public string StageName { get; set; }

        public string GradeName { get; set; }

        public string SubjectName { get; set; }

        public DradarelWhiteboardDirectory StemDir { get; set; }

        public DradarelWhiteboardDirectory AnswerDir { get; set; }

        public DradarelWhiteboardDirectory ExplainDir { get; set; }

        /// <summary>
        /// 选项已经包含在题干中（截屏出题）
        /// </summary>
        public bool IsAlreadyHasOptions { get; set; }

        /// <summary>
        /// 最近一次 HadAnswerAndOption 不通过的原因
        /// </summary>
        public string ErrorMessge { get; private set; }

        public ObservableCollection<QuestionOption> OptionTexts
        {
            get { return _optionTexts; }
        }

        public ObservableCollection<OptionViewModel> Options
        {
            get { return _options; }
        }

        public QuestionType QuestionType
        {
            get { return _questionType; }
            set { _questionType = value; OnPropertyChanged(() => QuestionType); }
        }

        /// <summary>
        /// True for multiple choice and multiple vote, where several options may be marked.
        /// </summary>
        public bool IsMultiple
        {
            get { return _questionType == QuestionType.MultipleChoice || _questionType == QuestionType.MultipleVote; }
        }

        public bool HadStem
        {
            get { return _titleType != TitleType.None; }
        }

        public TitleType TitleType
        {
            get { return _titleType; }
            set { _titleType = value; OnPropertyChanged(() => TitleType); }
        }

        public AnswerType AnswerType
        {
            get { return _answerType; }
            set { _answerType = value; OnPropertyChanged(() => AnswerType); }
        }

        public DradarelQuestionExplainType ExplainType
        {
            get { return _explainType; }
            set { _explainType = value; OnPropertyChanged(() => ExplainType); }
        }

        public string StemText
        {
            get { return _stemText; }
            set { _stemText = value; OnPropertyChanged(() => StemText); }
        }

        public string AnswerText
        {
            get { return _answerText; }
            set { _answerText = value; OnPropertyChanged(() => AnswerText); }
        }

        public string ExplainText
        {
            get { return _explainText; }
            set { _explainText = value; OnPropertyChanged(() => ExplainText); }
        }

        public BitmapImage StemImage
        {
            get { return _stemImage; }
            set { _stemImage = value; OnPropertyChanged(() => StemImage); }
        }

        public BitmapImage AnswerImage
        {
            get { return _answerImage; }
            set { _answerImage = value; OnPropertyChanged(() => AnswerImage); }
        }

        public BitmapImage ExplainImage
        {
            get { return _explainImage; }
            set { _explainImage = value; OnPropertyChanged(() => ExplainImage); }
        }

        /// <summary>
        /// 题干中的选项个数
        /// </summary>
        public int StemOptionsCount
        {
            get { return _stemOptionsCount; }
            // Any change rebuilds Options and clears the chosen answers.
            set
            {
                _stemOptionsCount = value;
                ResetOptions();
            }
        }

        /// <summary>
        /// At most 10 option texts; AddOneOptionText returns without adding once the limit is
        /// reached.
        /// </summary>
        public bool CanAdd()
        {
            return _optionTexts.Count < MaxOptionCount;
        }

        public void AddOneOptionText(string text)
        {
            if (!CanAdd()) return;
            _optionTexts.Add(new QuestionOption { Text = text });
            ResetOptions();
        }

        /// <summary>
        /// Rebuilds Options afterwards, so chosen answers are cleared even when nothing was
        /// removed.
        /// </summary>
        public void Remove(List<QuestionOption> list)
        {
            foreach (var option in list)
            {
                _optionTexts.Remove(option);
            }
            ResetOptions();
        }

        /// <summary>
        /// 设置选中的答案（整个选择）
        /// </summary>
        public void SetAnswerList(List<OptionViewModel> list)
        {
            // Null is stored as an empty list, so later reads of Count and foreach need no null
            // check.
            _answers = list ?? new List<OptionViewModel>();
        }

        /// <summary>
        /// 选项和答案是否齐备；不齐备时 ErrorMessge 给出原因
        /// </summary>
        /// <param name="allowNoAnswer">选择题可以不设正确答案（课堂测验）</param>
        public bool HadAnswerAndOption(bool allowNoAnswer)
        {
            ErrorMessge = string.Empty;
            bool isChoice = _questionType == QuestionType.SingleChoice || _questionType == QuestionType.MultipleChoice;
            bool isVote = _questionType == QuestionType.SingleVote || _questionType == QuestionType.MultipleVote;
            // Only choice and vote questions are checked; every other type passes.
            if (!isChoice && !isVote) return true;

            // 文字题干不含选项，须有文字选项
            if (!IsAlreadyHasOptions && _titleType == TitleType.Text && _optionTexts.Count == 0)
            {
                ErrorMessge = "缺少答案选项。";
                return false;
            }
            // Votes never need a correct answer; choices need one unless allowNoAnswer is set.
            if (isChoice && !allowNoAnswer && _answers.Count == 0)
            {
                ErrorMessge = "请选择正确答案。";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 把题干、选项、答案、解析、名称与分类写入试题
        /// </summary>
        /// <param name="question">目标试题</param>
        /// <param name="save">写入后是否保存试题</param>
        public void SaveInfoIntoQuestion(DradarelQuestion question, bool save = true)
        {
            // Options in the stem override typed texts; the texts are then neither counted nor
            // sent.
            bool textOptions = !IsAlreadyHasOptions && _optionTexts.Count > 0;
            // Bit i is set for the option with Index i. Example: A and C (Index 0 and 2) give 1 |
            // 4 = 5. With at most 10 options this fits in an int.
            int answer = 0;
            foreach (var option in _answers)
            {
                answer |= 1 << option.Index;
            }

            // Image pointers stay valid only while their converters live, so SetQuestionInfo must
            // read the images before the finally block frees them.
            var converters = new List<DradarelImagePtrConverter>();
            try
            {
                var info = new DradarelQuestionInfo
                {
                    guid = question.QuestionGuid(),
                    create_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    type = (int)_questionType,
                    answer = answer,
                    option_type = textOptions ? 1 : 0,
                    option_count = _options.Count,
                    option_content = textOptions ? ContentDecoder.OptionListToString(_optionTexts.Select(t => t.Text).ToList()) : string.Empty,
                    title_type = (int)_titleType,
                    title_content = _titleType == TitleType.Text ? _stemText : string.Empty,
                    titleImage = ImagePtr(_titleType != TitleType.Text ? _stemImage : null, converters),
                    answer_type = (int)_answerType,
                    answer_content = _answerType == AnswerType.Text ? _answerText : string.Empty,
                    answer_image = ImagePtr(_answerType != AnswerType.Text ? _answerImage : null, converters),
                    explain_type = (int)_explainType,
                    explain_content = _explainType == DradarelQuestionExplainType.Text ? _explainText : string.Empty,
                    explain_image = ImagePtr(_explainType != DradarelQuestionExplainType.Text ? _explainImage : null, converters)
                };
                question.SetQuestionInfo(info);
            }
            finally
            {
                // Runs even when building the info throws, so converters already made are
                // released.
                foreach (var converter in converters)
                {
                    converter.Dispose();
                }
            }

            // Zip files are set only for whiteboard parts that have a directory; the others are
            // left as they are.
            if (_titleType == TitleType.Whiteboard && StemDir != null)
                question.SetTitleWhiteboardZipFile(StemDir.ZipFile());
            if (_answerType == AnswerType.Whiteboard && AnswerDir != null)
                question.SetAnswerWhiteboardZipFile(AnswerDir.ZipFile());
            if (_explainType == DradarelQuestionExplainType.Whiteboard && ExplainDir != null)
                question.SetExplainWhiteboardZipFile(ExplainDir.ZipFile());

            question.SetName(Name);
            question.SetCategory(new DradarelCourseCategory { StudyStage = StageId, Grade = GradeId, Subject = SubjectId });
            question.SetCategoryName(new DradarelCourseCategoryName { study_stage_name = StageName, grade_name = GradeName, subject_name = SubjectName });
            // Pass false to fill the question without saving it.
            if (save)
            {
                question.Save();
            }
        }

        public void Reset()
        {
            Name = string.Empty;
            QuestionType = QuestionType.SingleChoice;
            TitleType = TitleType.None;
            AnswerType = AnswerType.None;
            ExplainType = DradarelQuestionExplainType.None;
            // The text and image setters raise notifications so bound controls clear.
            StemText = AnswerText = ExplainText = string.Empty;
            StemImage = AnswerImage = ExplainImage = null;
            StemDir = AnswerDir = ExplainDir = null;
            // Cleared before ResetOptions, so the rebuilt count comes from the stem count.
            IsAlreadyHasOptions = false;
            ErrorMessge = string.Empty;
            _optionTexts.Clear();
            // Assigned to the field, not the property, so Options is rebuilt once and not twice.
            _stemOptionsCount = 4;
            ResetOptions();
        }

        /// <summary>
        /// 重建可作答的选项，已选答案随之清空
        /// </summary>
        private void ResetOptions()
        {
            // Example: three typed texts and IsAlreadyHasOptions false give 3 options; no texts
            // give the stem count, 4 by default.
            int count = IsAlreadyHasOptions || _optionTexts.Count == 0 ? _stemOptionsCount : _optionTexts.Count;
            _answers = new List<OptionViewModel>();
            _options.Clear();
            for (int i = 0; i < count; i++)
            {
                // Names come from the 1-based number, one per index.
                _options.Add(new OptionViewModel { Index = i, Name = CharWithIntConverter.IntToChar(i + 1) });
            }
        }

        private static IntPtr ImagePtr(BitmapImage image, List<DradarelImagePtrConverter> converters)
        {
            // A null image becomes IntPtr.Zero with no converter to free.
            if (image == null) return IntPtr.Zero;
            var converter = new DradarelImagePtrConverter(image);
            // Collected so the caller can dispose it once the pointer has been read.
            converters.Add(converter);
            return converter.Ptr;
        }
    }
}
