using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VeldaRel.Business.Model;
using VeldaRel.Views.Student.MyClass;

namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 学生作答（或查看批阅）一套测验题：每道小题一项，同一大题共用一个答题包
    /// </summary>
    public class AnswerQuestionsViewModel
    {
        public ObservableCollection<AnswerItemViewModel> Items { get; } = new ObservableCollection<AnswerItemViewModel>();

        public AnswerItemViewModel CurrentAnswerViewModel { get; set; } = new AnswerItemViewModel();

        public bool CanAnswer { get; set; }

        public void Add(IList<TestAnswerInfos> list)
        {
            foreach (var t in list)
            {
                // CanAnswer is copied when the item is added. Changing it later does not update
                // existing items.
                Items.Add(new AnswerItemViewModel
                {
                    QuestionId = t.QuestionId,
                    QuestionGuid = t.QuestionGuid,
                    QuestionType = t.QuestionType,
                    BigQuestionNo = t.BigQuestionNo,
                    SmallQuestionNo = t.SmallQuestionNo,
                    Answer = t.Answer,
                    AnswerResult = t.AnswerResult,
                    CanAnswer = CanAnswer
                });
            }
        }

        public bool HasSubmitItems()
        {
            return Items.Any(IsAnswered);
        }

        /// <summary>
        /// 未作答的大题，如 "第2、5题未作答。\n"；全部作答时为空
        /// </summary>
        public string DonotAnswerCanBeSubmittedItemsString()
        {
            // A question counts as answered if any of its small questions is answered.
            var answered = Items.Where(IsAnswered).Select(t => t.BigQuestionNo).ToList();
            // Questions 1, 2, 2 and 5, with 1 and one of the 2s answered, give "第5题未作答。\n".
            // Numbers follow the list order.
            var noList = Items.Select(t => t.BigQuestionNo).Distinct().Where(t => !answered.Contains(t)).ToList();
            return noList.Count == 0 ? string.Empty : string.Format("第{0}题未作答。\n", string.Join("、", noList));
        }

        public IList<StudentQuestionModel> GetSubmitAnswerItems()
        {
            // Answer is cast to short, so values above short.MaxValue wrap.
            return Items.Where(IsAnswered).Select(t => new StudentQuestionModel
            {
                QuestionId = t.QuestionId,
                QuestionType = t.QuestionType,
                Answer = (short)t.Answer,
                AnswerPackage = t.AnswerPackage
            }).ToList();
        }

        /// <summary>
        /// 已作答的大题数
        /// </summary>
        public int GetAnswerBigNoCount()
        {
            return Items.Where(IsAnswered).Select(t => t.BigQuestionNo).Distinct().Count();
        }

        /// <summary>
        /// Only Items is cleared. CurrentAnswerViewModel and CanAnswer keep their values.
        /// </summary>
        public void Reset()
        {
            Items.Clear();
        }

        private static bool IsAnswered(AnswerItemViewModel item)
        {
            // An objective answer above 0, or any answer package, counts as answered.
            return item.Answer > 0 || item.AnswerPackage != null;
        }
    }
}
