/*
 * Wraps a native answer-package manager and forwards the collection operations to
 * fc_course_question.dll with BasePtr as the first argument. The manager is either created through
 * DradarelKernel.dll or adopted from an existing pointer. The creating constructor runs create,
 * Init and Clean in that order, so a new manager has its path and item limit set before it is
 * cleaned. Item and Find wrap the packages they return with addRef true, while CreateItem and
 * CreateItemFromZip wrap without adding a reference. Each of these four returns null when the
 * native call yields a null pointer. Dispose and the finalizer share one guarded release path.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Log;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Supports two ownership modes. A manager created here is freed through
    /// DradarelReleaseAnswerPackageManager. A wrapped existing pointer goes through the reference
    /// Release.
    /// </summary>
    public class DradarelAnswerPackageManager : DradarelRef, IDisposable
    {

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DradarelCreateAnswerPackageManager")]
        protected static extern int DradarelCreateAnswerPackageManager(ref IntPtr ptr);

        /// <summary>
        /// The pointer is passed by reference, so the native side can write to the caller's
        /// variable; Release still zeroes BasePtr itself afterwards.
        /// </summary>
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DradarelReleaseAnswerPackageManager")]
        protected static extern int DradarelReleaseAnswerPackageManager(ref IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageManagerInit")]
        protected static extern int AnswerPackageManagerInit(IntPtr ptr, IntPtr path, int maxCount);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageManagerItemCount")]
        protected static extern int AnswerPackageManagerItemCount(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageManagerItem")]
        protected static extern IntPtr AnswerPackageManagerItem(IntPtr ptr, int index);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageManagerFind")]
        protected static extern IntPtr AnswerPackageManagerFind(IntPtr ptr, IntPtr guid);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageManagerCreateItem")]
        protected static extern IntPtr AnswerPackageManagerCreateItem(IntPtr ptr, IntPtr guid);

        /// <summary>
        /// newGuid is marshalled as a one-byte bool to match the native parameter.
        /// </summary>
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageManagerCreateItemFromZip")]
        protected static extern IntPtr AnswerPackageManagerCreateItemFromZip(IntPtr ptr, IntPtr fileName, [MarshalAs(UnmanagedType.I1)] bool newGuid);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageManagerAppend")]
        protected static extern int AnswerPackageManagerAppend(IntPtr ptr, IntPtr item);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageManagerRemove")]
        protected static extern int AnswerPackageManagerRemove(IntPtr ptr, IntPtr item);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageManagerRemoveAll")]
        protected static extern int AnswerPackageManagerRemoveAll(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageManagerClean")]
        protected static extern int AnswerPackageManagerClean(IntPtr ptr);

        /// <summary>
        /// Set by the constructor that ran and never changed afterwards; Release uses it to choose
        /// between the kernel release function and the reference Release.
        /// </summary>
        private readonly bool _isCreate;
        /// <summary>
        /// Lets Dispose(bool) run Release at most once, whether it is reached from Dispose or from
        /// the finalizer.
        /// </summary>
        private bool _disposed;

        public DradarelAnswerPackageManager(string path, int maxCount) {
            _isCreate = true;
            // The native create call writes the new handle into BasePtr through ref before Init
            // and Clean use it; its int result is discarded.
            DradarelCreateAnswerPackageManager(ref BasePtr);
            Init(path, maxCount);
            Clean();
        }

        /// <summary>
        /// With addRef true and a non-zero pointer, the wrapper takes its own reference, which
        /// Release later gives back. A zero pointer is stored, but it is never AddRef'd or
        /// released.
        /// </summary>
        public DradarelAnswerPackageManager(IntPtr ptr, bool addRef) {
            BasePtr = ptr;
            _isCreate = false;
            if (addRef && ptr != IntPtr.Zero) {
                AddRef(BasePtr);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Skips finalization after an explicit dispose; the finalizer would otherwise find
            // _disposed already set and do nothing.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
            }
            // Release runs whether or not disposing is true, because the handle is unmanaged and
            // is freed on both the explicit and the finalizer path.
            Release();
            _disposed = true;
        }

        private void Release()
        {
            // A zero handle, either an adopted null pointer or one already released, skips both
            // release functions.
            if (BasePtr == IntPtr.Zero) return;
            if (_isCreate) {
                DradarelReleaseAnswerPackageManager(ref BasePtr);
            } else {
                Release(BasePtr);
            }
            // Zeroing BasePtr here means any later Release returns at the zero check.
            BasePtr = IntPtr.Zero;
        }

        ~DradarelAnswerPackageManager() {
            Dispose(false);
        }

        /// <summary>
        /// The path is marshalled as ANSI; maxCount and the native result code pass through
        /// unchanged.
        /// </summary>
        public int Init(string path, int maxCount) {
            IntPtr ptrPath = Marshal.StringToHGlobalAnsi(path);
            int res = AnswerPackageManagerInit(BasePtr, ptrPath, maxCount);
            return res;
        }

        public int ItemCount() {
            int count = AnswerPackageManagerItemCount(BasePtr);
            return count;
        }

        /// <summary>
        /// A null native pointer gives a null result. Otherwise the package is wrapped with addRef
        /// true, so disposing it gives back only the reference taken here.
        /// </summary>
        public DradarelAnswerPackage Item(int index) {
            IntPtr ptr = AnswerPackageManagerItem(BasePtr, index);
            DradarelAnswerPackage item = (ptr == IntPtr.Zero) ? null : new DradarelAnswerPackage(ptr, true);
            return item;
        }

        public DradarelAnswerPackage Find(string guid) {
            // The guid is passed as UTF-8, while the file paths in this class use ANSI.
            String2Utf8PtrConverter p = new String2Utf8PtrConverter(guid);
            IntPtr ptr = AnswerPackageManagerFind(BasePtr, p.Ptr());
            DradarelAnswerPackage item = (ptr == IntPtr.Zero) ? null : new DradarelAnswerPackage(ptr, true);
            return item;
        }

        public DradarelAnswerPackage CreateItem(string guid) {
            String2Utf8PtrConverter p = new String2Utf8PtrConverter(guid);
            IntPtr ptr = AnswerPackageManagerCreateItem(BasePtr, p.Ptr());
            // Unlike Find, the handle is wrapped with addRef left false, so the wrapper takes no
            // extra reference on what the create call returns.
            DradarelAnswerPackage item = (ptr == IntPtr.Zero) ? null : new DradarelAnswerPackage(ptr);
            return item;
        }

        public DradarelAnswerPackage CreateItemFromZip(string fileName, bool newGuid) {
            IntPtr ptrFileName = Marshal.StringToHGlobalAnsi(fileName);
            IntPtr ptr = AnswerPackageManagerCreateItemFromZip(BasePtr, ptrFileName, newGuid);
            // Same null handling and the same addRef false wrapping as CreateItem; the zip file
            // name goes in as ANSI.
            DradarelAnswerPackage item = (ptr == IntPtr.Zero) ? null : new DradarelAnswerPackage(ptr);
            return item;
        }

        public int Append(DradarelAnswerPackage item) {
            // item must not be null, since Ptr() is called on it directly before the native call.
            int res = AnswerPackageManagerAppend(BasePtr, item.Ptr());
            return res;
        }

        public int Remove(DradarelAnswerPackage item) {
            int res = AnswerPackageManagerRemove(BasePtr, item.Ptr());
            return res;
        }

        public int RemoveAll() {
            int res = AnswerPackageManagerRemoveAll(BasePtr);
            return res;
        }

        /// <summary>
        /// Also called once by the creating constructor, right after Init.
        /// </summary>
        public int Clean() {
            int res = AnswerPackageManagerClean(BasePtr);
            return res;
        }
        
    }

}
