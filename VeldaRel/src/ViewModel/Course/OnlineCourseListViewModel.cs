using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Const;
using VeldaRel.Utils.ImageLoad;

namespace VeldaRel.ViewModel.Course
{
    /// <summary>
    /// 云端课件分页列表
    /// </summary>
    public class OnlineCourseListViewModel : BaseCourseListViewModel
    {
        public void AddCourseList(IList<CloudCourseListItemModel> list, CourseTemplateType templateType)
        {
            // A null page is not counted and the page index stays. An empty list still counts as a
            // page.
            if (list == null) return;
            foreach (var model in list)
            {
                var course = new CourseInfosViewModel
                {
                    Id = model.Id,
                    Guid = model.Guid,
                    Name = model.Name,
                    CourseContentType = model.Type,
                    TemplateType = templateType,
                    IsTeacher = true,
                    Duration = model.Duration,
                    QuestionCount = model.QuestionCount,
                    PublishCount = model.PublishClassCount,
                    PublishTime = model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    Tag = string.IsNullOrWhiteSpace(model.Tag) ? SiteConst.NullTagStr : model.Tag,
                    ImageTask = ImageTask.CreateImageTask(model.Type, model.PicUrl)
                };
                // Starts each thumbnail load before the item is added.
                ImageLoader.LoadImage(course.ImageTask);
                Items.Add(course);
            }
            // Advances by one per call, whatever the item count.
            _pageIndex++;
        }
    }
}
