/*
 * Wraps one native question object from fc_course_question.dll, held as BasePtr from the
 * DradarelRef base, and exposes its data as managed getters and setters. Each method passes
 * BasePtr to a P/Invoke function and converts text between .NET strings and native form: names,
 * guids and the fixed-size content fields use UTF-8 helpers, while file names, the zip path and
 * the create time use ANSI. The classification helpers near the end combine Type() or the
 * sub-question list into yes/no answers. Dispose or the finalizer calls Release on BasePtr once
 * and then zeroes it, so calls made after disposal pass a zero pointer to the native side.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Const;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Gets BasePtr, Ptr(), AddRef and Release from DradarelRef; each instance makes at most one
    /// Release call for its pointer.
    /// </summary>
    public class DradarelQuestion:DradarelRef,IDisposable
    {
        #region 操作函数
        /// <summary>
        /// Guards Dispose(bool) so that a second Dispose, or the finalizer after Dispose, returns
        /// without calling Release again.
        /// </summary>
        bool _disposed = false;

        /// <summary>
        /// Every import uses StdCall and takes the native question pointer first; the string
        /// pointers these functions return are read into managed strings and are not freed here.
        /// </summary>
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr QuestionGuid(IntPtr question);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void SetQuestionInfo(IntPtr question, ref DradarelInnerQuestionInfo info);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int SaveQuestion(IntPtr question);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr QuestionZipFile(IntPtr question);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionSetTitleWhiteboardZipFile(IntPtr question,IntPtr filename);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr QuestionTitleWhiteboardImageFilename(IntPtr question);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionSetAnswerWhiteboardZipFile(IntPtr question,IntPtr filename);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr QuestionAnswerWhiteboardImageFilename(IntPtr question);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionSetExplainWhiteboardZipFile(IntPtr question, IntPtr filename);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr QuestionExplainWhiteboardImageFilename(IntPtr question);


        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void QuestionSetName(IntPtr question, IntPtr name);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr QuestionName(IntPtr question);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void QuestionSetCategory(IntPtr question, ref DradarelCourseCategory categroy);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void QuestionCategory(IntPtr question,out DradarelCourseCategory categroy);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void QuestionSetCategoryName(IntPtr question, ref DradarelInnerCourseCategoryName categoryName);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void QuestionCategoryName(IntPtr question, out DradarelInnerCourseCategoryName categoryName);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionMetadataVersion(IntPtr question);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void QuestionSetMetadataVersion(IntPtr question, int version);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr QuestionGetRenderJson(IntPtr ptr, int renderType);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionGetSubQuestionCount(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionGetSubQuestionInfo(IntPtr ptr, int index, out DradarelInnerSubQuestionInfo info);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionGetSubQuestionInfoByNo(IntPtr ptr, int no, out DradarelInnerSubQuestionInfo info);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionQuestionType(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr QuestionCreateTime(IntPtr ptr);
        #endregion

        /// <summary>
        /// Stores ptr as given; with addRef true and a non-zero ptr it calls AddRef, so the single
        /// Release made on disposal balances that extra reference. The manager passes false for
        /// questions it has just created and true for questions it looks up or reports through
        /// callbacks.
        /// </summary>
        public DradarelQuestion(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;

            if (addRef && BasePtr!=IntPtr.Zero) {
                AddRef(BasePtr);
            }
        }

        /// <summary>
        /// SuppressFinalize runs after Dispose(true), so the finalizer does not repeat the release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // No managed state is held, so the disposing branch is empty and Release runs on both
            // the Dispose path and the finalizer path.
            if (disposing)
            {
            }

            Release();
            _disposed = true;
        }

        private void Release()
        {
            // A wrapper built on a zero pointer, or one already released, does nothing here.
            if (BasePtr == IntPtr.Zero) return;

            Release(BasePtr);
            // Zeroing BasePtr stops a later call from handing the same pointer to Release a second
            // time.
            BasePtr = IntPtr.Zero;
        }

        /// <summary>
        /// Runs only when Dispose was never called, and releases the native reference from the
        /// finalizer thread.
        /// </summary>
        ~DradarelQuestion() {

            Dispose(false);
        }

        public string QuestionGuid() {
            // PtrToStringAnsi returns null when the native call gives back a zero pointer.
            IntPtr sptr = QuestionGuid(BasePtr);
            string s = Marshal.PtrToStringAnsi(sptr);
            return s;
        }

        /// <summary>
        /// Copies the managed info into the native layout one field at a time, then hands it over
        /// in one native call. Content texts become UTF-8 byte arrays of the fixed lengths in
        /// SiteConst. guid and create_time go through String2Utf8PtrConverter, and the three image
        /// file names become ANSI strings allocated with StringToHGlobalAnsi.
        /// </summary>
        public void SetQuestionInfo(DradarelQuestionInfo info)
        {
            DradarelInnerQuestionInfo _info;
            _info.answer = info.answer;
            _info.type = info.type;
            
            String2Utf8PtrConverter conv = new String2Utf8PtrConverter(info.create_time);
            _info.create_time = conv.Ptr();
            _info.option_content = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.option_content,
                SiteConst.DradarelQuestionInfoOptionContentLength);
            _info.option_type = info.option_type;
            _info.option_count = info.option_count;
            _info.title_content = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.title_content,
                SiteConst.DradarelQuestionInfoTitleContentLength);
            // File names go over as ANSI rather than UTF-8, the same encoding the whiteboard
            // file-name getters below read back with PtrToStringAnsi.
            _info.title_image_file_name = Marshal.StringToHGlobalAnsi(info.title_image_file_name);

            conv = new String2Utf8PtrConverter(info.guid);
            _info.guid = conv.Ptr();
            _info.titleImage = info.titleImage;
            _info.title_type = info.title_type;
            _info.answer_type = info.answer_type;
            _info.answer_image = info.answer_image;
            _info.answer_content = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.answer_content,
                SiteConst.DradarelQuestionInfoAnswerContentLength);
            _info.answer_image_file_name = Marshal.StringToHGlobalAnsi(info.answer_image_file_name);
            _info.explain_type = info.explain_type;
            _info.explain_image = info.explain_image;
            _info.explain_content = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.explain_content,
                SiteConst.DradarelQuestionInfoAnswerContentLength);
            _info.explain_image_file_name = Marshal.StringToHGlobalAnsi(info.explain_image_file_name);
            // Every pointer and array built above is already set on _info before this single
            // native call.
            SetQuestionInfo(BasePtr,ref _info);
        }

        /// <summary>
        /// Returns the native status code as it is.
        /// </summary>
        public int Save() {
            return SaveQuestion(BasePtr);
        }

        /// <summary>
        /// Reads the question's zip path as ANSI; the result is null if the native side returns a
        /// zero pointer.
        /// </summary>
        public string QuestionZipFile() {
            IntPtr sptr = QuestionZipFile(BasePtr);
            string s = Marshal.PtrToStringAnsi(sptr);
            return s;
        }

        /// <summary>
        /// The file name is passed as an ANSI HGlobal string, and the int result is the native
        /// status; the answer and explain setters below work the same way.
        /// </summary>
        public int SetTitleWhiteboardZipFile(string filename)
        {
            IntPtr _filename = Marshal.StringToHGlobalAnsi(filename);
            int ret = QuestionSetTitleWhiteboardZipFile(BasePtr,_filename);
            return ret;
        }

        /// <summary>
        /// Title, answer and explain image file names are all read as ANSI and give null for a zero
        /// pointer.
        /// </summary>
        public string TitleWhiteboardImageFilename()
        {
            IntPtr sptr = QuestionTitleWhiteboardImageFilename(BasePtr);
            string s = Marshal.PtrToStringAnsi(sptr);
            return s;
        }

        public int SetAnswerWhiteboardZipFile(string filename)
        {
            IntPtr _filename = Marshal.StringToHGlobalAnsi(filename);
            int ret = QuestionSetAnswerWhiteboardZipFile(BasePtr, _filename);
            return ret;
        }

        public string AnswerWhiteboardImageFilename()
        {
            IntPtr sptr = QuestionAnswerWhiteboardImageFilename(BasePtr);
            string s = Marshal.PtrToStringAnsi(sptr);
            return s;
        }

        public int SetExplainWhiteboardZipFile(string filename)
        {
            IntPtr _filename = Marshal.StringToHGlobalAnsi(filename);
            int ret = QuestionSetExplainWhiteboardZipFile(BasePtr, _filename);
            return ret;
        }

        public string ExplainWhiteboardImageFilename()
        {
            IntPtr sptr = QuestionExplainWhiteboardImageFilename(BasePtr);
            string s = Marshal.PtrToStringAnsi(sptr);
            return s;
        }
        /// <summary>
        /// Names travel as UTF-8 in both directions, unlike the ANSI file-name methods.
        /// </summary>
        public void SetName(string name)
        {
            String2Utf8PtrConverter conver = new String2Utf8PtrConverter(name);
            QuestionSetName(BasePtr,conver.Ptr());
        }

        public string Name()
        {
            IntPtr sptr = QuestionName(BasePtr);
            string s = DradarelStringConverter.Utf8IntPtrToUnicodeString(sptr);
            return s;
        }

        /// <summary>
        /// category is passed by ref to the native side as this method's own copy of the struct.
        /// </summary>
        public void SetCategory(DradarelCourseCategory category)
        {
            QuestionSetCategory(BasePtr, ref category);
        }

        /// <summary>
        /// The native side fills the struct through out, and the struct is returned by value.
        /// </summary>
        public DradarelCourseCategory Category()
        {
            DradarelCourseCategory category;
            QuestionCategory(BasePtr, out category);
            return category;
        }

        /// <summary>
        /// Encodes each of the three names as UTF-8 into a 260-byte array, then passes the struct
        /// by ref.
        /// </summary>
        public void SetCategoryName(DradarelCourseCategoryName categoryName)
        {
            DradarelInnerCourseCategoryName _info;
            _info.study_stage_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(categoryName.study_stage_name, 260);
            _info.grade_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(categoryName.grade_name, 260);
            _info.subject_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(categoryName.subject_name, 260);
            QuestionSetCategoryName(BasePtr, ref _info);
        }
        /// <summary>
        /// The native side fills the inner struct through out, then each byte array is decoded from
        /// UTF-8 into a string.
        /// </summary>
        public DradarelCourseCategoryName CategoryName()
        {
            DradarelInnerCourseCategoryName _categoryName;
            QuestionCategoryName(BasePtr, out _categoryName);
            DradarelCourseCategoryName categoryName;
            categoryName.study_stage_name = DradarelStringConverter.Utf8BytesToUnicodeString(_categoryName.study_stage_name);
            categoryName.grade_name = DradarelStringConverter.Utf8BytesToUnicodeString(_categoryName.grade_name);
            categoryName.subject_name = DradarelStringConverter.Utf8BytesToUnicodeString(_categoryName.subject_name);
            return categoryName;
        }

        /// <summary>
        /// Reads the version stored in the native question. Version() below is a constant 1 and
        /// does not depend on this value.
        /// </summary>
        public int MetadataVersion()
        {
            int version = QuestionMetadataVersion(BasePtr);
            return version;
        }

        public int Version()
        {
            return 1;
        }

        public void SetMetadataVersion(int version)
        {
            QuestionSetMetadataVersion(BasePtr,version);
        }

        /// <summary>
        /// The returned count is the upper bound for the index passed to GetSubQuestionInfo.
        /// </summary>
        public int GetSubQuestionCount()
        {
            int count = QuestionGetSubQuestionCount(BasePtr);
            return count;
        }

        /// <summary>
        /// index is passed straight through, so valid values run from 0 to GetSubQuestionCount() -
        /// 1. The native side fills the inner struct, guid and listen_answer are decoded from UTF-8
        /// bytes, and the int type is cast to QuestionType.
        /// </summary>
        public DradarelSubQuestionInfo GetSubQuestionInfo(int index)
        {
            DradarelInnerSubQuestionInfo _info;
            QuestionGetSubQuestionInfo(BasePtr, index, out _info);
            DradarelSubQuestionInfo info;
            info.guid = DradarelStringConverter.Utf8BytesToUnicodeString(_info.guid);
            info.no = _info.no;
            info.objective_answer = _info.objective_answer;
            info.type = (QuestionType)_info.type;
            info.listen_answer = DradarelStringConverter.Utf8BytesToUnicodeString(_info.listen_answer);
            return info;
        }

        /// <summary>
        /// Converts the result the same way as GetSubQuestionInfo, but asks the native side for the
        /// sub-question by its no value instead of its position.
        /// </summary>
        public DradarelSubQuestionInfo GetSubQuestionInfoByNo(int no)
        {
            DradarelInnerSubQuestionInfo _info;
            QuestionGetSubQuestionInfoByNo(BasePtr, no, out _info);
            DradarelSubQuestionInfo info;
            info.guid = DradarelStringConverter.Utf8BytesToUnicodeString(_info.guid);
            info.no = _info.no;
            info.objective_answer = _info.objective_answer;
            info.type = (QuestionType)_info.type;
            info.listen_answer = DradarelStringConverter.Utf8BytesToUnicodeString(_info.listen_answer);
            return info;
        }

        /// <summary>
        /// The native int is cast directly, so a number with no QuestionType name still produces a
        /// value, and that value matches none of the checks below.
        /// </summary>
        public QuestionType Type() {
            int type = QuestionQuestionType(BasePtr);
            return (QuestionType)type;
        }

        /// <summary>
        /// Checks each sub-question rather than Type(). It returns true at the first Subjective,
        /// Survey or Listen sub-question, and false when none match or the count is zero or less.
        /// Each pass makes one native call through GetSubQuestionInfo.
        /// </summary>
        public bool HasWhiteboard()
        {
            int count = GetSubQuestionCount();
            for (int i = 0; i < count; i++) {
                DradarelSubQuestionInfo q_info = GetSubQuestionInfo(i);
                if (q_info.type == QuestionType.Subjective
                    || q_info.type == QuestionType.Survey
                    || q_info.type == QuestionType.Listen)
                { return true; }
            }

            return false;
        }

        /// <summary>
        /// Returns false for Survey, SingleVote and MultipleVote; every other value, including one
        /// with no enum name, gives true.
        /// </summary>
        public bool IsShowCorrectAnswer()
        {
            QuestionType type = Type();
            if (type == QuestionType.Survey || type == QuestionType.SingleVote || type == QuestionType.MultipleVote)
            {
                return false;
            }
            return true;
        }

        public string CreateTime()
        {
            // Read as ANSI and returned exactly as the native side formats it; it is not parsed.
            IntPtr sptr = QuestionCreateTime(BasePtr);
            string s = Marshal.PtrToStringAnsi(sptr);
            return s;
        }

        /// <summary>
        /// Judges by the question's own Type(), while HasWhiteboard checks the same three types on
        /// sub-questions. Subjective, Survey and Listen give false, and anything else gives true.
        /// </summary>
        public bool IsObjective()
        {
            bool isObjective = true;
            QuestionType type = Type();
            if (type == QuestionType.Subjective
                || type == QuestionType.Survey
                || type == QuestionType.Listen)
            { isObjective = false; }
            return isObjective;
        }

        // 判断当前题目类型是否可以在客户端显示
        public bool IsAppQuestionType()
        {
            bool isAppType = false;

            QuestionType type = Type();

            // Six types are accepted and Listen is not among them, so a Listen question, or any
            // unlisted value, gives false.
            if (type == QuestionType.Subjective
                || type == QuestionType.Survey
                || type == QuestionType.SingleChoice
                || type == QuestionType.MultipleChoice
                || type == QuestionType.SingleVote
                || type == QuestionType.MultipleVote) {
                isAppType = true;
            }

            return isAppType;
        }

        /// <summary>
        /// Asks the native side for render type 1 and wraps a non-blank result in brackets, so
        /// {"a":1} becomes [{"a":1}]. A null, empty or whitespace result is returned unchanged.
        /// </summary>
        public string GetRenderJson() {
            IntPtr ptr = QuestionGetRenderJson(BasePtr,1);
            string json = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);

            if (!String.IsNullOrWhiteSpace(json)) {
                json = string.Format("[{0}]", json);
            }
            return json;
        }
    }
}
