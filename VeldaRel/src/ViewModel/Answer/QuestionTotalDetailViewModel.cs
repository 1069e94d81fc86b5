using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Question;

namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 班级课件中一道测验题的答题统计
    /// </summary>
    public class QuestionTotalDetailViewModel : QuestionDetailViewModel
    {
        public QuestionType QuestionType { get; set; }

        /// <summary>
        /// 参与率
        /// </summary>
        public double AnswerRatio { get; set; }

        /// <summary>
        /// 正确率
        /// </summary>
        public double CorrentRatio { get; set; }

        public ObservableCollection<ActiviyAnswerDetailsViewModel> Items { get; } = new ObservableCollection<ActiviyAnswerDetailsViewModel>();

        /// <summary>
        /// 学生的作答按答案分组
        /// </summary>
        public void Add(IList<ClassCourseQuestionStatDetailModel> list)
        {
            // Appends to Items without clearing. Groups follow each answer's first appearance.
            foreach (var group in list.GroupBy(t => t.Answer))
            {
                var item = new ActiviyAnswerDetailsViewModel { Answer = group.Key };
                foreach (var t in group)
                {
                    item.StudentItems.Add(new AnswerStudent
                    {
                        Id = t.StudentId,
                        Name = t.StudentName,
                        AnswerPic = t.AnswerPic,
                        IsAnswer = t.Answer != ActiviyAnswerDetailsViewModel.NoAnswer
                    });
                }
                Items.Add(item);
            }
        }

        /// <summary>
        /// Hides the base Reset. A call through a base-type reference leaves these fields set.
        /// </summary>
        public new void Reset()
        {
            base.Reset();
            QuestionType = default(QuestionType);
            AnswerRatio = 0;
            CorrentRatio = 0;
            Items.Clear();
        }
    }
}
