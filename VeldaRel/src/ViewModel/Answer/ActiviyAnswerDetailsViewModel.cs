using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VeldaRel.Bridger;

namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 一个答案下的学生：客观题为所选答案，-1 为主观题已作答，-2 为未作答
    /// </summary>
    public class ActiviyAnswerDetailsViewModel
    {
        /// <summary>
        /// Answer value of the group of students who did not answer.
        /// </summary>
        public const int NoAnswer = -2;

        public int Answer { get; set; }

        public ObservableCollection<AnswerStudent> StudentItems { get; } = new ObservableCollection<AnswerStudent>();

        /// <summary>
        /// 按课堂活动小题的答案统计分组
        /// </summary>
        public static IList<ActiviyAnswerDetailsViewModel> FromSubQuestion(DradarelSubQuestion subQuestion)
        {
            var list = new List<ActiviyAnswerDetailsViewModel>();
            // A null subquestion or null statistics gives an empty list.
            var stat = subQuestion?.QuestionStatAnswerList();
            if (stat == null) return list;
            // Answers with no students get no group. Groups follow the order of the statistics.
            foreach (var kvp in stat.Where(t => t.Value.student_list != null && t.Value.student_list.Count > 0))
            {
                var item = new ActiviyAnswerDetailsViewModel { Answer = kvp.Key };
                foreach (var student in kvp.Value.student_list)
                {
                    // Every student listed under an activity answer counts as having answered.
                    item.StudentItems.Add(new AnswerStudent { Id = student.id, Name = student.name, IsAnswer = true });
                }
                list.Add(item);
            }
            return list;
        }
    }
}
