namespace VeldaRel.ViewModel.Ne
{
    /// <summary>
    /// 班级群或交流群列表中的一项
    /// </summary>
    public class NeClassListItemViewModel
    {
        /// <summary>
        /// 班级 id；交流群时为群 id
        /// </summary>
        public int ClassId { get; set; }

        public string ClassName { get; set; }

        /// <summary>
        /// 云信群号；为空表示还没有建群
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// 1 表示群成员需要更新
        /// </summary>
        public int NeSign { get; set; }

        /// <summary>
        /// true 为班级群，false 为交流群
        /// </summary>
        public bool IsClass { get; set; }
    }
}
