namespace VeldaRel.ViewModel.Class
{
    /// <summary>
    /// 课堂检测中的班级成员，颜色表示在线状态
    /// </summary>
    public class ActivityCLassMember
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Color { get; set; }

        /// <summary>
        /// Color is set by the caller. Nothing here derives it from NetState.
        /// </summary>
        public float NetState { get; set; }
    }
}
