using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Utils.ImageLoad;
using VeldaRel.Views.Common.Query;

namespace VeldaRel.ViewModel.Course
{
    /// <summary>
    /// 可关联的课件列表（云端或资源库），各自保留关键字与筛选条件
    /// </summary>
    public class RelatedCourseListViewModel : OnlineCourseListViewModel
    {
        public RelatedCourseListViewModel(GradeQuery query)
        {
            // The query type given here decides which filter window SelectQuery opens.
            Query = query;
        }

        public string Keyword { get; set; }

        /// <summary>
        /// 云端为 CloudCourseQuery，资源库为 SchoolCourseQuery
        /// </summary>
        public GradeQuery Query { get; private set; }

        /// <summary>
        /// Same as AddCourseList but always with the Resource template; a null page is not counted.
        /// </summary>
        public void AddSchoolCourseList(IList<SchoolCourseListItemModel> list)
        {
            if (list == null) return;
            foreach (var model in list)
            {
                var course = new CourseInfosViewModel
                {
                    Id = model.Id,
                    Guid = model.Guid,
                    Name = model.Name,
                    CourseContentType = model.Type,
                    TemplateType = CourseTemplateType.Resource,
                    IsTeacher = true,
                    Duration = model.Duration,
                    QuestionCount = model.QuestionCount,
                    PublishCount = model.PublishClassCount,
                    PublishTime = model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    Tag = string.IsNullOrWhiteSpace(model.Tag) ? SiteConst.NullTagStr : model.Tag,
                    ImageTask = ImageTask.CreateImageTask(model.Type, model.PicUrl)
                };
                ImageLoader.LoadImage(course.ImageTask);
                Items.Add(course);
            }
            _pageIndex++;
        }

        /// <summary>
        /// 弹出筛选框；确定时替换筛选条件并返回 true
        /// </summary>
        public bool SelectQuery()
        {
            // The dialogs are owned by the main window.
            var owner = System.Windows.Application.Current.MainWindow;
            GradeQuery dest;
            // The current filter values seed the dialog.
            if (Query is CloudCourseQuery cloud)
            {
                dest = CloudCourseQueryWindow.Show(owner, cloud.StageId, cloud.GradeId, cloud.SubjectId,
                    (Bridger.Course.DradarelCourseContentType)cloud.DradarelType);
            }
            else
            {
                // Any query that is not a CloudCourseQuery must be a SchoolCourseQuery, or this
                // cast throws.
                var school = (SchoolCourseQuery)Query;
                dest = SchoolCourseQueryWindow.Show(owner, school.SchoolId, school.StageId, school.GradeId, school.SubjectId,
                    (Bridger.Course.DradarelCourseContentType)school.DradarelType);
            }
            // On cancel the old query stays; Keyword is never touched here.
            if (dest.Suc)
            {
                Query = dest;
            }
            return dest.Suc;
        }
    }
}
