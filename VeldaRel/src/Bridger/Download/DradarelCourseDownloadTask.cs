/*
 * Wraps a native course download task from fc_downloader.dll and loads it with what it needs to
 * fetch one course. SetModel reads a cloud or school course model, looks up stage, grade and
 * subject names through PublicBusiness, and prefixes file names with the configured server URLs.
 * It hands the result to SetInfo, then calls AppendQuestion once per question. SetInfo calls the
 * single-purpose setters in a fixed order; each setter converts its strings for native code and
 * forwards them with BasePtr. Init attaches the course and ext-info managers, and
 * DradarelDownloader.CreateCourseTask calls it right after building the wrapper.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Business.Model;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Bridger.Download
{
    public class DradarelCourseDownloadTask : DradarelDownloadTask
    {
        /// <summary>
        /// Each entry point takes the native task pointer first; the int-returning ones give a
        /// status code that the setters below return unchanged.
        /// </summary>
        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int InitCourseDownloadTask(IntPtr task, IntPtr localCourseManager, IntPtr extInfoManager);
        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseDownloadTaskSetCourse(IntPtr task, IntPtr guid, int version, IntPtr zipFile);
        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseDownloadTaskSetCourseInfo(IntPtr task, int version, IntPtr name,
            int id, int subjectType, IntPtr subjectName);
        /// <summary>
        /// category and categoryName go by ref, so native code receives the addresses of the
        /// caller's local structs; the names use the converted DradarelInnerCourseCategoryName, not
        /// the string-based DradarelCourseCategoryName that callers supply.
        /// </summary>
        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseDownloadTaskAppendQuestion(IntPtr task, IntPtr guid, int version, IntPtr zipFile,
            IntPtr name, ref DradarelCourseCategory category, ref DradarelInnerCourseCategoryName categoryName, int metadataVersion);
        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void CourseDownloadTaskSetName(IntPtr task, IntPtr name);
        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void CourseDownloadTaskSetTag(IntPtr task, IntPtr tag);

        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseDownloadTaskSetCourseExtInfo(IntPtr task, IntPtr guid, int version, IntPtr zipFile);
        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseDownloadTaskSetStudyStage(IntPtr task, int stageId, IntPtr stageName);
        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseDownloadTaskSetGrade(IntPtr task, int gradeId, IntPtr gradeName);

        /// <summary>
        /// Passes straight to the base constructor; CreateCourseTask uses addRef true so this
        /// wrapper holds its own native reference, separate from the untyped wrapper the pointer
        /// came from.
        /// </summary>
        public DradarelCourseDownloadTask(IntPtr taskPtr, bool addRef = false)
            : base(taskPtr, addRef)
        {
        }
        /// <summary>
        /// Runs the public Dispose, which releases the native reference; the base class's _disposed
        /// flag stops a second Release if Dispose already ran.
        /// </summary>
        ~DradarelCourseDownloadTask()
        {
            this.Dispose();
        }
        public int Init(DradarelCourseManager courseManager, DradarelCourseExtInfoManager extInfoManager)
        {
            // Links the native task to the native objects behind the two managers, using their
            // Ptr() values.
            return InitCourseDownloadTask(BasePtr, courseManager.Ptr(), extInfoManager.Ptr());
        }

        public void SetModel(CloudCourseDownloadModel info, int courseId)
        {
            // A tag equal to "无" is sent as an empty string; any other value is passed through as
            // is.
            this.SetTag(info.Tag == "无" ? "" : info.Tag);
            // The course zip is StreamMediaSrcUrl + FileName and the ext-info zip is
            // CourseExtendFileUrl + InfoFileName, joined with no separator; for example, "base/"
            // and "c.zip" give "base/c.zip". Stage, grade and subject names are looked up from
            // their ids here, so native code receives both the ids and the names.
            this.SetInfo(info.Guid, (int)info.Version, PublicBusiness.RootUrlListModel.StreamMediaSrcUrl + info.FileName, (int)info.InfoVersion, info.Name, courseId, info.SchoolStageId, info.GradeId, info.SubjectId, PublicBusiness.GetStageName(info.SchoolStageId), PublicBusiness.GetGradeName(info.GradeId), PublicBusiness.GetSubjectName(info.SubjectId), info.ExtendGuid, (int)info.ExtendVersion, PublicBusiness.RootUrlListModel.CourseExtendFileUrl + info.InfoFileName);

            // Questions are appended only after the course fields are set; an empty
            // CloudQuestionList appends nothing.
            foreach (var model in info.CloudQuestionList)
            {
                // Each question carries its own stage, grade and subject ids, read from the
                // question model rather than the course.
                var category = new DradarelCourseCategory() { StudyStage = model.SchoolStageId, Grade = model.GradeId, Subject = model.SubjectId };
                var categoryName = new DradarelCourseCategoryName { study_stage_name = PublicBusiness.GetStageName(model.SchoolStageId), grade_name = PublicBusiness.GetGradeName(model.GradeId), subject_name = PublicBusiness.GetSubjectName(model.SubjectId) };
                this.AppendQuestion(model.Guid, (int)model.Version, PublicBusiness.RootUrlListModel.QuestionFileUrl + model.FileName, model.Name, category, categoryName, (int)model.InfoVersion);
            }
        }

        /// <summary>
        /// Same steps as the cloud overload, reading the same members from a
        /// SchoolCourseDownloadModel; the two bodies match, so a change to one must be copied to
        /// the other to keep both sources behaving alike.
        /// </summary>
        public void SetModel(SchoolCourseDownloadModel info, int courseId)
        {
            this.SetTag(info.Tag == "无" ? "" : info.Tag);
            this.SetInfo(info.Guid, (int)info.Version, PublicBusiness.RootUrlListModel.StreamMediaSrcUrl + info.FileName, (int)info.InfoVersion, info.Name, courseId, info.SchoolStageId, info.GradeId, info.SubjectId, PublicBusiness.GetStageName(info.SchoolStageId), PublicBusiness.GetGradeName(info.GradeId), PublicBusiness.GetSubjectName(info.SubjectId), info.ExtendGuid, (int)info.ExtendVersion, PublicBusiness.RootUrlListModel.CourseExtendFileUrl + info.InfoFileName);

            foreach (var model in info.CloudQuestionList)
            {
                var category = new DradarelCourseCategory() { StudyStage = model.SchoolStageId, Grade = model.GradeId, Subject = model.SubjectId };
                var categoryName = new DradarelCourseCategoryName { study_stage_name = PublicBusiness.GetStageName(model.SchoolStageId), grade_name = PublicBusiness.GetGradeName(model.GradeId), subject_name = PublicBusiness.GetSubjectName(model.SubjectId) };
                this.AppendQuestion(model.Guid, (int)model.Version, PublicBusiness.RootUrlListModel.QuestionFileUrl + model.FileName, model.Name, category, categoryName, (int)model.InfoVersion);
            }
        }

        /// <summary>
        /// guid goes through String2Utf8PtrConverter, while zipFile is copied into unmanaged memory
        /// as an ANSI string by Marshal.StringToHGlobalAnsi, so the two strings reach native code
        /// through different conversions.
        /// </summary>
        public int SetCourse(string guid, int version, string zipFile)
        {
            var guidS2Utf8Ptr = new String2Utf8PtrConverter(guid);
            var guidPtr = guidS2Utf8Ptr.Ptr();
            var zipFilePtr = Marshal.StringToHGlobalAnsi(zipFile);
            return CourseDownloadTaskSetCourse(BasePtr, guidPtr, version, zipFilePtr);
        }

        /// <summary>
        /// SetInfo passes the subject id as subjectType; name and subjectName both go through
        /// String2Utf8PtrConverter.
        /// </summary>
        public int SetCourseInfo(int version, string name, int id, int subjectType, string subjectName)
        {
            var nameS2Utf8Ptr = new String2Utf8PtrConverter(name);
            var namePtr = nameS2Utf8Ptr.Ptr();
            var subjectNameS2Utf8Ptr = new String2Utf8PtrConverter(subjectName);
            var subjectNamePtr = subjectNameS2Utf8Ptr.Ptr();
            var result = CourseDownloadTaskSetCourseInfo(BasePtr, version, namePtr, id, subjectType, subjectNamePtr);
            return result;
        }

        /// <summary>
        /// Builds the inner category-name struct by converting each of the three names with a size
        /// argument of 260. It then passes the guid pointer, ANSI zip pointer, name pointer,
        /// category and converted names to native code; metadataVersion is the question's
        /// InfoVersion when SetModel calls this.
        /// </summary>
        public int AppendQuestion(string guid, int version, string zipFile, string name, DradarelCourseCategory category, DradarelCourseCategoryName categoryName, int metadataVersion)
        {
            var guidS2Utf8Ptr = new String2Utf8PtrConverter(guid);
            var guidPtr = guidS2Utf8Ptr.Ptr();
            var zipFilePtr = Marshal.StringToHGlobalAnsi(zipFile);
            var nameS2Utf8Ptr = new String2Utf8PtrConverter(name);
            var innerInfo = new DradarelInnerCourseCategoryName
            {
                study_stage_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(categoryName.study_stage_name, 260),
                grade_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(categoryName.grade_name, 260),
                subject_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(categoryName.subject_name, 260)
            };
            var result = CourseDownloadTaskAppendQuestion(BasePtr, guidPtr, version, zipFilePtr, nameS2Utf8Ptr.Ptr(), ref category, ref innerInfo, metadataVersion);
            return result;
        }

        /// <summary>
        /// Same conversions as SetCourse: the guid goes through the converter and the ext-info zip
        /// URL as an ANSI copy.
        /// </summary>
        public int SetCourseExtInfo(string guid, int version, string zipFile)
        {
            var guidS2Utf8Ptr = new String2Utf8PtrConverter(guid);
            var guidPtr = guidS2Utf8Ptr.Ptr();
            var zipFilePtr = Marshal.StringToHGlobalAnsi(zipFile);
            var result = CourseDownloadTaskSetCourseExtInfo(BasePtr, guidPtr, version, zipFilePtr);
            return result;
        }

        /// <summary>
        /// SetModel never calls SetName; the course name reaches native code only through
        /// SetCourseInfo there.
        /// </summary>
        public void SetName(string name)
        {
            var nameS2Utf8Ptr = new String2Utf8PtrConverter(name);
            CourseDownloadTaskSetName(BasePtr, nameS2Utf8Ptr.Ptr());
        }
        public void SetTag(string tag)
        {
            var tagS2Utf8Ptr = new String2Utf8PtrConverter(tag);
            CourseDownloadTaskSetTag(BasePtr, tagS2Utf8Ptr.Ptr());
        }

        /// <summary>
        /// Returns the native status code for attaching the study stage id and its display name.
        /// </summary>
        public int SetStudyStage(int stageId, string stageName)
        {
            var stageNameS2Utf8Ptr = new String2Utf8PtrConverter(stageName);
            var stageNamePtr = stageNameS2Utf8Ptr.Ptr();
            var result = CourseDownloadTaskSetStudyStage(BasePtr, stageId, stageNamePtr);
            return result;
        }

        /// <summary>
        /// Returns the native status code for attaching the grade id and its display name.
        /// </summary>
        public int SetGrade(int gradeId, string gradeName)
        {
            var gradeNameS2Utf8Ptr = new String2Utf8PtrConverter(gradeName);
            var gradeNamePtr = gradeNameS2Utf8Ptr.Ptr();
            var result = CourseDownloadTaskSetGrade(BasePtr, gradeId, gradeNamePtr);
            return result;
        }

        /// <summary>
        /// Runs in a fixed order: course file, course info, stage, grade, then ext info. Each
        /// setter's status code is discarded, so a failing step does not stop the later ones.
        /// </summary>
        public void SetInfo(string guid, int version, string zipFile, int infoVersion, string name, int id, int stageId, int gradeId, int subjectId, string stageName, string gradeName, string subjectName, string extGuid, int extVersion, string extZipFile)
        {
           this.SetCourse(guid, version, zipFile);
           this.SetCourseInfo(infoVersion, name, id, subjectId, subjectName);
           this.SetStudyStage(stageId, stageName);
           this.SetGrade(gradeId, gradeName);
           this.SetCourseExtInfo(extGuid, extVersion, extZipFile);
        }

    }
}
