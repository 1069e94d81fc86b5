/*
 * Holds the data for a course evaluation page: a list of average scores per evaluation type and a
 * paged list of evaluation records. Set fills the averages, Add appends one page of records
 * converted by To, and ResetEvaluationRecord clears only the records.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Other
{
    public class EvaluationRecordListViewModel : BasePageList
    {
        /// <summary>
        /// The averages, filled by Set and not cleared by ResetEvaluationRecord.
        /// </summary>
        private ObservableCollection<EvaluationItemViewModel> _agvItems = new ObservableCollection<EvaluationItemViewModel>();
        private ObservableCollection<EvaluationRecordItemViewModel> _items = new ObservableCollection<EvaluationRecordItemViewModel>();
     
        public ObservableCollection<EvaluationItemViewModel> AgvItems
        {
            get { return _agvItems; }
            set { _agvItems = value;
                OnPropertyChanged(() => AgvItems);
            }
        }

        public ObservableCollection<EvaluationRecordItemViewModel> Items
        {
            get { return _items; }
            set { _items = value;
                OnPropertyChanged(()=>Items);   
            }
        }
       

        /// <summary>
        /// Appends to the existing averages without clearing them, so calling it twice lists each
        /// type twice.
        /// </summary>
        public void Set(IList<CouresCommentCompositeModel> list)
        {
            foreach (var item in list)
            {
                AgvItems.Add(new EvaluationItemViewModel()
                    {
                        TypeName = item.Name,
                        Id = item.Id,
                        Score = item.Score,
                    });
            }
        }

        /// <summary>
        /// Appends one page of records and raises the page index by one.
        /// </summary>
        public void Add(IList<CourseCommentListModel> items)
        {
            foreach (var item in items)
            {
                Items.Add(To(item));
            }
            _pageIndex++;
        }
        /// <summary>
        ///  课程评价记录期望 CourseCommentListModel 转 EvaluationRecordItemViewModel
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private static EvaluationRecordItemViewModel To(CourseCommentListModel model)
        {
            var vm = new EvaluationRecordItemViewModel()
            {
                Time = model.CreateTime,
                ClassName = model.ClassName,
                Comment = model.Content,
                UserName = model.AccountName,
            };
            // A null or empty ScoreDetail leaves the record with an empty score list.
            if (model.ScoreDetail != null && model.ScoreDetail.Any())
            {
                foreach (var v in model.ScoreDetail)
                {
                    vm.Items.Add(new EvaluationItemViewModel() { Id = v.Id, TypeName = v.CommentTypeName, Score = v.Score });
                }
            }
            return vm;
        }

        /// <summary>
        /// 课程评价记录重置
        /// </summary>
        public void ResetEvaluationRecord()
        {
            // Clears the records and restarts the page index. The averages stay as they are.
            Items.Clear();
            _pageIndex = 0;
        }
    }
}
