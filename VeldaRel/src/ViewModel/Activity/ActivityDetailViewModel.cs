using System.Collections.ObjectModel;
using VeldaRel.Bridger.Activity;
using VeldaRel.Business.Enum;

namespace VeldaRel.ViewModel.Activity
{
    /// <summary>
    /// 教师查看的活动记录详情：每道题（综合题按小题）一行
    /// </summary>
    public class ActivityDetailViewModel
    {
        public string Guid { get; set; }

        public bool IsCloud { get; set; }

        public DradarelActivity Activity { get; private set; }

        public ObservableCollection<ActivityAnswerTotalInfos> Items { get; } = new ObservableCollection<ActivityAnswerTotalInfos>();

        public void SetActivity(DradarelActivity activity)
        {
            // Cleared first so a second SetActivity replaces the rows instead of appending.
            Items.Clear();
            Activity = activity;
            // Question numbers are 1-based (i + 1). A non-comprehensive question gives one row
            // with small number 0.
            var count = activity.SubactivityCount();
            for (var i = 0; i < count; i++)
            {
                var subActivity = activity.QuestionSubActivity(i);
                if (subActivity.QuestionType() != QuestionType.Comprehensive)
                {
                    Add(subActivity, i + 1, 0);
                    continue;
                }
                // A comprehensive question gives one row per subquestion, numbered by its No().
                // With no subquestions it gives no row.
                var subCount = subActivity.SubQuestionCount();
                for (var j = 0; j < subCount; j++)
                {
                    Add(subActivity, i + 1, subActivity.GetSubQuestionByIndex(j).No());
                }
            }
        }

        private void Add(DradarelQuestionSubActivity subActivity, int bigNo, int smallNo)
        {
            Items.Add(new ActivityAnswerTotalInfos
            {
                Index = Items.Count,
                BigQuestionNo = bigNo,
                SmallQuestionNo = smallNo,
                PassedTime = subActivity.PassedTime(),
                QuestionSubActivity = subActivity
            });
        }

        public void Reset()
        {
            Items.Clear();
            Activity = null;
            Guid = null;
            IsCloud = false;
        }
    }
}
