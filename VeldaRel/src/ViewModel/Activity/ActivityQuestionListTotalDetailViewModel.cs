using System.Collections.ObjectModel;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Business.Enum;
using VeldaRel.ViewModel.Answer;

namespace VeldaRel.ViewModel.Activity
{
    /// <summary>
    /// 活动记录中一道题的题目、讲评包与答题统计
    /// </summary>
    public class ActivityQuestionListTotalDetailViewModel
    {
        public int Index { get; set; }

        public string Guid { get; set; }

        public QuestionType QuestionType { get; set; }

        public DradarelQuestionSubActivity QuestionSubActivity { get; set; }

        public string AnswerPackageGuid { get; set; }

        public DradarelAnswerPackage AnswerPackage { get; set; }

        public ObservableCollection<ActiviyAnswerDetailsViewModel> Items { get; } = new ObservableCollection<ActiviyAnswerDetailsViewModel>();

        /// <summary>
        /// Sets only Guid and type. The answer statistics are left as they are.
        /// </summary>
        public void SetQuestionInfo(DradarelQuestion question)
        {
            Guid = question.QuestionGuid();
            QuestionType = question.Type();
        }

        /// <summary>
        /// 按小题号刷新答题统计，0 为不分小题的题
        /// </summary>
        public void SetQuestionActivity(DradarelQuestionSubActivity subActivity, int smallQuestionNo)
        {
            QuestionSubActivity = subActivity;
            // QuestionType is overwritten from the subactivity, replacing any value from
            // SetQuestionInfo.
            QuestionType = subActivity.QuestionType();
            // 0 takes the first subquestion by position. Any other value is looked up by number,
            // not by position.
            var subQuestion = smallQuestionNo == 0 ? subActivity.GetSubQuestionByIndex(0) : subActivity.GetSubQuestionByNo(smallQuestionNo);
            // Cleared before refilling, so switching subquestions replaces the groups. A null
            // subquestion leaves Items empty.
            Items.Clear();
            foreach (var item in ActiviyAnswerDetailsViewModel.FromSubQuestion(subQuestion))
            {
                Items.Add(item);
            }
        }

        public void Reset()
        {
            Index = 0;
            Guid = null;
            QuestionType = default(QuestionType);
            QuestionSubActivity = null;
            AnswerPackageGuid = null;
            AnswerPackage = null;
            Items.Clear();
        }
    }
}
