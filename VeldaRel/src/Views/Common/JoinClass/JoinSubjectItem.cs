namespace VeldaRel.Views.Common.JoinClass
{
    /// <summary>
    /// 加入班级时可选的科目；CanCancel 为 false 时不能移除。
    /// </summary>
    public class JoinSubjectItem
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool CanCancel { get; set; }
    }
}
