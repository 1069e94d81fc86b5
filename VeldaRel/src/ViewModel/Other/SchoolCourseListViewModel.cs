/*
 * Paged list of school courses. Add accepts a page of course models, turns each into a display
 * item with resource template, teacher flag, formatted time and a thumbnail task, starts loading
 * each thumbnail and appends the items. SelectQuery opens the school course query dialog from the
 * current query, including the content type, and keeps the result only on success.
 */
using System.Collections.Generic;
using System.Linq;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.Utils.ImageLoad;
using VeldaRel.Views.Common.Query;

namespace VeldaRel.ViewModel.Other
{
    public class SchoolCourseListViewModel : ResourceListViewModel
    {
        public override void Add(object o)
        {
            // Only a List of SchoolCourseListItemModel is accepted; any other value or an empty
            // list returns without advancing the page.
            if (!(o is List<SchoolCourseListItemModel> list) || list.Count == 0) return;
            var items = list.Select(t => new SchoolCourseInfo()
            {
                TemplateType = CourseTemplateType.Resource,          
                Id = t.Id,
                PublishCount = t.PublishClassCount,
                Name = t.Name,
                CourseContentType = t.Type,
                Type = ResourceType.Course,
                Guid = t.Guid,
                IsTeacher = true,
                Duration = t.Duration,
                QuestionCount = t.QuestionCount,
                PublishTime = t.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                IsOwn = t.IsOwn,
                Tag=t.Tag,
                ImageTask = ImageTask.CreateImageTask(t.Type,t.PicUrl)
            });

            foreach (var schoolCourseInfo in items)
            {
                // Loading starts before the item is added, so each item is already carrying its
                // image task when it appears.
                ImageLoader.LoadImage(schoolCourseInfo.ImageTask);
                Items.Add(schoolCourseInfo);
            }


            _pageIndex++;
        }

        public override bool SelectQuery()
        {
            // The cast needs Query to be a SchoolCourseQuery; the initial value is one.
            var temp = (SchoolCourseQuery)Query;
            var dest = SchoolCourseQueryWindow.Show(System.Windows.Application.Current.MainWindow, temp.SchoolId, temp.StageId, temp.GradeId, temp.SubjectId,
                (Bridger.Course.DradarelCourseContentType) temp.DradarelType);
            if (dest.Suc)
            {
                Query = dest;
            }
            return dest.Suc;
        }
    }
}
