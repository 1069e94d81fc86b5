namespace VeldaRel.ViewModel.Ne
{
    /// <summary>
    /// 班级群中的一个成员
    /// </summary>
    public class NePresonListItemViewModel
    {
        /// <summary>
        /// 云信帐号
        /// </summary>
        public string AccId { get; set; }

        /// <summary>
        /// Plain data with no change notification; edits after binding do not redraw.
        /// </summary>
        public string Account { get; set; }

        public int AccountId { get; set; }

        public int ClassId { get; set; }

        public string NickName { get; set; }

        public bool IsTeacher { get; set; }
    }
}
