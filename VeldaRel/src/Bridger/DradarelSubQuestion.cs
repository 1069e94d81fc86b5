/*
 * Wraps a native sub-question handle and turns its statistics into managed models for one question
 * of an activity. Scalar getters forward BasePtr to fc_course_question.dll. Stat returns JSON text
 * chosen by a QuestionStat flag, and the QuestionStat* methods deserialize that text with
 * Newtonsoft.Json. GetActivityQuestionAnswerInfo ties these together: it reads the guid, type and
 * right answer, collects the ids of students who did not answer, and builds answer entries from
 * the answer-list statistics, fetching each package from the given sub-activity. Lifetime follows
 * the reference pattern: an optional AddRef on construction and one Release on dispose or
 * finalization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Enum;
using VeldaRel.Log;
using Newtonsoft.Json;

namespace VeldaRel.Bridger {
    public class DradarelSubQuestion : DradarelRef, IDisposable {
        /// <summary>
        /// Stops Dispose(bool) from calling Release a second time.
        /// </summary>
        private bool _disposed;

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SubQuestionGuid")]
        protected static extern IntPtr SubQuestionGuid(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SubQuestionQuestionType")]
        protected static extern int SubQuestionQuestionType(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SubQuestionStat")]
        protected static extern IntPtr SubQuestionStat(IntPtr ptr, int flag);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SubQuestionNo")]
        protected static extern int SubQuestionNo(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SubQuestionAnsweredRate")]
        protected static extern float SubQuestionAnsweredRate(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SubQuestionCorrectRate")]
        protected static extern float SubQuestionCorrectRate(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SubQuestionIsObjective")]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool SubQuestionIsObjective(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SubQuestionObjectiveAnswer")]
        protected static extern int SubQuestionObjectiveAnswer(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SubQuestionStudentObjectiveAnswer")]
        protected static extern int SubQuestionStudentObjectiveAnswer(IntPtr ptr, int studentId);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SubQuestionStudentSubjectiveAnswered")]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool SubQuestionStudentSubjectiveAnswered(IntPtr ptr, int studentId);

        /// <summary>
        /// When addRef is true and the pointer is non-zero, the wrapper takes its own reference,
        /// which Release later gives back.
        /// </summary>
        public DradarelSubQuestion(IntPtr ptr, bool addRef)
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

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                }
                // Release runs on both the dispose and the finalizer path because the handle is
                // unmanaged; the disposing branch has no managed state to free.
                Release();
            }
            _disposed = true;
        }

        private void Release()
        {
            // A zero handle skips the release, and zeroing BasePtr afterwards makes repeated calls
            // return here.
            if (BasePtr == IntPtr.Zero) return;
            Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelSubQuestion() {
            Dispose(false);
        }

        public string QuestionGuid() {
            IntPtr p = SubQuestionGuid(BasePtr);
            // The guid is decoded as UTF-8, whereas Stat reads its JSON as ANSI.
            var guid = DradarelStringConverter.Utf8IntPtrToUnicodeString(p);
            return guid;
        }

        public QuestionType QuestionType() {
            var type = SubQuestionQuestionType(BasePtr);
            // The native integer is cast straight to QuestionType with no range check, so an
            // unknown code becomes an undefined enum value rather than an error.
            return (QuestionType)type;
        }

        /// <summary>
        /// flag selects which statistics set is returned as JSON; the methods below use Base,
        /// AnswerList, ErrorAnswer and NoAnswer. A null native pointer yields null.
        /// </summary>
        public string Stat(int flag) {
            IntPtr midPtr = SubQuestionStat(BasePtr, flag);
            var stat = Marshal.PtrToStringAnsi(midPtr);
            return stat;
        }

        public ActivityQuestionStatBaseModel QuestionStatBase()
        {
            string statStr = Stat((int)QuestionStat.Base);
            // Null, empty or whitespace text returns null before it reaches the deserializer.
            if (string.IsNullOrWhiteSpace(statStr)) {
                return null;
            }
            // Malformed JSON is logged and turned into null, so parse failures are not rethrown to
            // the caller.
            try
            {
                return JsonConvert.DeserializeObject<ActivityQuestionStatBaseModel>(statStr);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
                return null;
            }
            
        }

        public Dictionary<int, ActivityQuestionStatAnswerList> QuestionStatAnswerList()
        {
            var statStr = Stat((int)QuestionStat.AnswerList);
            // This method has no whitespace guard and no catch, so a parse failure reaches the
            // caller. The integer keys are answer codes, which StudentAnswerInfoList copies into
            // each student's Answer.
            var questionStatAnswerList = JsonConvert.DeserializeObject<Dictionary<int, ActivityQuestionStatAnswerList>>(statStr);
            return questionStatAnswerList;
        }

        public ActivityQuestionStatErrorAnswerStudentList QuestionStatErrorAnswerStudentList()
        {
            // Like the answer list, this has no guard or catch around deserialization.
            var statStr = Stat((int)QuestionStat.ErrorAnswer);
            var questionStatErrorAnswerStudentList = JsonConvert.DeserializeObject<ActivityQuestionStatErrorAnswerStudentList>(statStr);
            return questionStatErrorAnswerStudentList;
        }

        public ActivityQuestionStatNoAnswerStudentList QuestionStatNoAnswerStudentList() {
            // Read only through NoAnswerStudentList, which keeps just its student_list.
            var statStr = Stat((int)QuestionStat.NoAnswer);
            var questionStatNoAnswerStudentList = JsonConvert.DeserializeObject<ActivityQuestionStatNoAnswerStudentList>(statStr);
            return questionStatNoAnswerStudentList;
        }

        public int No() {
            int no = SubQuestionNo(BasePtr);
            return no;
        }
        public float AnsweredRate() {
            float answeredRate= SubQuestionAnsweredRate(BasePtr);
            return answeredRate;
        }

        public float CorrectRate() {
            float correctRate = SubQuestionCorrectRate(BasePtr);
            return correctRate;
        }

        public bool IsObjective() {
            bool isObjective = SubQuestionIsObjective(BasePtr);
            return isObjective;
        }

        public int ObjectiveAnswer() {
            int answer = SubQuestionObjectiveAnswer(BasePtr);
            return answer;
        }

        public int StudentObjectiveAnswer(int studentId) {
            int answer = SubQuestionStudentObjectiveAnswer(BasePtr, studentId);
            return answer;
        }

        public bool StudentSubjectiveAnswered(int studentId) {
            bool flag = SubQuestionStudentSubjectiveAnswered(BasePtr, studentId);
            return flag;
        }

        private IList<int> NoAnswerStudentList() {
            // The null-conditional turns a null statistics object into a null list instead of
            // throwing.
            IList<int> studentIdList = QuestionStatNoAnswerStudentList()?.student_list;
            return studentIdList;
        }

        private ActivityStudentAnswerInfo GetCommentAnswerInfo(DradarelQuestionSubActivity subActivity)
        {
            // The package stored under id 0 becomes an entry with StudentId and Answer both 0.
            // StudentAnswerInfoList places this entry ahead of all student entries.
            DradarelAnswerPackage answerPackage = subActivity.QuestionAnswer(0);
            if (answerPackage != null)
            {
                ActivityStudentAnswerInfo comment = new ActivityStudentAnswerInfo
                {
                    StudentId = 0,
                    Answer = 0,
                    AnswerPackageGuid = answerPackage.Guid(),
                    AnswerPackagePath = answerPackage.ZipFile()
                };
                return comment;
            }
            return null;
        }

        /// <summary>
        /// Only keys above zero are treated as objective answer codes. A key of 0 or below, or a
        /// null student list, returns null, so the caller adds nothing for that key.
        /// </summary>
        private IList<ActivityStudentAnswerInfo> GetObjectiveStudentAnswerInfo(DradarelQuestionSubActivity subActivity, IList<ActivityStudent> stuList, int key) {
            if (key <= 0 || stuList == null) {
                return null;
            }
            // Each student's package comes from subActivity.QuestionAnswer(id), and ZipFile and
            // Guid are called on it without a null check, so every listed student is expected to
            // have a package. For example, key 2 with students 5 and 8 gives two entries, both
            // with Answer 2.
            var studentAnserList = stuList.Select(t =>
                new
                {
                    t,
                    answerPackge = subActivity.QuestionAnswer(t.id)
                }).Select(a => new ActivityStudentAnswerInfo
                {
                    Answer = key,
                    StudentId = a.t.id,
                    AnswerPackagePath = a.answerPackge.ZipFile(),
                    AnswerPackageGuid = a.answerPackge.Guid()
                }).ToList();
            return studentAnserList;
        }

        private IList<ActivityStudentAnswerInfo> GetSubjectiveStudentAnswerInfo(DradarelQuestionSubActivity subActivity, IList<ActivityStudent> stuList, int key) {
            // Only key -1 is accepted here; any other key returns null, so for a subjective
            // question the other answer codes add no entries.
            if (key != -1 || stuList == null) {
                return null;
            }
            var studentAnserList = stuList.Select(t =>
                new
                {
                    t,
                    answerPackge = subActivity.QuestionAnswer(t.id)
                }).Select(a => new ActivityStudentAnswerInfo
                {
                    Answer = key,
                    StudentId = a.t.id,
                    AnswerPackagePath = a.answerPackge.ZipFile(),
                    AnswerPackageGuid = a.answerPackge.Guid()
                }).ToList();
            return studentAnserList;
        }

        private IList<ActivityStudentAnswerInfo> StudentAnswerInfoList(DradarelQuestionSubActivity subActivity) {
            var questionStatAnswerList = QuestionStatAnswerList();
            // A null answer-list result returns null before the id-0 package is looked up.
            if (questionStatAnswerList == null) return null;
            List<ActivityStudentAnswerInfo> studentAnswerInfoList = new List<ActivityStudentAnswerInfo>();
            ActivityStudentAnswerInfo commentInfo = GetCommentAnswerInfo(subActivity);
            if (commentInfo != null)
            {
                studentAnswerInfoList.Add(commentInfo);
            }
            // IsObjective is read once, so every key goes through the same branch. For example, an
            // objective question with keys 1 and -1 adds entries only for key 1, and a subjective
            // one only for -1.
            bool isObjective = IsObjective();
            foreach (var kvp in questionStatAnswerList) {
                if (isObjective) {
                    var objectStudentAnswerList = GetObjectiveStudentAnswerInfo(subActivity, kvp.Value.student_list, kvp.Key);
                    if(objectStudentAnswerList != null) {
                        studentAnswerInfoList.AddRange(objectStudentAnswerList);
                    }
                    continue;
                }
                var subjectStudentAnswerList = GetSubjectiveStudentAnswerInfo(subActivity, kvp.Value.student_list, kvp.Key);
                if (subjectStudentAnswerList != null) {
                    studentAnswerInfoList.AddRange(subjectStudentAnswerList);
                }
                    
            }
            return studentAnswerInfoList;
        }

        public ActivityQuestionAnswerInfo GetActivityQuestionAnswerInfo(DradarelQuestionSubActivity subActivity) {
            // Properties are filled in initializer order, one native call each. RightAnswer is
            // read even for a non-objective question, and StudentAnswerInfoList is null when the
            // answer-list statistics deserialize to null.
            ActivityQuestionAnswerInfo questionInfo = new ActivityQuestionAnswerInfo {
                QuestionGuid = QuestionGuid(),
                Type = QuestionType(),
                RightAnswer = ObjectiveAnswer(),
                NoAnswerStudentList = NoAnswerStudentList(),
                StudentAnswerInfoList = StudentAnswerInfoList(subActivity)
            };
            return questionInfo;
        }
    }
}
