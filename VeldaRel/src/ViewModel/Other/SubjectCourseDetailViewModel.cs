using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.Views.Student.MyClass;

namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 学生端班级课程详情：课程信息、评价状态与测验题列表
    /// </summary>
    public class SubjectCourseDetailViewModel : ViewModelBase
    {
        private readonly ObservableCollection<TestAnswerInfos> _items = new ObservableCollection<TestAnswerInfos>();
        private string _name;

        /// <summary>
        /// 测验题（每道小题一项）
        /// </summary>
        public ObservableCollection<TestAnswerInfos> Items
        {
            get { return _items; }
        }

        public int CourseId { get; set; }

        public string Guid { get; set; }

        public DradarelCourseContentType CourseContentType { get; set; }

        public ClassTypeCode ClassType { get; set; }

        /// <summary>
        /// Name is the only property that notifies; set the others before the view binds.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(() => Name); }
        }

        public int QuestionCount { get; set; }

        public int AnsweredQuestionCount { get; set; }

        /// <summary>
        /// 还没有一道题提交过答案时可以答题，否则只能查看
        /// </summary>
        public bool CanAnswer { get; set; }

        public bool IsComment { get; set; }

        public CommentMode Mode { get; set; }

        public double RatingScore { get; set; }

        public string ExtGuid { get; set; }

        public long ExtVersion { get; set; }

        public string ExtFile { get; set; }

        public int RelatedInfoCount { get; set; }

        /// <summary>
        /// 由课程列表的一项取得课程与所在班级的信息
        /// </summary>
        public void SetSubjectCoursesInfos(SubjectCoursesInfos info)
        {
            // AnsweredQuestionCount set here is overwritten by Add once the question list arrives.
            CourseId = info.Id;
            ClassType = info.ClassType;
            Guid = info.Guid;
            CourseContentType = info.CourseContentType;
            QuestionCount = info.QuestionCount;
            AnsweredQuestionCount = info.AnswerCount;
        }

        public void SetClassCourseDetailOfStudentModel(ClassCourseDetailOfStudentModel model)
        {
            Name = model.Name;
            Guid = model.Guid;
            CourseContentType = model.Type;
            ExtGuid = model.ExtendGuid;
            ExtVersion = model.ExtendVersion;
            ExtFile = model.FileName;
            RelatedInfoCount = model.ExtendNum;
        }

        public void SetCourseCommentStatusModel(CourseCommentStatusModel model)
        {
            IsComment = model.IsCommented;
            // IsOpen is cast straight to CommentMode with no range check.
            Mode = (CommentMode)model.IsOpen;
            RatingScore = model.Average;
        }

        /// <summary>
        /// 添加测验题；Answer 为 0 表示未作答，否则与 RightAnswer 比较得出对错
        /// </summary>
        public void Add(IList<AnswerListModel> list)
        {
            if (list == null) return;

            var answered = 0;
            foreach (var model in list)
            {
                var item = new TestAnswerInfos
                {
                    Index = _items.Count,
                    QuestionId = model.Id,
                    QuestionGuid = model.Guid,
                    QuestionType = (QuestionType)model.QuestionType,
                    BigQuestionNo = model.BigQuestionNo,
                    SmallQuestionNo = model.SmallQuestionNo,
                    AnswerId = model.AnswerId,
                    Answer = model.Answer,
                    RightAnswer = model.RightAnswer,
                    AnswerPic = model.AnswerPic ?? string.Empty
                };
                // Answer 0 counts as not answered, even when AnswerId shows a submission.
                if (model.Answer == 0)
                {
                    item.AnswerResult = AnswerResult.NotAnswered;
                }
                else
                {
                    item.AnswerResult = model.Answer == model.RightAnswer ? AnswerResult.Right : AnswerResult.Failed;
                }
                // AnswerId 大于 0 的题已提交过答案
                if (model.AnswerId > 0)
                {
                    answered++;
                }
                _items.Add(item);
            }
            // Counts only the questions in this list, not earlier ones.
            AnsweredQuestionCount = answered;
            // 已有题提交过答案，整套题只能查看
            CanAnswer = answered == 0;
        }

        public void ResetQuestions()
        {
            // CanAnswer stays false until Add finds no submitted answers.
            _items.Clear();
            CanAnswer = false;
        }

        public void Reset()
        {
            ResetQuestions();
            CourseId = 0;
            Guid = null;
            CourseContentType = default(DradarelCourseContentType);
            ClassType = default(ClassTypeCode);
            // Set through the property so the bound name clears.
            Name = null;
            QuestionCount = 0;
            AnsweredQuestionCount = 0;
            IsComment = false;
            Mode = CommentMode.None;
            RatingScore = 0;
            ExtGuid = null;
            ExtVersion = 0;
            ExtFile = null;
            RelatedInfoCount = 0;
        }
    }
}
