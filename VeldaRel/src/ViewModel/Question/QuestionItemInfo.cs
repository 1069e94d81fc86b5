using VeldaRel.Business.Enum;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 题库列表的一项（本地或云端）
    /// </summary>
    public class QuestionItemInfo : ViewModelBase
    {
        private string _name;

        /// <summary>
        /// Only cloud items set Id. Local items are found by Guid instead, as removal does.
        /// </summary>
        public int Id { get; set; }

        public string Guid { get; set; }

        public string PublishTime { get; set; }

        public QuestionSourceType Type { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(() => Name); }
        }
    }
}
