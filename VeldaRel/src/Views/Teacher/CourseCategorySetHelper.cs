using System.Linq;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Views.Teacher
{
    /// <summary>
    /// 自动选择课件分类：先用老师上次的分类（须仍在学段-年级-学科列表中），
    /// 否则只有一个学段、一个年级、一个学科时就用它；都不成立时 Suc 为 false。
    /// </summary>
    public static class CourseCategorySetHelper
    {
        public static CourseCategory GetCategory()
        {
            var stages = PublicBusiness.StageGradeSubjectLinkageList;
            // Without linkage data no category can be checked, so the default CourseCategory is
            // returned and Suc stays false.
            if (stages == null || stages.Count == 0) return new CourseCategory();

            var config = UserConfigInfos.Instance();
            // If several stages or grades match, the last one is used.
            var stage = stages.LastOrDefault(t => t.SchoolStageId == config.StageId);
            var grade = stage?.GradeList?.LastOrDefault(t => t.GradeId == config.GradeId);
            // StageId 0 means no saved choice. The saved subject must still appear under the saved
            // stage and grade, or the saved choice is ignored.
            if (config.StageId != 0 && grade?.SubjectList != null && grade.SubjectList.Any(t => t.SubjectId == config.SubjectId))
            {
                return new CourseCategory(config.StageId, config.GradeId, config.SubjectId) { Suc = true };
            }

            // The fallback needs exactly one entry at each level. An empty list, or one with two
            // or more entries, gives no automatic choice.
            if (stages.Count != 1) return new CourseCategory();
            var grades = stages[0].GradeList;
            if (grades == null || grades.Count != 1) return new CourseCategory();
            var subjects = grades[0].SubjectList;
            if (subjects == null || subjects.Count != 1) return new CourseCategory();

            return new CourseCategory(stages[0].SchoolStageId, grades[0].GradeId, subjects[0].SubjectId) { Suc = true };
        }
    }
}
