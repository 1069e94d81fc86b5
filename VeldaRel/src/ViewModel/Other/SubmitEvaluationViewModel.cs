using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 提交课程评价：按评价模版逐项打分，另可填写评论
    /// </summary>
    public class SubmitEvaluationViewModel : ViewModelBase
    {
        private readonly ObservableCollection<EvaluationItemViewModel> _items = new ObservableCollection<EvaluationItemViewModel>();
        /// <summary>
        /// Starts empty, not null, so ToParams can call Trim before anything is typed.
        /// </summary>
        private string _content = string.Empty;
        /// <summary>
        /// Until SetCommentMode is called this holds the enum default, and the comment text is
        /// sent.
        /// </summary>
        private CommentMode _mode;

        public ObservableCollection<EvaluationItemViewModel> Items
        {
            get { return _items; }
        }

        public string Content
        {
            get { return _content; }
            set { _content = value; OnPropertyChanged(() => Content); }
        }

        public void SetCommentMode(CommentMode mode)
        {
            _mode = mode;
        }

        /// <summary>
        /// 以评价模版的各项重建打分列表
        /// </summary>
        public void Set(IList<CouresCommentTypeModel> list)
        {
            // Clears old items first, so scores from an earlier template are dropped.
            _items.Clear();
            foreach (var t in list)
            {
                _items.Add(new EvaluationItemViewModel { Id = t.Id, TypeName = t.Name });
            }
        }

        /// <summary>
        /// 各项得分与评论；禁止评论时不带评论
        /// </summary>
        public CourseCommentParams ToParams()
        {
            return new CourseCommentParams
            {
                Content = _mode == CommentMode.Forbid ? string.Empty : Content.Trim(),
                ScoreDetail = _items.Select(t => new CourseCommentScoreModel { Id = t.Id, CommentTypeName = t.TypeName, Score = t.Score }).ToList()
            };
        }
    }
}
