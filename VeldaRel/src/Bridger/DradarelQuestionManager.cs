/*
 * Wraps a native question manager from fc_course_question.dll and the questions it holds. One
 * constructor creates the manager natively, registers four callbacks, creates the storage folder,
 * initializes the manager with a path and maximum count, then cleans it; the other constructor
 * adopts an existing pointer. The native side reports appends, removals, remove-all and reordering
 * through those callbacks, and each one is raised as a .NET event. Lookup and create methods
 * return DradarelQuestion wrappers for the caller to dispose; wrappers for existing questions add
 * a reference, and wrappers for new ones do not.
 */
using VeldaRel.Bridger.Common;
using VeldaRel.Log;
using System;
using System.IO;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Course;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Shares the DradarelRef base with DradarelQuestion, and gets BasePtr, Ptr(), AddRef and
    /// Release from it.
    /// </summary>
    public class DradarelQuestionManager : DradarelRef, IDisposable
    {
        bool _disposed = false;

        /// <summary>
        /// Records which constructor ran and picks the release call used in Release: true means
        /// this object created the manager, false means it only holds a reference to it.
        /// </summary>
        bool _isCreate;
        /// <summary>
        /// Keeps the callback struct alive for the manager's lifetime, so the garbage collector
        /// cannot collect the delegates inside while native code may still call them.
        /// </summary>
        DradarelQuestionMangerEvent _event;

        #region 操作类
        /// <summary>
        /// The new manager pointer is written back through ref, and the event struct carries the
        /// four callback delegates.
        /// </summary>
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int CreateQuestionManager(ref IntPtr manager, DradarelQuestionMangerEvent sender);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int ReleaseQuestionManager(ref IntPtr manager);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int InitQuestionManager(IntPtr manager, IntPtr path, int maxCount);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr FindQuestion(IntPtr manager, IntPtr guid);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr CreateQuestionFromZip(IntPtr manager, IntPtr zipFile);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionManagerClean(IntPtr manager);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionManagerRemoveAll(IntPtr manager);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionManagerCount(IntPtr manager);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr QuestionManagerQuestion(IntPtr manager, int index);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr QuestionManagerCreateQuestion(IntPtr manager, IntPtr guid);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionManagerAppend(IntPtr manager, IntPtr question);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int QuestionManagerRemove(IntPtr manager, IntPtr question);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionManagerSearch(IntPtr manager, IntPtr searchedManager, IntPtr like);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QuestionManagerSetAssociateQuestionManager(IntPtr manager, IntPtr associateManager);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr QuestionManagerMoveQuestionFromAssociateQuestionManager(IntPtr manager, IntPtr guidPtr);

        #endregion


        public delegate void QuestionAppendedEventHandle(DradarelQuestion question);
        public event QuestionAppendedEventHandle QuestionAppended;
        protected virtual void OnQuestionAppended(DradarelQuestion question)
        {
            var handle = QuestionAppended;
            if (handle != null)
            {
                handle.Invoke(question);
            }
        }
        /// <summary>
        /// Native code calls this for an appended question. The wrapper adds its own reference and
        /// the manager never disposes it, so a handler may Dispose it; otherwise its finalizer
        /// releases it.
        /// </summary>
        public void QuestionAppendedCallback(IntPtr ptr)
        {
            OnQuestionAppended(new DradarelQuestion(ptr, true));
        }

        public delegate void QuestionRemovedEventHandle(DradarelQuestion question);
        public event QuestionRemovedEventHandle QuestionRemoved;
        protected virtual void OnQuestionRemoved(DradarelQuestion question)
        {
            var handle = QuestionRemoved;
            if (handle != null)
            {
                handle.Invoke(question);
            }
        }
        /// <summary>
        /// Handles a removed question with the same reference rules as QuestionAppendedCallback.
        /// </summary>
        public void QuestionRemovedCallback(IntPtr ptr)
        {
            OnQuestionRemoved(new DradarelQuestion(ptr, true));
        }

        public event AllQuestionRemovedEventHandle AllQuestionRemoved;
        protected virtual void OnAllQuestionRemoved()
        {
            var handle = AllQuestionRemoved;
            if (handle != null)
            {
                handle.Invoke();
            }
        }
        /// <summary>
        /// Takes no arguments, so subscribers learn only that everything was removed, not which
        /// questions.
        /// </summary>
        public void AllQuestionRemovedCallback()
        {
            OnAllQuestionRemoved();
        }


        public event SequenceChangedEventHandle SequenceChanged;
        protected virtual void OnSequenceChanged()
        {
            var handle = SequenceChanged;
            if (handle != null)
            {
                handle.Invoke();
            }
        }

        /// <summary>
        /// Forwards the native reorder notification to SequenceChanged subscribers.
        /// </summary>
        public void SequenceChangedCallback() {
            OnSequenceChanged();
        }
        
        /// <summary>
        /// Create catches and logs its own exceptions, so BasePtr can still be zero after this
        /// constructor runs, and the log line then shows 0.
        /// </summary>
        public DradarelQuestionManager(String path, int maxCount)
        {
            _isCreate = true;
            Create(path, maxCount);
            LogHelper.Write("Create DradarelCreateQuestionManager:"+ BasePtr.ToString());
        }

        /// <summary>
        /// Adopts an existing manager without owning it, so disposal calls Release; that call
        /// balances the AddRef made here when addRef is true.
        /// </summary>
        public DradarelQuestionManager(IntPtr ptr, bool addRef = false)
        {
            _isCreate = false;
            BasePtr = ptr;
            if (addRef && ptr!=IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
            LogHelper.Write(String.Format("DradarelQuestionManager:{0},addRef:{1}", BasePtr, addRef));
        }

        ~DradarelQuestionManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _disposed is set even when it is already true, so repeated Dispose calls and the
        /// finalizer after Dispose skip Release.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    //Free other state (managed objects).
                }

                Release();
            }
            _disposed = true;
        }

        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;

            // A created manager is freed through ReleaseQuestionManager, which receives BasePtr by
            // ref; an adopted one is released as a plain reference.
            if (_isCreate)
            {
                LogHelper.Write("DradarelRelaseQuestionManager:" + BasePtr.ToString());
                ReleaseQuestionManager(ref BasePtr);
            }
            else {
                LogHelper.Write("Relase Ref DradarelQuestionManager:" + BasePtr.ToString());
                Release(BasePtr);
            }
            // Zeroing BasePtr stops a second release of the same pointer.
            BasePtr = IntPtr.Zero;
        }

        /// <summary>
        /// The order is required: the native manager must exist before Init and Clean use BasePtr.
        /// Any exception, including one from creating the folder, is logged and swallowed, which
        /// can leave the object only partly set up.
        /// </summary>
        private void Create(String path, int maxCount)
        {
            try
            {
                _event = new DradarelQuestionMangerEvent
                {
                    QuestionAppendedCallback = new Bridger.QuestionAppendedEventHandle(QuestionAppendedCallback),
                    QuestionRemovedCallback = new Bridger.QuestionRemovedEventHandle(QuestionRemovedCallback),
                    AllQuestionRemovedCallback = new AllQuestionRemovedEventHandle(AllQuestionRemovedCallback),
                    SequenceChanged = new SequenceChangedEventHandle(SequenceChangedCallback)
                };
                CreateQuestionManager(ref BasePtr, _event);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                Init(path, maxCount);

                Clean();
            }
            catch (Exception e) {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Creates the folder if it is missing, so Init also works when called on its own. It then
        /// passes the path as ANSI together with maxCount and returns the native status.
        /// </summary>
        public int Init([In, MarshalAs(UnmanagedType.LPStr)]String path, int maxCount)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            IntPtr pathPtr = Marshal.StringToHGlobalAnsi(path);
            int ret = InitQuestionManager(BasePtr, pathPtr, maxCount);
            return ret;
        }

        /// <summary>
        /// The guid is sent as UTF-8. A zero result gives null; otherwise the result is a wrapper
        /// holding its own added reference.
        /// </summary>
        public DradarelQuestion Find([In, MarshalAs(UnmanagedType.LPStr)]String guid)
        {
            String2Utf8PtrConverter guidPtr = new String2Utf8PtrConverter(guid);
            IntPtr questionPtr = FindQuestion(BasePtr, guidPtr.Ptr());

            return (questionPtr == IntPtr.Zero) ? null : new DradarelQuestion(questionPtr, true);
        }

        /// <summary>
        /// The zip path is sent as ANSI, and the result is wrapped without AddRef, so disposing the
        /// wrapper makes the only Release call for that pointer.
        /// </summary>
        public DradarelQuestion CreateQuestionFromZip([In, MarshalAs(UnmanagedType.LPStr) ]String zipFile)
        {
            IntPtr zipFilePtr = Marshal.StringToHGlobalAnsi(zipFile);
            IntPtr questionPtr = CreateQuestionFromZip(BasePtr, zipFilePtr);
            return (questionPtr == IntPtr.Zero) ? null : new DradarelQuestion(questionPtr, false);
        }

        public int Clean()
        {
            int ret = QuestionManagerClean(BasePtr);
            return ret;
        }

        public int RemoveAll()
        {
            int ret = QuestionManagerRemoveAll(BasePtr);
            return ret;
        }

        public int Count()
        {
            int ret = QuestionManagerCount(BasePtr);
            return ret;
        }

        /// <summary>
        /// A zero pointer gives null; otherwise the wrapper adds a reference, just as Find does.
        /// </summary>
        public DradarelQuestion Question(int index)
        {
            IntPtr questionPtr = QuestionManagerQuestion(BasePtr, index);
            DradarelQuestion question = (questionPtr == IntPtr.Zero) ? null : new DradarelQuestion(questionPtr, true);
            return question;
        }

        /// <summary>
        /// A null guid lets the engine give the new question one.
        /// </summary>
        public DradarelQuestion CreateQuestion(String guid = null)
        {
            // As in CreateQuestionFromZip, the new question is wrapped without AddRef.
            String2Utf8PtrConverter guidPtr = new String2Utf8PtrConverter(guid);
            IntPtr questionPtr = QuestionManagerCreateQuestion(BasePtr, guidPtr.Ptr());
            DradarelQuestion question = (questionPtr == IntPtr.Zero) ? null : new DradarelQuestion(questionPtr, false);
            return question;
        }

        /// <summary>
        /// question must not be null, because Ptr() is called on it; the int result is the native
        /// status.
        /// </summary>
        public int Append(DradarelQuestion question)
        {
            int ret = QuestionManagerAppend(BasePtr, question.Ptr());
            return ret;
        }

        public int Remove(DradarelQuestion question)
        {
            int ret = QuestionManagerRemove(BasePtr, question.Ptr());
            return ret;
        }

        /// <summary>
        /// Passes this manager, searchedManager's pointer and the pattern as UTF-8; searchedManager
        /// must not be null.
        /// </summary>
        public int Search(DradarelQuestionManager searchedManager, String like)
        {
            String2Utf8PtrConverter likePtr = new String2Utf8PtrConverter(like);
            int ret = QuestionManagerSearch(BasePtr, searchedManager.Ptr(), likePtr.Ptr());
            return ret;
        }

        /// <summary>
        /// Links this manager to associateManager natively;
        /// MoveQuestionFromAssociateQuestionManager below works through that link.
        /// </summary>
        public int SetAssociateQuestionManager(DradarelQuestionManager associateManager)
        {
            int ret = QuestionManagerSetAssociateQuestionManager(BasePtr, associateManager.Ptr());
            return ret;
        }

        /// <summary>
        /// The guid is sent as UTF-8. The moved question comes back as a wrapper with an added
        /// reference, or null when the native side returns zero.
        /// </summary>
        public DradarelQuestion MoveQuestionFromAssociateQuestionManager(String guid)
        {
            String2Utf8PtrConverter guidPtr = new String2Utf8PtrConverter(guid);
            IntPtr questionPtr = QuestionManagerMoveQuestionFromAssociateQuestionManager(BasePtr, guidPtr.Ptr());
            DradarelQuestion question = (questionPtr == IntPtr.Zero) ? null : new DradarelQuestion(questionPtr, true);
            return question;
        }
    }
}
