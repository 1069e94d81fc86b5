using System.Collections.ObjectModel;
using VeldaRel.Bridger.Activity;
using VeldaRel.ViewModel.Question;

namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 课堂检测进行中一道题的答题统计
    /// </summary>
    public class ActivityQuestionTotalDetailViewModel : QuestionDetailViewModel
    {
        public ObservableCollection<ActiviyAnswerDetailsViewModel> Items { get; } = new ObservableCollection<ActiviyAnswerDetailsViewModel>();

        /// <summary>
        /// 按小题序号（从 0 开始）刷新统计
        /// </summary>
        public void SetQuestionSubActivity(DradarelQuestionSubActivity activity, int index)
        {
            Items.Clear();
            foreach (var item in ActiviyAnswerDetailsViewModel.FromSubQuestion(activity.GetSubQuestionByIndex(index)))
            {
                Items.Add(item);
            }
        }

        /// <summary>
        /// Hides the base Reset. A call through a QuestionDetailViewModel reference runs only
        /// base.Reset and leaves Items filled.
        /// </summary>
        public new void Reset()
        {
            base.Reset();
            Items.Clear();
        }
    }
}
