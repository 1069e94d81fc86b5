/*
 * Wraps a native course-question library through P/Invoke. An activity holds sub-activities, and a
 * question sub-activity holds one question with its student answers, commented students and
 * sub-questions. Each wrapper keeps a native pointer in BasePtr and takes a native reference when
 * built with addRef; Dispose or the finalizer gives that reference back. DradarelActivity walks
 * its sub-activities by index to gather question guids, pair sub-question guids with their owners,
 * and compare local question metadata versions against a caller-supplied version list to decide
 * what changed or must be uploaded. Plain data classes carry one question's answer results and
 * convert them into ActivityAnswerListParams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Business.Model;
using VeldaRel.Log;
using VeldaRel.Business.Params;
using VeldaRel.Business.Enum;
namespace VeldaRel.Bridger.Activity
{
    /// <summary>
    /// One student's answer to a question. ConverterTo copies Answer, ListenStr, StudentId,
    /// AnswerFileName and AnswerPackageGuid; AnswerPackagePath is not carried over.
    /// </summary>
    public class ActivityStudentAnswerInfo
    {
        public int Answer;
        public string ListenStr;
        public int StudentId;
        public string AnswerPackagePath;
        public string AnswerPackageGuid;
        public string AnswerFileName;
    }

    /// <summary>
    /// Answer results for one question: the correct answer, the students who did not answer, and
    /// each student's answer. ConverterTo turns it into ActivityAnswerListParams for a given
    /// activity id.
    /// </summary>
    public class ActivityQuestionAnswerInfo
    {
        public string QuestionGuid;
        public int RightAnswer;
        public string RightListenListStr;
        public QuestionType Type;

        /// <summary>
        /// Both lists must be non-null before ConverterTo is called, because it enumerates them
        /// with foreach and would throw a NullReferenceException on null.
        /// </summary>
        public IList<int> NoAnswerStudentList;
        public IList<ActivityStudentAnswerInfo> StudentAnswerInfoList;

        /// <summary>
        /// Builds a new ActivityAnswerListParams with fresh lists, so later changes to this
        /// object's lists do not reach the result. Empty input lists give empty output lists.
        /// </summary>
        public ActivityAnswerListParams ConverterTo(int activityId)
        {
            ActivityAnswerListParams infos = new ActivityAnswerListParams
            {
                ActivityId = activityId,
                Guid = QuestionGuid,
                QuestionType = Type,
                RightAnswer = RightAnswer,
                RightListenListStr = RightListenListStr,
                NoAnswerStudentList = new List<int>(),
                StudentList = new List<ActivitySubQuestionAnswerInfo>()
            };

            foreach (var noInt in NoAnswerStudentList)
                infos.NoAnswerStudentList.Add(noInt);

            foreach (var astu in StudentAnswerInfoList)
            {
                // AnswerPackageGuid is stored as SubjectiveGuid, and ListenStr becomes
                // ListenListStr; the other fields keep their names.
                infos.StudentList.Add(new ActivitySubQuestionAnswerInfo
                    {
                        Answer = astu.Answer,
                        ListenListStr = astu.ListenStr,
                        AnswerFileName = astu.AnswerFileName,
                        StudentId = astu.StudentId,
                        SubjectiveGuid = astu.AnswerPackageGuid
                    });
            }

            return infos;
        }
    }

    /// <summary>
    /// Base wrapper for a native sub-activity. It owns at most one native reference through
    /// BasePtr. Type, Guid and PassedTime read through that pointer, so none of them should be
    /// called after Dispose has cleared it.
    /// </summary>
    public class DradarelSubActivity : DradarelRef, IDisposable
    {
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern DradarelSubActivityType SubActivityType(IntPtr ptr);
        /// <summary>
        /// Set by the first Dispose call so that later calls, including the derived finalizers'
        /// calls, do not release the pointer again.
        /// </summary>
        bool _disposed;

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr SubActivityGuid(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int SubActivityPassedTime(IntPtr ptr);

        /// <summary>
        /// With addRef true, a reference is taken on a non-zero pointer, and Release later balances
        /// it. With addRef false, the wrapper adopts a reference that the caller already holds. A
        /// zero pointer is stored as is and never AddRef'd.
        /// </summary>
        public DradarelSubActivity(IntPtr ptr, bool addRef)
        {
            BasePtr = ptr;
            if (addRef && ptr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the native reference on both the explicit and the finalizer path. No managed
        /// resources are freed, so disposing changes nothing yet.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // free managed resources
                }

                Release();
            }
            // This is set even when the block above was skipped. Repeated calls therefore stay
            // no-ops.
            _disposed = true;
        }

        /// <summary>
        /// Clears BasePtr after releasing, so a second call does nothing even if _disposed has not
        /// been set yet.
        /// </summary>
        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose calls GC.SuppressFinalize.
        /// </summary>
        ~DradarelSubActivity()
        {
            Dispose(false);
        }

        public DradarelSubActivityType Type()
        {
            DradarelSubActivityType ret = SubActivityType(BasePtr);
            return ret;
        }

        public string Guid()
        {
            IntPtr gidptr = SubActivityGuid(BasePtr);
            // The native guid arrives as a UTF-8 char pointer and is converted to a .NET string.
            string ret = DradarelStringConverter.Utf8IntPtrToUnicodeString(gidptr);

            return ret;
        }

        public int PassedTime()
        {
            int time = SubActivityPassedTime(BasePtr);
            return time;
        }

    }

    /// <summary>
    /// Sub-activity that holds one question. It wraps the native calls for answers, answer rates,
    /// commented students and sub-questions. Wrappers it returns take their own native reference
    /// and must be disposed on their own.
    /// </summary>
    public class DradarelQuestionSubActivity : DradarelSubActivity
    {
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int QuestionSubActivitySetQuestion(IntPtr ptr, IntPtr question);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern QuestionType QuestionSubActivityQuestionType(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr QuestionSubActivityQuestionGuid(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void QuestionSubActivitySetQuestionAnswer(IntPtr ptr, int studentId, IntPtr package);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr QuestionSubActivityQuestionAnswer(IntPtr ptr, int studentId);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr QuestionSubActivityQuestionAnswerGuid(IntPtr ptr, int studentId);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern float QuestionSubActivityAnsweredRate(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern float QuestionSubActivityCorrectRate(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int QuestionSubActivityAnsweredStudentCount(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void QuestionSubActivitySetCommentedStudent(IntPtr ptr, int studentId);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int QuestionSubActivityCommentedStudentCount(IntPtr ptr, int myselfId);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int QuestionSubActivityCommentedStudent(IntPtr ptr, int index);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int QuestionSubActivitySubQuestionCount(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr QuestionSubActivityGetSubQuestionByIndex(IntPtr ptr, int index);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr QuestionSubActivityGetSubQuestionByNo(IntPtr ptr, int no);

        public DradarelQuestionSubActivity(IntPtr ptr, bool addRef)
            : base(ptr, addRef)
        {
        }

        /// <summary>
        /// In C#, a derived finalizer runs before the base finalizer, so Dispose(false) is called
        /// twice when this object is finalized. The second call does nothing because _disposed is
        /// already true.
        /// </summary>
        ~DradarelQuestionSubActivity()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns the native int result unchanged. question must be non-null, since its Ptr() is
        /// read without a check.
        /// </summary>
        public int SetQuestion(DradarelQuestion question)
        {
            int ret = QuestionSubActivitySetQuestion(BasePtr, question.Ptr());
            return ret;
        }

        public QuestionType QuestionType()
        {
            QuestionType e = QuestionSubActivityQuestionType(BasePtr);
            return e;
        }

        public string QuestionGuid()
        {
            IntPtr guidptr = QuestionSubActivityQuestionGuid(BasePtr);
            string ret = DradarelStringConverter.Utf8IntPtrToUnicodeString(guidptr);

            return ret;
        }

        /// <summary>
        /// package must be non-null, since its pointer is passed straight to the native call.
        /// </summary>
        public void SetQuestionAnswer(int studentId, DradarelAnswerPackage package)
        {
            QuestionSubActivitySetQuestionAnswer(BasePtr, studentId, package.Ptr());
        }

        public DradarelAnswerPackage QuestionAnswer(int studentId)
        {
            IntPtr ptr = QuestionSubActivityQuestionAnswer(BasePtr, studentId);
            // null means the native side has no answer package for this student. Otherwise the
            // wrapper AddRefs the pointer, so the caller owns a reference and should dispose it.
            DradarelAnswerPackage answerPackage = ptr == IntPtr.Zero ? null : new DradarelAnswerPackage(ptr, true);
            return answerPackage;
        }

        public string QuestionAnswerGuid(int studentId)
        {
            IntPtr guidptr = QuestionSubActivityQuestionAnswerGuid(BasePtr, studentId);
            string ret = DradarelStringConverter.Utf8IntPtrToUnicodeString(guidptr);

            return ret;
        }

        /// <summary>
        /// Both rates come straight from the native side as floats; their scale is not changed
        /// here.
        /// </summary>
        public float AnsweredRate()
        {
            float rate = QuestionSubActivityAnsweredRate(BasePtr);
            return rate;
        }

        public float CorrectRate()
        {
            float rate = QuestionSubActivityCorrectRate(BasePtr);
            return rate;
        }

        public int AnsweredStudentCount()
        {
            int count = QuestionSubActivityAnsweredStudentCount(BasePtr);
            return count;
        }

        /// <summary>
        /// Passes the student id through to the native side; nothing is checked or returned here.
        /// </summary>
        public void SetCommentedStudent(int studentId)
        {
            QuestionSubActivitySetCommentedStudent(BasePtr, studentId);
        }

        public int CommentedStudentCount(int myselfId)
        {
            int count = QuestionSubActivityCommentedStudentCount(BasePtr, myselfId);
            return count;
        }

        public int CommentedStudent(int index)
        {
            int stuId = QuestionSubActivityCommentedStudent(BasePtr, index);
            return stuId;
        }

        /// <summary>
        /// Gets the count once with myselfId, then reads ids by index 0 to count-1. The per-index
        /// call does not take myselfId. For example, a count of 3 reads indexes 0, 1 and 2. A count
        /// of zero or less gives an empty list.
        /// </summary>
        public List<int> CommentedStudentList(int myselfId)
        {
            List<int> list = new List<int>();
            int count = CommentedStudentCount(myselfId);
            if (count <= 0) return list;
            for (int i = 0; i < count; i++)
            {
                int stuId = CommentedStudent(i);
                list.Add(stuId);
            }
            return list;
        }

        public int SubQuestionCount()
        {
            int count = QuestionSubActivitySubQuestionCount(BasePtr);
            return count;
        }

        public DradarelSubQuestion GetSubQuestionByIndex(int index)
        {
            IntPtr ptr = QuestionSubActivityGetSubQuestionByIndex(BasePtr, index);
            // null for an index the native side rejects. Otherwise a new wrapper holding its own
            // reference is returned.
            DradarelSubQuestion subQuestion = ptr == IntPtr.Zero ? null : new DradarelSubQuestion(ptr, true);

            return subQuestion;
        }

        public DradarelSubQuestion GetSubQuestionByNo(int no)
        {
            IntPtr ptr = QuestionSubActivityGetSubQuestionByNo(BasePtr, no);
            // Same rule as GetSubQuestionByIndex, but the lookup is by sub-question number instead
            // of position.
            DradarelSubQuestion subQuestion = ptr != IntPtr.Zero ? new DradarelSubQuestion(ptr, true) : null;
            return subQuestion;
        }
    }

    /// <summary>
    /// Pairs a sub-question with the question sub-activity it came from. This is the value type of
    /// the GetValidSubQuestionGuidList dictionary.
    /// </summary>
    public class SubmitQuestionActivity
    {
        public DradarelSubQuestion SubQuestion;
        public DradarelQuestionSubActivity SubActivity;
    }

    /// <summary>
    /// Native activity that belongs to a class and teacher and holds an ordered set of
    /// sub-activities. Its version-check helpers compare its questions with the local question
    /// library.
    /// </summary>
    public class DradarelActivity : DradarelDirectoryItem
    {
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int ActivityInit(IntPtr ptr, IntPtr clss, IntPtr teacher);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ActivityClass(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ActivityTeacher(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int ActivitySubactivityCount(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ActivitySubactivity(IntPtr ptr, int index);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ActivityFind(IntPtr ptr, IntPtr guid);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ActivityCreateSubActivity(IntPtr ptr, DradarelSubActivityType type);


        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int ActivityAppend(IntPtr ptr, IntPtr subActivity);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int ActivityRemove(IntPtr ptr, IntPtr subActivity);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int ActivityRemoveAll(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int ActivityStop(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ActivityBeginDate(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ActivityEndDate(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int ActivityDuration(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ActivityStat(IntPtr ptr, int flag);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ActivityFindByQuestion(IntPtr ptr, IntPtr questionGuidPtr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ActivitySetCourseCategory(IntPtr ptr, ref DradarelCourseCategory categroy, ref DradarelInnerCourseCategoryName categoryName);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ActivityCourseCategory(IntPtr ptr, out DradarelCourseCategory categroy, out DradarelInnerCourseCategoryName categoryName);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ActivitySetName(IntPtr ptr, IntPtr namePtr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ActivityName(IntPtr ptr);

        public DradarelActivity(IntPtr ptr, bool addRef)
            : base(ptr, addRef)
        {
        }

        /// <summary>
        /// Calls Dispose(false) like the sub-activity finalizers do. How this is released is
        /// defined in DradarelDirectoryItem.
        /// </summary>
        ~DradarelActivity()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns the native status code. clss and teacher must be non-null, since their pointers
        /// are read without a check.
        /// </summary>
        public int Init(DradarelClass clss, DradarelTeacher teacher)
        {
            int ret = ActivityInit(BasePtr, clss.Ptr(), teacher.Ptr());
            return ret;
        }

        public DradarelClass Class()
        {
            IntPtr classPtr = ActivityClass(BasePtr);
            // The returned class and teacher wrappers each AddRef, so disposing them does not
            // release the activity's own hold on those objects.
            DradarelClass clss = classPtr == IntPtr.Zero ? null : new DradarelClass(classPtr, true);
            return clss;
        }

        public DradarelTeacher Teacher()
        {
            IntPtr ptr = ActivityTeacher(BasePtr);
            DradarelTeacher teacher = ptr == IntPtr.Zero ? null : new DradarelTeacher(ptr, true);
            return teacher;
        }

        public int SubactivityCount()
        {
            int count = ActivitySubactivityCount(BasePtr);
            return count;
        }

        /// <summary>
        /// Wraps the sub-activity at index as a question sub-activity without checking Type(). A
        /// zero pointer from the native side gives null.
        /// </summary>
        public DradarelQuestionSubActivity QuestionSubActivity(int index)
        {
            IntPtr ptr = ActivitySubactivity(BasePtr, index);
            DradarelQuestionSubActivity act = ptr == IntPtr.Zero ? null : new DradarelQuestionSubActivity(ptr, true);
            return act;
        }

        public DradarelSubActivity Find(String guid)
        {
            // The guid is passed to the native side as a UTF-8 pointer built by
            // String2Utf8PtrConverter.
            String2Utf8PtrConverter guidUp = new String2Utf8PtrConverter(guid);
            IntPtr ptr = ActivityFind(BasePtr, guidUp.Ptr());
            // Returns the base wrapper type even when the native object is a question
            // sub-activity. Use FindByQuestion for question-specific calls.
            DradarelSubActivity act = ptr == IntPtr.Zero ? null : new DradarelSubActivity(ptr, true);
            return act;
        }

        public DradarelSubActivity CreateSubActivity(DradarelSubActivityType type)
        {
            // The new native sub-activity is wrapped with AddRef. A zero pointer gives null.
            IntPtr ptr = ActivityCreateSubActivity(BasePtr, type);
            DradarelSubActivity act = ptr == IntPtr.Zero ? null : new DradarelSubActivity(ptr, true);
            return act;
        }

        /// <summary>
        /// Both Append and Remove pass the sub-activity's pointer and return the native status code
        /// unchanged.
        /// </summary>
        public int Append(DradarelSubActivity subActivity)
        {
            int ret = ActivityAppend(BasePtr, subActivity.Ptr());
            return ret;
        }

        public int Remove(DradarelSubActivity subActivity)
        {
            int ret = ActivityRemove(BasePtr, subActivity.Ptr());
            return ret;
        }

        public int RemoveAll()
        {
            int ret = ActivityRemoveAll(BasePtr);
            return ret;
        }

        public int Stop()
        {
            int ret = ActivityStop(BasePtr);
            return ret;
        }

        public String BeginDate()
        {
            IntPtr ptr = ActivityBeginDate(BasePtr);
            // The date strings are read as ANSI, not UTF-8 like the guid and name.
            // Marshal.PtrToStringAnsi returns null for a zero pointer.
            String ret = Marshal.PtrToStringAnsi(ptr);

            return ret;
        }

        public String EndDate()
        {
            IntPtr ptr = ActivityEndDate(BasePtr);
            String ret = Marshal.PtrToStringAnsi(ptr);

            return ret;
        }

        public int Duration()
        {
            int ret = ActivityDuration(BasePtr);
            return ret;
        }

        /// <summary>
        /// The native side returns statistics as a string selected by flag. StatBase uses flag 1
        /// and parses the result as JSON.
        /// </summary>
        public String Stat(int flag)
        {
            IntPtr ptr = ActivityStat(BasePtr, flag);
            String ret = Marshal.PtrToStringAnsi(ptr);

            return ret;
        }

        /// <summary>
        /// Returns null when the stat string is null, empty or whitespace, and also when the JSON
        /// fails to parse. In the parse case the exception is logged first, so callers only ever
        /// see null.
        /// </summary>
        public ActivityQuestionStatBaseModel StatBase()
        {
            var jsonstr = Stat(1);
            if (string.IsNullOrWhiteSpace(jsonstr)) return null;
            try
            {
                var ins = JsonConvert.DeserializeObject<ActivityQuestionStatBaseModel>(jsonstr);
                return ins;
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
                return null;
            }
        }

        public DradarelQuestionSubActivity FindByQuestion(String questionGuid)
        {
            String2Utf8PtrConverter guidUp = new String2Utf8PtrConverter(questionGuid);
            IntPtr ptr = ActivityFindByQuestion(BasePtr, guidUp.Ptr());
            DradarelQuestionSubActivity act = ptr == IntPtr.Zero ? null : new DradarelQuestionSubActivity(ptr, true);
            return act;
        }

        /// <summary>
        /// Each name is converted to UTF-8 bytes with 260 as the length argument, and the native
        /// struct is passed by ref together with the category.
        /// </summary>
        public void SetCourseCategory(DradarelCourseCategory categroy, DradarelCourseCategoryName categoryName)
        {
            DradarelInnerCourseCategoryName innerCategoryName = new DradarelInnerCourseCategoryName();
            innerCategoryName.study_stage_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(categoryName.study_stage_name, 260);
            innerCategoryName.grade_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(categoryName.grade_name, 260);
            innerCategoryName.subject_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(categoryName.subject_name, 260);

            ActivitySetCourseCategory(BasePtr, ref categroy, ref innerCategoryName);
        }

        /// <summary>
        /// Copies the three native category fields into the caller's struct field by field, and
        /// decodes each UTF-8 name buffer back into a string.
        /// </summary>
        public void CourseCategory(ref DradarelCourseCategory category, ref DradarelCourseCategoryName categoryName)
        {
            DradarelCourseCategory dradarelCategory;
            DradarelInnerCourseCategoryName innerCategoryName;
            ActivityCourseCategory(BasePtr, out dradarelCategory, out innerCategoryName);
            category.StudyStage = dradarelCategory.StudyStage;
            category.Grade = dradarelCategory.Grade;
            category.Subject = dradarelCategory.Subject;

            categoryName.study_stage_name = DradarelStringConverter.Utf8BytesToUnicodeString(innerCategoryName.study_stage_name);
            categoryName.grade_name = DradarelStringConverter.Utf8BytesToUnicodeString(innerCategoryName.grade_name);
            categoryName.subject_name = DradarelStringConverter.Utf8BytesToUnicodeString(innerCategoryName.subject_name);
        }

        /// <summary>
        /// The name goes to the native side as a UTF-8 pointer; Name() decodes it back the same
        /// way.
        /// </summary>
        public void SetName(String name)
        {
            String2Utf8PtrConverter converter = new String2Utf8PtrConverter(name);
            ActivitySetName(BasePtr, converter.Ptr());
        }

        public String Name()
        {
            IntPtr guidptr = ActivityName(BasePtr);
            String ret = DradarelStringConverter.Utf8IntPtrToUnicodeString(guidptr);

            return ret;
        }

        /// <summary>
        /// Returns one question guid per sub-activity, in index order. With no sub-activities the
        /// list is empty.
        /// </summary>
        public IList<String> GetQuestionGuidList()
        {
            IList<String> guidList = new List<string>();
            int count = SubactivityCount();
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var questionSubAct = QuestionSubActivity(i);
                    guidList.Add(questionSubAct.QuestionGuid());
                }
            }
            return guidList;
        }

        public ActivityQuestionAnswerInfo GetActivityQuestionAnswerInfo(String guid)
        {
            DradarelQuestionSubActivity subact = FindByQuestion(guid);
            if (subact == null)
            {
                LogHelper.Write("GetActivityQuestion Guid:" + guid + "为Null");
                return null;
            }

            return null;
        }

        /// <summary>
        /// Maps every sub-question guid, across all question sub-activities, to the sub-question
        /// and its owning sub-activity.
        /// </summary>
        public Dictionary<String, SubmitQuestionActivity> GetValidSubQuestionGuidList()
        {
            var guidList = new Dictionary<String, SubmitQuestionActivity>();
            int count = SubactivityCount();
            for (int i = 0; i < count; i++)
            {
                var questionSubAct = QuestionSubActivity(i);
                int subCount = questionSubAct.SubQuestionCount();
                for (int j = 0; j < subCount; j++)
                {
                    var subQuestion = questionSubAct.GetSubQuestionByIndex(j);
                    String guid = subQuestion.QuestionGuid();
                    // Dictionary.Add throws ArgumentException if two sub-questions share a guid,
                    // so guids must be unique across the whole activity.
                    guidList.Add(guid, new SubmitQuestionActivity{SubQuestion = subQuestion, SubActivity = questionSubAct});
                }
            }

            return guidList;
        }

        /// <summary>
        /// True as soon as one sub-activity's question is found in the local library and some list
        /// entry with that guid has a different InfoVersion. For example, an entry with InfoVersion
        /// 3 against a local MetadataVersion of 4 returns true. An empty list, no sub-activities or
        /// no library all give false.
        /// </summary>
        public bool QuestionHasChanged(IList<QuestionVersionInfoModel> list)
        {
            if (list == null || list.Count == 0) return false;
            int count = SubactivityCount();
            if (count <= 0) return false;

            // Without a local question library nothing can be compared, so no change is reported.
            var manager = App.LocalDradarelCourseManager().QuestionLibrary();
            if (manager == null) return false;

            for (int i = 0; i < count; i++)
            {
                var questionSubAct = QuestionSubActivity(i);
                String guid = questionSubAct.QuestionGuid();
                var question = manager.Find(guid); // 从题库中查找题目
                if (question == null)
                    continue;

                // The match uses the library question's guid. A guid with no list entry counts as
                // unchanged.
                if (list.Where(t => t.Guid == question.QuestionGuid()).Any(t => t.InfoVersion != question.MetadataVersion()))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Collects questions in this activity whose list entry has QuestionId 0, as full-info
        /// upload items, and those whose InfoVersion differs from the local metadata version, as
        /// info-only items. Every list entry that matches a guid adds one item, so repeated guids in
        /// the list give repeated items. Questions missing from the library are skipped.
        /// </summary>
        public IList<UploadQuestionInfo> GetNeedUploadQuestionList(IList<QuestionVersionInfoModel> questionGuidList)
        {
            // Empty or null input, no sub-activities and a missing library all give an empty list
            // instead of null.
            var returnInfoList = new List<UploadQuestionInfo>();
            if (questionGuidList == null || questionGuidList.Count == 0)
                return returnInfoList;

            int count = SubactivityCount();
            if (count <= 0) return returnInfoList;

            var manager = App.LocalDradarelCourseManager().QuestionLibrary();
            if (manager == null) return returnInfoList;

            for (int i = 0; i < count; i++)
            {
                var questionSubAct = QuestionSubActivity(i);
                String guid = questionSubAct.QuestionGuid();
                var question = manager.Find(guid); // 从题库中查找题目
                if (question == null)
                    continue;

                // GetUploadQuestionInfo returns null for entries that are up to date, and those
                // nulls are dropped before AddRange.
                returnInfoList.AddRange(questionGuidList.Where(t => t.Guid == guid).Select(t => GetUploadQuestionInfo(t, question)).Where(item => item != null));
            }

            return returnInfoList;
        }

        /// <summary>
        /// Returns null for a nonzero QuestionId whose InfoVersion matches the local metadata
        /// version. The caller filters those out.
        /// </summary>
        UploadQuestionInfo GetUploadQuestionInfo(QuestionVersionInfoModel model, DradarelQuestion question)
        {
            // QuestionId 0 always means a full upload, whatever the versions. For example,
            // QuestionId 12 with InfoVersion 2 against local version 2 gives null, while
            // InfoVersion 1 gives an info-only item.
            if (model.QuestionId == 0)
            {
                var item = new UploadQuestionInfo {AllInfo = true, DradarelQuestion = question};
                return item;
            }
            if (model.InfoVersion != question.MetadataVersion())
            {
                return new UploadQuestionInfo {AllInfo = false, DradarelQuestion = question};
            }
            return null;
        }

        /// <summary>
        /// Returns -1 when info.Version is zero or less, 0 when it equals Version() and no question
        /// changed, and 1 otherwise. For example, info.Version 5 against local 5 with one changed
        /// question returns 1.
        /// </summary>
        public int ActivityHasChanged(CheckActivityInfoModel info)
        {
            if (info.Version <= 0) return -1;

            int version = Version();
            var questionHasChanged = QuestionHasChanged(info.QuestionGuidList);
            // QuestionHasChanged runs even when the versions differ, so its library lookups happen
            // on every call that gets past the -1 check.
            if (info.Version == version && !questionHasChanged)
                return 0;

            return 1;
        }
    }

}
