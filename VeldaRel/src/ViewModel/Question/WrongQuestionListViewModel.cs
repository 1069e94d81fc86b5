using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 错题本分页列表
    /// </summary>
    public class WrongQuestionListViewModel : BasePageList
    {
        private readonly ObservableCollection<WrongQuestionItem> _items = new ObservableCollection<WrongQuestionItem>();
        private int _totalCount;

        public ObservableCollection<WrongQuestionItem> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// 服务器上的总数
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; OnPropertyChanged(() => TotalCount); }
        }

        /// <summary>
        /// CourseName is not filled from the model here.
        /// </summary>
        public void Add(IList<WrongQuestionListModel> list, WrongQuestionType type)
        {
            if (list == null) return;
            foreach (var model in list)
            {
                _items.Add(new WrongQuestionItem
                {
                    Id = model.Id,
                    QuestionId = model.QuestionId,
                    Guid = model.Guid,
                    Name = model.Name,
                    CourseId = model.CourseId,
                    ActivityId = model.ActivityId,
                    SortType = type
                });
            }
            // Counts pages, not items; a non-null empty page still advances it.
            _pageIndex++;
        }

        public void Reset()
        {
            _items.Clear();
            _pageIndex = 0;
            // TotalCount goes back to 0 too, so the view shows zero until the next page sets it.
            TotalCount = 0;
        }
    }
}
