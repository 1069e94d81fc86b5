/*
 * Copies one question's download fields out of a QuestionDetailModel, building the full zip URL
 * and resolving the stage, grade and subject names once, at construction. Category and
 * CategoryName then build the id and name structs from those copies, so later changes to the
 * source model are not reflected.
 */
using System;

namespace VeldaRel.Bridger.Download
{
    using VeldaRel.Business.Model;
    using VeldaRel.ViewModel.Account;

    public struct QuestionTaskInfo
    {
        public string Guid;
        public int Version;
        public string ZipFile;
        public string Name;
        public int InfoVersion;

        public int StageId;
        public int GradeId;
        public int SubjectId;

        public string StageName;
        public string GradeName;
        public string SubjectName;

        public QuestionTaskInfo(QuestionDetailModel info)
        {
            Guid = info.Guid;
            Version = (int)info.Version;
            Name = info.Name;
            InfoVersion = (int)info.InfoVersion;
            // Joined with no separator: "base/" and "q.zip" give "base/q.zip".
            ZipFile = PublicBusiness.RootUrlListModel.QuestionFileUrl + info.FileName;

            StageId = info.SchoolStageId;
            GradeId = info.GradeId;
            SubjectId = info.SubjectId;

            // Names are looked up now, so later lookups see the names as they were when the struct
            // was built.
            StageName = PublicBusiness.GetStageName(info.SchoolStageId);
            GradeName = PublicBusiness.GetGradeName(info.GradeId);
            SubjectName = PublicBusiness.GetSubjectName(info.SubjectId);
        }

        public DradarelCourseCategory Category
        {
            get
            {
                // Each get returns a new struct; changing the returned value leaves this info
                // unchanged.
                return new DradarelCourseCategory() { StudyStage = this.StageId, Grade = this.GradeId, Subject = this.SubjectId };
            }
        }

        public DradarelCourseCategoryName CategoryName
        {
            get
            {
                return new DradarelCourseCategoryName { study_stage_name = this.StageName, grade_name = this.GradeName, subject_name = this.SubjectName };
            }
        }
    }
}
