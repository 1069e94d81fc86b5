/*
 * Holds process-wide lookup data for schools, stages, grades and subjects in static properties,
 * and turns ids into names and back. The lists are assigned from outside; the lookups read
 * whatever is currently set, and Reset drops most of them so a later load starts empty. The name
 * and id lookups catch their own exceptions and fall back to an empty string or zero.
 */
using System;
using VeldaRel.Log;
using VeldaRel.Business.Model;
using System.Collections.Generic;
using System.Linq;


namespace VeldaRel.ViewModel.Account
{
    public static class PublicBusiness
    {
        public static RootUrlListModel RootUrlListModel { get; set; }
        public static IList<SubjectInfoModel> SubjectList { get; set; }
        public static IList<GradeModel> GradeList { get; set; }
        public static IList<SchoolModel> SchoolList { get; set; }
        public static IList<SchoolStageModel> SchoolStageList { get; set; }
        public static IList<SubjectInfoModel> TeacherSubjectList { get; set; }
        public static SchoolStageGradeSubjectListModel SchoolStageGradeSubjectList { get; set; }
        public static SchoolStageGradeSubjectListModel StuSchoolStageGradeSubjectList { get; set; }
        public static IList<GradeModel> GradeListInSubject { get; set; }
        public static IList<StageFilterModel> StageGradeSubjectLinkageList { get; set; }

        public static PlaySetModel PlaySet { get; set; }
     
        /// <summary>
        /// Clears each list in place before nulling it, so any other code still holding the same
        /// list instance also sees it empty. GradeListInSubject, StuSchoolStageGradeSubjectList and
        /// PlaySet are not touched here.
        /// </summary>
        public static void Reset()
        {
            if (RootUrlListModel != null)
            {
                RootUrlListModel = null;
            }

            if (SubjectList != null)
            {
                SubjectList.Clear();
                SubjectList = null;
            }

            if (GradeList != null)
            {
                GradeList.Clear();
                GradeList = null;
            }

            if (SchoolList != null)
            {
                SchoolList.Clear();
                SchoolList = null;
            }

            if (SchoolStageList != null)
            {
                SchoolStageList.Clear();
                SchoolStageList = null;
            }

            if(TeacherSubjectList != null)
            {
                TeacherSubjectList.Clear();
                TeacherSubjectList = null;
            }

            if (SchoolStageGradeSubjectList != null)
            {
                SchoolStageGradeSubjectList = null;
            }

            if (StageGradeSubjectLinkageList != null)
            {
                StageGradeSubjectLinkageList = null;
            }
		}

        public static string GetSchoolName(int id)
        {
            try
            {
                if (SchoolList == null || SchoolList.Count == 0)
                {
                    return string.Empty;
                }
                // Returns null, not an empty string, when the list has entries but none has this
                // id, because FirstOrDefault over strings yields null; an empty string comes only
                // from missing data or a logged exception.
                return SchoolList.Where(t => t.Id == id).Select(t => t.Name).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return string.Empty;
            }
        }

        public static string GetStageName(int id)
        {
            try
            {
                if (SchoolStageList == null || SchoolStageList.Count == 0)
                {
                    return string.Empty;
                }
                // Same contract as GetSchoolName: empty string for no data or an error, null for
                // an unknown id.
                return SchoolStageList.Where(t => t.Id == id).Select(t => t.Name).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return string.Empty;
            }
        }



        public static string GetGradeName(int id)
        {
            try
            {
                if (GradeList == null || GradeList.Count == 0)
                {
                    return string.Empty;
                }
                // Same contract as GetSchoolName, applied to GradeList.
                return GradeList.Where(t => t.Id == id).Select(t => t.Name).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return string.Empty;
            }
        }


        public static string GetSubjectName(int id)
        {
            try
            {
                if (SubjectList == null || SubjectList.Count == 0)
                {
                    return string.Empty;
                }
                // Same contract as GetSchoolName, applied to SubjectList.
                return SubjectList.Where(t => t.Id == id).Select(t => t.Name).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return string.Empty;
            }
        }

        public static int GetSubjectId(string name)
        {
            try
            {
                if (SubjectList == null || SubjectList.Count == 0)
                {
                    return 0;
                }
                // Matches the name exactly and case-sensitively; an unknown name gives the default
                // int 0, the same value returned for missing data, so callers cannot tell the two
                // cases apart.
                return SubjectList.Where(t => t.Name == name).Select(t => t.Id).FirstOrDefault();
            }
            catch (Exception)
            {
                // Errors here are swallowed without logging, unlike the name lookups.
                return 0;
            }
        }

        public static bool IsValidStageGrade(int stageId,int gradeId)
        {
            bool result = false;

            // No linkage data means no stage and grade pair counts as valid.
            if (StageGradeSubjectLinkageList == null || StageGradeSubjectLinkageList.Count <= 0)
            {
                return result;
            }

            foreach (var item in StageGradeSubjectLinkageList)
            {
                // Only the first entry with this stage id is examined. For example, if stage 1
                // holds grades 7 and 8, then (1, 8) returns true and (1, 9) returns false; a stage
                // absent from the list also gives false.
                if (item.SchoolStageId == stageId)
                {
                    var gradelist = item.GradeList;
                    foreach (var grade in gradelist)
                    {
                        if (grade.GradeId == gradeId)
                        { 
                             result = true;
                             break;
                         }
                    }
                    // Leaves the outer loop after the first matching stage whether or not the
                    // grade was found, so later entries with the same stage id are never checked.
                    break;
                }
            }
            return result;

        }
    }
}
