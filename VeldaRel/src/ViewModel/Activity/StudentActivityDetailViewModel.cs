using System.Collections.ObjectModel;
using VeldaRel.Bridger.Activity;

namespace VeldaRel.ViewModel.Activity
{
    /// <summary>
    /// 学生查看的活动记录详情：每道题一行
    /// </summary>
    public class StudentActivityDetailViewModel
    {
        public string Guid { get; set; }

        public DradarelActivity Activity { get; private set; }

        public ObservableCollection<ActivityTestAnswerInfos> Items { get; } = new ObservableCollection<ActivityTestAnswerInfos>();

        /// <summary>
        /// One row per subactivity. Comprehensive questions are not split into subquestions here.
        /// </summary>
        public void SetActivity(DradarelActivity activity, int studentId)
        {
            Items.Clear();
            Activity = activity;
            var count = activity.SubactivityCount();
            for (var i = 0; i < count; i++)
            {
                var subActivity = activity.QuestionSubActivity(i);
                Items.Add(new ActivityTestAnswerInfos
                {
                    BigQuestionNo = i + 1,
                    QuestionGuid = subActivity.QuestionGuid(),
                    IsAnswered = !string.IsNullOrEmpty(subActivity.QuestionAnswerGuid(studentId))
                });
            }
        }

        public void Reset()
        {
            Items.Clear();
            Activity = null;
            Guid = null;
        }
    }
}
