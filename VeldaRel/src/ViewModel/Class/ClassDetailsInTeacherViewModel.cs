namespace VeldaRel.ViewModel.Class
{
    /// <summary>
    /// 教师端班级详情：详情与课件列表
    /// </summary>
    public class ClassDetailsInTeacherViewModel
    {
        public ClassDetailsViewModel DetailsModel { get; } = new ClassDetailsViewModel();

        public ClassCourseListViewModel ListModel { get; } = new ClassCourseListViewModel();

        /// <summary>
        /// 以班级列表中选中的一项开始，详情返回前先显示其名称
        /// </summary>
        public void Init(ClassItemInfos info)
        {
            // Only id, name and type come from the list item. Subjects, stage and grade keep the
            // previous class's values until the details arrive.
            DetailsModel.ClassId = info.Id;
            DetailsModel.ClassName = info.Name;
            DetailsModel.ClassType = info.ClassType;
            ListModel.Reset();
        }
    }
}
