/*
 * Wraps a native, reference-counted collection of questions and forwards each operation to an
 * exported function along with BasePtr. Question pointers that come back are wrapped in
 * DradarelQuestion. The addRef argument depends on whether the call lends an element the
 * collection still holds or hands over a new one. Strings cross the boundary as UTF-8, either
 * through a temporary pointer for lookups or as byte arrays inside DradarelInnerQuestionBaseInfo
 * for the cloud-info calls. The native reference is dropped once, by Dispose or by the finalizer,
 * and BasePtr is zero afterwards.
 */
using System;
using System.Runtime.InteropServices;


namespace VeldaRel.Bridger
{
    public class DradarelQuestions : VeldaRel.Bridger.Common.DradarelRef, IDisposable
    {
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionsVersion(IntPtr questions);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionCount(IntPtr questions);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr GetQuestion(IntPtr questions, int index);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr CreateQuestion(IntPtr questions);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int AppendQuestion(IntPtr questions, IntPtr question);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int RemoveQuestion(IntPtr questions, IntPtr question);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int RemoveAtQuestion(IntPtr questions, int index);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int SaveQuestions(IntPtr questions);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr QuestionsFind(IntPtr questions, IntPtr guidPtr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionsRemoveAll(IntPtr questions);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionsMoveByIndex(IntPtr questions, int from, int to);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionsAppendFromCloud(IntPtr questions, ref DradarelInnerQuestionBaseInfo info);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void QuestionsQuestionBaseInfo(IntPtr questions, int index, out DradarelInnerQuestionBaseInfo info);

        private bool _disposed = false;

        /// <summary>
        /// With addRef true the wrapper takes its own reference to a borrowed pointer, and a zero
        /// pointer is stored without AddRef. With addRef false it takes over the reference the
        /// caller already holds. Either way Release later drops one reference.
        /// </summary>
        public DradarelQuestions(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;
            if(addRef && BasePtr != IntPtr.Zero)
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
        /// Both Dispose() and the finalizer end here, so the native reference is released on either
        /// path, and _disposed stops a second call from releasing it again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
            }
            Release();
            _disposed = true;
        }

        // 释放当前
        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            Common.DradarelRef.Release(BasePtr);
            // Zeroing after the release makes any later Release call return at its first check.
            BasePtr = IntPtr.Zero;
        }

        ~DradarelQuestions()
        {
            Dispose(false);
        }

        public int Version()
        {
            int ret = QuestionsVersion(BasePtr);
            return ret;
        }

        public int Count()
        {
            int ret = QuestionCount(BasePtr);
            return ret;
        }

        public DradarelQuestion GetQuestion(int index)
        {
            IntPtr ptr = GetQuestion(BasePtr, index);
            // The element still belongs to the collection, so the wrapper adds its own reference
            // and releasing it later does not take the collection's. A zero pointer gives null.
            return ptr == IntPtr.Zero ? null : new DradarelQuestion(ptr, true);
        }

        public DradarelQuestion CreateQuestion()
        {
            IntPtr ptr = CreateQuestion(BasePtr);
            // The new question is wrapped with addRef false, taking over the reference that
            // CreateQuestion returned, and a zero pointer gives null.
            return ptr == IntPtr.Zero ? null : new DradarelQuestion(ptr, false);
        }

        public int Append(DradarelQuestion question)
        {
            // A null wrapper, or one whose pointer is zero, returns -1 without reaching native
            // code, and RemoveQuestion applies the same rule.
            if(question == null || question.Ptr() == IntPtr.Zero)
            {
                return -1;
            }

            int ret = AppendQuestion(BasePtr, question.Ptr());
            return ret;
        }

        public int RemoveQuestion(DradarelQuestion question)
        {
            if (question == null || question.Ptr() == IntPtr.Zero)
            {
                return -1;
            }

            int ret = RemoveQuestion(BasePtr, question.Ptr());
            return ret;
        }

        public int Remove(string guid)
        {
            // Removal by guid goes through Find, so the lookup and the removal are two separate
            // native calls.
            var question = Find(guid);
            if (question == null)
            {
                // When no question matches, this returns 0, not the -1 that RemoveQuestion returns
                // for a missing argument.
                return 0;
            }

            int ret = RemoveQuestion(BasePtr, question.Ptr());
            return ret;
        }

        public int RemoveAt(int index)
        {
            int ret = RemoveAtQuestion(BasePtr, index);
            return ret;
        }

        public int SaveQuestions()
        {
            int ret = SaveQuestions(BasePtr);
            return ret;
        }

        public DradarelQuestion Find(string guid)
        {
            // The guid is converted to a UTF-8 buffer whose pointer is passed to the native
            // lookup. A match is wrapped with addRef true because it still belongs to the
            // collection, and no match gives null.
            var ptr1 = new Common.String2Utf8PtrConverter(guid);
            var ptr = QuestionsFind(BasePtr, ptr1.Ptr());
            DradarelQuestion question = ptr == IntPtr.Zero ? null : new DradarelQuestion(ptr, true);
            return question;
        }

        public int RemoveAll()
        {
            int ret = QuestionsRemoveAll(BasePtr);
            return ret;
        }

        public int MoveByIndex(int from, int to)
        {
            int ret = QuestionsMoveByIndex(BasePtr, from, to);
            return ret;
        }

        public int AppendFromCloud(DradarelQuestionBaseInfo info)
        {   
            DradarelInnerQuestionBaseInfo nativeInfo;
            // Guid and CreateTime become UTF-8 byte arrays, with 260 passed as the length to
            // UnicodeStringToUtf8Bytes. Id and Version are copied as they are, and the struct is
            // then passed to native code by reference.
            nativeInfo.guid = Common.DradarelStringConverter.UnicodeStringToUtf8Bytes(info.Guid, 260);
            nativeInfo.id = info.Id;
            nativeInfo.version = info.Version;
            nativeInfo.create_time = Common.DradarelStringConverter.UnicodeStringToUtf8Bytes(info.CreateTime, 260);

            int ret = QuestionsAppendFromCloud(BasePtr, ref nativeInfo);
            return ret;
        }

        public DradarelQuestionBaseInfo QuestionBaseInfo(int index)
        {
            DradarelInnerQuestionBaseInfo nativeInfo;
            // The native call fills nativeInfo through the out parameter and returns nothing, so
            // no status is available here. The UTF-8 byte fields are then decoded back into .NET
            // strings.
            QuestionsQuestionBaseInfo( BasePtr, index, out nativeInfo);
            DradarelQuestionBaseInfo info;
            info.Guid = Common.DradarelStringConverter.Utf8BytesToUnicodeString(nativeInfo.guid);
            info.Id = nativeInfo.id;
            info.Version = nativeInfo.version;
            info.CreateTime = Common.DradarelStringConverter.Utf8BytesToUnicodeString(nativeInfo.create_time);
            return info;
        }
    }
}
