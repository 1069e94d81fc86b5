using System.Collections.ObjectModel;
using VeldaRel.Bridger;
using VeldaRel.Views.Teacher.MyCourse.Question;

namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 课件的试题列表，顺序与课件试题一致
    /// </summary>
    public class TestQuestionListViewModel
    {
        private readonly ObservableCollection<QuestionInfosViewModel> _items = new ObservableCollection<QuestionInfosViewModel>();

        public ObservableCollection<QuestionInfosViewModel> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// 载入课件试题。本地试题（Id 为 0）已被删除时跳过并返回 false；跳过的试题仍在课件试题中，
        /// 所以 Index 是课件试题的序号，不是列表中的位置。
        /// </summary>
        public bool SetDradarelQuestions(DradarelQuestions questions)
        {
            bool noLoss = true;
            int count = questions.Count();
            for (int i = 0; i < count; i++)
            {
                DradarelQuestionBaseInfo info = questions.QuestionBaseInfo(i);
                DradarelQuestion question = questions.GetQuestion(i);
                // A missing question with a nonzero Id is kept, because a cloud question loads its
                // details by Id. Its Name stays null until then.
                if (question == null && info.Id == 0)
                {
                    noLoss = false;
                    continue;
                }
                _items.Add(new QuestionInfosViewModel
                {
                    Id = info.Id,
                    Guid = info.Guid,
                    CreateDate = info.CreateTime,
                    Name = question?.Name(),
                    Index = i
                });
            }
            return noLoss;
        }

        /// <summary>
        /// 按列表顺序重新编号：第 n 项取第 n 个未跳过的课件试题的序号。
        /// </summary>
        public void ResetIndex(DradarelQuestions questions)
        {
            int count = questions.Count();
            // n stops at the item count so that no index is written past the list. For example,
            // with entries 0 to 3 and entry 1 skipped, the items get 0, 2, 3.
            for (int i = 0, n = 0; i < count && n < _items.Count; i++)
            {
                if (questions.GetQuestion(i) == null && questions.QuestionBaseInfo(i).Id == 0)
                    continue;
                _items[n++].Index = i;
            }
        }

        /// <summary>
        /// 新建的试题
        /// </summary>
        public void Add(DradarelQuestion question)
        {
            _items.Add(new QuestionInfosViewModel
            {
                Guid = question.QuestionGuid(),
                CreateDate = question.CreateTime(),
                Name = question.Name(),
                Index = _items.Count
            });
        }

        /// <summary>
        /// 从题库追加的试题
        /// </summary>
        public void Add(QuestionAppendInfo info)
        {
            _items.Add(new QuestionInfosViewModel
            {
                Id = info.Id,
                Guid = info.Guid,
                CreateDate = info.CreateDate,
                Name = info.Name,
                Index = _items.Count
            });
        }

        public void Reset()
        {
            _items.Clear();
        }
    }
}
