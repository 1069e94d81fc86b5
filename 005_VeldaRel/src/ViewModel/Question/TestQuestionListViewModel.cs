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
        /// 载入课件试题。本地试题（Id 为 0）已被删除时跳过并返回 false。
        /// </summary>
        public bool SetDradarelQuestions(DradarelQuestions questions)
        {
            bool noLoss = true;
            int count = questions.Count();
            for (int i = 0; i < count; i++)
            {
                DradarelQuestionBaseInfo info = questions.QuestionBaseInfo(i);
                DradarelQuestion question = questions.GetQuestion(i);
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
                    Index = _items.Count
                });
            }
            return noLoss;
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
