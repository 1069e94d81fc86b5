/*
 * Checks whether the current teacher may publish a course under its stage, grade and subject, and
 * starts the course upload. UploadCourse validates the course with IsValidCategory. On a nonzero
 * code it lets the user pick a category in a dialog, saves that choice into the course and checks
 * again before opening the upload window. The checks read the teacher's subject list and the
 * stage–grade linkage list held on PublicBusiness.
 */
using System;
using System.Linq;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Common.Category;
using VeldaRel.Views.Common.Upload;

using System.Windows;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Upload
{
    /// <summary>
    /// 课件上传管理器
    /// </summary>
    public class CourseCloudUploader
    {
        /// <summary>
        /// 是否有权限操作此分类(stageId,gradeId)
        /// </summary>
        /// <param name="stageId"></param>
        /// <param name="gradeId"></param>
        /// <returns></returns>
        public static bool IsValidStageGrade(int stageId, int gradeId)
        {
            // Finds the first linkage entry whose stage matches and returns whether its grade list
            // contains gradeId; a null or empty list gives false. Example: stage 2 with grades {7,
            // 8} gives true for grade 8 and false for grade 9.
            var result = false;
            if (PublicBusiness.StageGradeSubjectLinkageList == null || PublicBusiness.StageGradeSubjectLinkageList.Count <= 0) return result;
            var schoolStates = PublicBusiness.StageGradeSubjectLinkageList;
            foreach (var schoolInfo in schoolStates)
            {
                if (schoolInfo.SchoolStageId != stageId)
                    continue;
                var gradeLists = schoolInfo.GradeList;
                if (gradeLists.Any(gradeLinkageModel => gradeLinkageModel.GradeId == gradeId))
                {
                    result = true;
                }
                // Stops at the first entry with the matching stage, so later entries for the same
                // stage are never examined.
                break;
            }
            return result;
        }
        /// <summary>
        /// 是否有权限操作此分类
        /// </summary>
        /// <param name="dradarelCourse"></param>
        /// <returns>-1无学段学科，-2无权操作学科，-3无权操作，0可操作</returns>
        public static int IsValidCategory(DradarelCourse dradarelCourse)
        {
            // Codes are checked in order: a zero stage, grade or subject gives -1 first, then the
            // subject permission gives -2, then stage and grade give -3.
            var courseInfo = dradarelCourse.CourseInfo();
            if (courseInfo.study_stage == 0 || courseInfo.grade == 0 || courseInfo.subject_type == 0)
            {
                return -1;
            }
            if (PublicBusiness.TeacherSubjectList == null)
                return -2;
            var myList = PublicBusiness.TeacherSubjectList;
            var subjectId = courseInfo.subject_type;
            // All returns true on an empty list, so a teacher with no subjects also gets -2.
            if (myList.All(t => subjectId != t.Id))
            {
                return -2;
            }
            if (!IsValidStageGrade(courseInfo.study_stage, courseInfo.grade))
                return -3;
            return 0;
        }
        /// <summary>
        /// 上传课件
        /// </summary>
        /// <param name="dradarelCourse"></param>
        /// <returns>1上传中，0上传失败，-1取消上传</returns>
        public static int UploadCourse(DradarelCourse dradarelCourse)
        {
            // Returns -1 when the dialog is cancelled, saving fails or the re-check gives -1 or
            // -2, 1 when the upload window reports Moved, and 0 otherwise.
            var validationCode = IsValidCategory(dradarelCourse);
            if (validationCode != 0)
            {
                var dradarelCurCourseInfo = dradarelCourse.CourseInfo();
                // The dialog opens with the course's current stage, grade and subject preselected;
                // Suc false means the user backed out.
                var bridgerCourse = CategorySelectionWindow.Show(Application.Current.MainWindow, dradarelCurCourseInfo.study_stage, dradarelCurCourseInfo.grade, dradarelCurCourseInfo.subject_type);
                if (!bridgerCourse.Suc)
                    return -1;
                dradarelCurCourseInfo.study_stage = bridgerCourse.StageId;
                dradarelCurCourseInfo.study_stage_name = bridgerCourse.StageName;
                dradarelCurCourseInfo.grade = bridgerCourse.GradeId;
                dradarelCurCourseInfo.grade_name = bridgerCourse.GradeName;
                dradarelCurCourseInfo.subject_type = bridgerCourse.SubjectId;
                dradarelCurCourseInfo.subject_name = bridgerCourse.SubjectName;
                dradarelCourse.SetCourseInfo(dradarelCurCourseInfo);
                // The chosen category is saved into the course before re-checking; any nonzero
                // result counts as a failed save.
                var result = dradarelCourse.SaveCourseInfo();
                if (result != 0)
                {
                    Toaster.Toast("课件信息保存失败。");
                    return -1;
                }
                // Only -1 and -2 stop the upload here; a -3 result goes on to the upload window.
                validationCode = IsValidCategory(dradarelCourse);
                if (-1 == validationCode)
                {
                    Toaster.Toast("请选择分类。");
                    return -1;
                }
                if (-2 == validationCode)
                {
                    Toaster.Toast("没有权限发布到" + dradarelCurCourseInfo.subject_name + "。");
                    return -1;
                }
            }
            // UploadCourseWindow.Upload returns a task object whose Moved flag selects the return
            // code, 1 when set and 0 otherwise.
            var task = UploadCourseWindow.Upload(dradarelCourse);
            if (task.Moved)
                return 1;
            return 0;
        }      
    }
}
