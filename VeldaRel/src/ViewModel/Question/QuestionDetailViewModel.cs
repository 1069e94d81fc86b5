using VeldaRel.Bridger;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 试题详情：名称与分类取自当前试题，修改后写回试题并保存。
    /// </summary>
    public class QuestionDetailViewModel : ViewModelBase
    {
        private DradarelQuestion _question;
        private string _name;
        private string _stageName;
        private string _gradeName;
        private string _subjectName;

        public int Id { get; set; }

        public string QuestionGuid { get; set; }

        public QuestionSourceType SourceType { get; set; }

        public bool IsLocalQuestion { get; set; }

        public int StageId { get; set; }

        public int GradeId { get; set; }

        public int SubjectId { get; set; }

        public string Name
        {
            get { return _name; }
            // Only the names notify the view. The ids are plain properties that change silently.
            set { _name = value; OnPropertyChanged(() => Name); }
        }

        public string StageName
        {
            get { return _stageName; }
            set { _stageName = value; OnPropertyChanged(() => StageName); }
        }

        public string GradeName
        {
            get { return _gradeName; }
            set { _gradeName = value; OnPropertyChanged(() => GradeName); }
        }

        public string SubjectName
        {
            get { return _subjectName; }
            set { _subjectName = value; OnPropertyChanged(() => SubjectName); }
        }

        /// <summary>
        /// 设置当前试题
        /// </summary>
        /// <param name="question">试题</param>
        /// <param name="readMetadata">是否读取名称与分类</param>
        public void SetQuestionInfo(DradarelQuestion question, bool readMetadata)
        {
            // The question is kept even when metadata is not read, so the save methods still write
            // to it. The shown fields then keep their earlier values.
            _question = question;
            if (question == null || !readMetadata) return;
            QuestionGuid = question.QuestionGuid();
            Name = question.Name();
            DradarelCourseCategory category = question.Category();
            DradarelCourseCategoryName names = question.CategoryName();
            // Ids and names are read separately, and SaveQuestionCategory writes them back as a
            // pair from these properties.
            StageId = category.StudyStage;
            GradeId = category.Grade;
            SubjectId = category.Subject;
            StageName = names.study_stage_name;
            GradeName = names.grade_name;
            SubjectName = names.subject_name;
        }

        /// <summary>
        /// 保存名称
        /// </summary>
        public void SaveQuestionName()
        {
            if (_question == null) return;
            _question.SetName(Name);
            _question.Save();
        }

        /// <summary>
        /// 保存分类
        /// </summary>
        public void SaveQuestionCategory()
        {
            if (_question == null) return;
            // Both the ids and the names are rebuilt from the current properties, so a change to
            // one should come with a matching change to the other before saving.
            _question.SetCategory(new DradarelCourseCategory { StudyStage = StageId, Grade = GradeId, Subject = SubjectId });
            _question.SetCategoryName(new DradarelCourseCategoryName { study_stage_name = StageName, grade_name = GradeName, subject_name = SubjectName });
            _question.Save();
        }

        public void Reset()
        {
            // Once the question is dropped, the save methods do nothing until SetQuestionInfo is
            // called again.
            _question = null;
            Id = 0;
            QuestionGuid = null;
            IsLocalQuestion = false;
            Name = string.Empty;
            StageId = GradeId = SubjectId = 0;
            StageName = GradeName = SubjectName = string.Empty;
        }
    }
}
