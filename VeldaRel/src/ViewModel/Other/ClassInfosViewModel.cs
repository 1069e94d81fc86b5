namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 可发布课件的班级
    /// </summary>
    public class ClassInfosViewModel
    {
        /// <summary>
        /// Matched against PublishClassInfosViewModel.Id when skipping classes already listed.
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
