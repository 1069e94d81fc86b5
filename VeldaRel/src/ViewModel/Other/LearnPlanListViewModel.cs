/*
 * Two paged resource lists, one for learning plans and one for teaching designs. Add converts a
 * page of plan models into display items and advances the page index. SelectQuery opens the shared
 * query dialog with the current school, stage, grade and subject, and keeps the result only when
 * the dialog succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using VeldaRel.Business.Model;
using VeldaRel.Views.Common.Query;

namespace VeldaRel.ViewModel.Other
{
    public class LearnPlanListViewModel : ResourceListViewModel
    {
        public override void Add(object o)
        {
            // Only a List of SchoolLearnPlanInfoModel is accepted; anything else, or an empty
            // list, returns without adding items or advancing the page.
            if (!(o is List<SchoolLearnPlanInfoModel> list) || list.Count == 0) return;
            // Select is lazy; the items are built while the foreach below runs.
            var items = list.Select(t => new LearnPlanInfo()
            {
                Id = t.Id,
                Name = t.Name,
                TeacherName = t.AccountName,
                DownloadCount = t.DownloadNum,
                IsOwn = t.IsOwn,
                PublishTime = t.CreateTime.ToString("yyyy-MM-dd HH:mm:ss")
            });

            foreach (var course in items)
            {
                Items.Add(course);
            }


            _pageIndex++;
        }

        public override bool SelectQuery()
        {          
            // The dialog starts from the current query values; Query becomes whatever the dialog
            // returns, so its type can change.
            var dest = PlanDesignQueryWindow.Show(System.Windows.Application.Current.MainWindow, Query.SchoolId, Query.StageId, Query.GradeId, Query.SubjectId);
            if (dest.Suc)
            {
                Query = dest;
            }
            return dest.Suc;
        }
    }

    public class TeachDesignListViewModel : ResourceListViewModel
    {
        public override void Add(object o)
        {
            // This check takes any IList of plan models, not only a List; an empty or other value
            // returns without advancing the page.
            if (!(o is IList<SchoolLearnPlanInfoModel> list) || list.Count == 0) return;
            var items = list.Select(t => new TeachDesignInfo()
            {
                Id = t.Id,
                Name = t.Name,
                TeacherName = t.AccountName,
                DownloadCount = t.DownloadNum,
                IsOwn = t.IsOwn,
                PublishTime = t.CreateTime.ToString("yyyy-MM-dd HH:mm:ss")
            });

            foreach (var course in items)
            {
                Items.Add(course);
            }


            _pageIndex++;
        }

        public override bool SelectQuery()
        {
            var temp =Query;
            var dest = PlanDesignQueryWindow.Show(System.Windows.Application.Current.MainWindow, temp.SchoolId, temp.StageId, temp.GradeId, temp.SubjectId);
            if (dest.Suc)
            {
                Query = dest;
            }
            return dest.Suc;
        }
    }
}
