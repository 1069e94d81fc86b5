using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 云端题库分页列表
    /// </summary>
    public class CloudQuestionListViewModel : BasePageList
    {
        /// <summary>
        /// Pages are read oldest-first from the service and appended to the end, so the list keeps
        /// the server's order.
        /// </summary>
        private readonly ObservableCollection<QuestionItemInfo> _items = new ObservableCollection<QuestionItemInfo>();

        public ObservableCollection<QuestionItemInfo> Items
        {
            get { return _items; }
        }

        public void Add(IList<CloudQuestionListItemModel> list)
        {
            // A null page changes neither the items nor the page counter.
            if (list == null) return;
            foreach (var model in list)
            {
                _items.Add(new QuestionItemInfo
                {
                    Id = model.Id,
                    Guid = model.Guid,
                    Name = model.Name,
                    PublishTime = model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    Type = QuestionSourceType.Cloud
                });
            }
            // Counts pages received, not items, so an empty page still moves paging on.
            _pageIndex++;
        }

        public void Reset()
        {
            _items.Clear();
            _pageIndex = 0;
        }
    }
}
