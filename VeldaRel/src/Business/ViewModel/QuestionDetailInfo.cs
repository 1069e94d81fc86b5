/*
 * Extends the question detail view model with a question id, answer statistics and a separate list
 * of answer details. The statistics are a participation ratio, a correctness ratio and a total
 * submission count. A flag records whether the answer details have been loaded. Reset clears every
 * one of these, along with the inherited stem, answer and option data, so a single instance can be
 * reused for another question.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace VeldaRel.Business.ViewModel
{
    public class QuestionDetailInfo: QuestionDetailViewModel
    {
        private int _id;

        /// <summary>
        /// 问题Id
        /// </summary>
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged(()=>Id);
                
            }
        }


        /// <summary>
        /// Backs the AnswerItems declared with new, which hides the base member of the same name;
        /// code holding a QuestionDetailViewModel reference sees the base member, not this list.
        /// </summary>
        private ObservableCollection<AnswerDetailsViewModel> _answerItems = new ObservableCollection<AnswerDetailsViewModel>();
        /// <summary>
        /// 问题回答详情列表
        /// </summary>
        public new ObservableCollection<AnswerDetailsViewModel> AnswerItems
        {
            get { return _answerItems; }
            set
            {
                _answerItems = value;
                OnPropertyChanged(()=>AnswerItems);
            }
        }

        private double _answerRatio;
        /// <summary>
        /// 参与统计率
        /// </summary>
        public double AnswerRatio
        {
            get { return _answerRatio; }
            set
            {
                _answerRatio = value;
                OnPropertyChanged(()=>AnswerRatio);
            }
        }

        private double _correntRatio;
        /// <summary>
        /// 正确率
        /// </summary>
        public double CorrentRatio
        {
            get { return _correntRatio; }
            set
            {
                _correntRatio = value;
                OnPropertyChanged(()=>CorrentRatio);
            }
        }

        /// <summary>
        /// 总提交记录
        /// </summary>
        public int TotalCount;


        /// <summary>
        /// 标记已经加载回答详情信息
        /// </summary>
        public bool LoadedAnswerInfo;


        /// <summary>
        /// Declared new, so it hides rather than overrides the base Reset; a call made through a
        /// QuestionDetailViewModel reference runs the base version and leaves these statistics as
        /// they were.
        /// </summary>
        public new void Reset()
        {
            Id = 0;
            // The image objects are cleared in place, not replaced, so StemImage and
            // QuestionAnswerImage must already be non-null.
            StemImage.Image = null;
            StemImage.ImgUrl = string.Empty;
            QuestionAnswerImage.Image = null;
            QuestionAnswerImage.ImgUrl = string.Empty;
            TitleType = Type.TitleType.None;
            AnswerType = Type.AnswerType.None;
            Stem = string.Empty;
            QuestionAnswerText = string.Empty;
            QuestionAnswer = 0;
            // Clearing keeps the same collection instance, so controls bound to OptionTexts and
            // AnswerItems stay attached.
            OptionTexts.Clear();
            AnswerRatio = 0.0;
            CorrentRatio = 0.0;
            AnswerItems.Clear();
            // TotalCount and LoadedAnswerInfo are plain fields, so resetting them raises no change
            // notification.
            TotalCount = 0;
            Loaded = false;
            LoadedAnswerInfo = false;
        }
    }
}
