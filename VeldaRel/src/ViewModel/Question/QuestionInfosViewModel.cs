using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 课件试题列表的一项；Index 为其在课件试题中的位置
    /// </summary>
    public class QuestionInfosViewModel : ViewModelBase
    {
        private string _name;

        /// <summary>
        /// This is 0 for a local question. A 0 id together with a missing question marks a deleted
        /// local question.
        /// </summary>
        public int Id { get; set; }

        public string Guid { get; set; }

        public int Index { get; set; }

        public string CreateDate { get; set; }

        /// <summary>
        /// 云端试题（按 Id 加载详情）
        /// </summary>
        public bool IsOnline { get; set; }

        public bool Loaded { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(() => Name); }
        }
    }
}
