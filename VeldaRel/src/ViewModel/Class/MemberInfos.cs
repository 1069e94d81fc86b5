namespace VeldaRel.ViewModel.Class
{
    /// <summary>
    /// 班级成员
    /// </summary>
    public class MemberInfos
    {
        /// <summary>
        /// No change notice; a new name needs a new item.
        /// </summary>
        public string Name { get; set; }
    }
}
