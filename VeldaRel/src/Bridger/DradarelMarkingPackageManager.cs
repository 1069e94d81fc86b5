/*
 * Wraps a native marking-package manager handle, held in the inherited BasePtr, and exposes one
 * lazily created shared instance. The constructor gets the handle from DradarelKernel.dll and then
 * runs Init and Clean, so a new object is set up before anything else uses it. Every later query
 * or change passes BasePtr to an fc_course_question.dll export. Each of these either returns the
 * native int code or wraps a returned item pointer. Instance builds the shared object on first
 * use, and FinalRelease disposes it and clears the static field, so the next Instance call creates
 * a fresh native handle.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.Const;

namespace VeldaRel.Bridger
{
    public class DradarelMarkingPackageManager : DradarelRef, IDisposable
    {
        /// <summary>
        /// Shared instance used by Instance; null means none has been built yet or FinalRelease has
        /// cleared it.
        /// </summary>
        private static DradarelMarkingPackageManager _manager = null;
        /// <summary>
        /// Lets Dispose(bool) run Release only once, even if Dispose is called repeatedly.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// DradarelKernel.dll creates and releases the handle; every other call goes to
        /// fc_course_question.dll with that handle.
        /// </summary>
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int DradarelCreateMarkingPackageManager(ref IntPtr ptr);
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int DradarelReleaseMarkingPackageManager(ref IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int MarkingPackageManagerInit(IntPtr ptr, IntPtr path, int maxCount);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int MarkingPackageManagerItemCount(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr MarkingPackageManagerItem(IntPtr ptr, int index);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr MarkingPackageManagerFind(IntPtr ptr, IntPtr guid);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr MarkingPackageManagerCreateItem(IntPtr ptr, IntPtr guid);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr MarkingPackageManagerCreateItemFromZip(IntPtr ptr,IntPtr fileName, [MarshalAs(UnmanagedType.I1)] bool newGuid);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int MarkingPackageManagerAppend(IntPtr ptr, IntPtr item);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int MarkingPackageManagerRemove(IntPtr ptr, IntPtr item);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int MarkingPackageManagerRemoveAll(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int MarkingPackageManagerClean(IntPtr ptr);

        public static DradarelMarkingPackageManager Instance()
        {
            // The null-coalescing assignment constructs the manager only while _manager is null,
            // taking the path and item cap from site constants; every later call returns that same
            // object.
            var manager = _manager ?? (_manager =
                new DradarelMarkingPackageManager(SitePathConst.MarkingPackageManagerPath, SiteConst.MarkingPackageMaxCount));
            return manager;
        }

        public static void FinalRelease()
        {
            if (_manager != null)
            {
                _manager.Dispose();
                // Clearing the field after disposing means a later Instance call creates a new
                // manager instead of returning one whose handle is gone.
                _manager = null;
            }
        } 

        public DradarelMarkingPackageManager(string path, int maxCount)
        {
            // The native call writes the new handle into the inherited BasePtr through ref, and
            // Init and Clean below both pass that field.
            DradarelCreateMarkingPackageManager(ref BasePtr);
            Init(path, maxCount);
            // Clean runs right after Init on every construction; the constructor discards the
            // return codes of all three native calls.
            Clean();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                // Free other state (managed objects).
            }
            // Free your own state (unmanaged objects).
            Release();
            _disposed = true;
        }

        private void Release()
        {
            if (BasePtr != IntPtr.Zero)
            {
                // BasePtr is zeroed after the native release, so another call to Release skips the
                // native call.
                DradarelReleaseMarkingPackageManager(ref BasePtr);
                BasePtr = IntPtr.Zero;
            }
        }

        public int Init(string path, int maxCount)
        {
            // The path goes to native code as an unmanaged ANSI string copy, while guids in Find
            // and CreateItem go through String2Utf8PtrConverter as UTF-8.
            var ptr = Marshal.StringToHGlobalAnsi(path);
            var ret = MarkingPackageManagerInit(BasePtr, ptr, maxCount);
            return ret;
        }

        public int ItemCount()
        {
            var ret = MarkingPackageManagerItemCount(BasePtr);
            return ret;
        }

        public DradarelMarkingPackage Item(int index)
        {
            var ptr = MarkingPackageManagerItem(BasePtr, index);
            // A zero pointer becomes null; otherwise the pointer is wrapped with true, as in Find,
            // whereas CreateItem and CreateItemFromZip pass false.
            var ret = ptr == IntPtr.Zero ? null : new DradarelMarkingPackage(ptr, true);
            return ret;
        }

        public DradarelMarkingPackage Find(string guid)
        {
            var guidConvert = new String2Utf8PtrConverter(guid);
            var ptr = MarkingPackageManagerFind(BasePtr, guidConvert.Ptr());
            var ret = ptr == IntPtr.Zero ? null : new DradarelMarkingPackage(ptr, true);
            return ret;
        }

        public DradarelMarkingPackage CreateItem(string guid)
        {
            var guidConvert = new String2Utf8PtrConverter(guid);
            var ptr = MarkingPackageManagerCreateItem(BasePtr,guidConvert.Ptr());
            var ret = ptr == IntPtr.Zero ? null : new DradarelMarkingPackage(ptr, false);
            return ret;
        }

        public DradarelMarkingPackage CreateItemFromZip(string fileName,bool newGuid)
        {
            var ptr = Marshal.StringToHGlobalAnsi(fileName);
            // newGuid is marshalled as a one-byte bool because of the I1 attribute on the import.
            var ptrRet = MarkingPackageManagerCreateItemFromZip(BasePtr, ptr, newGuid);
            var ret = ptrRet == IntPtr.Zero ? null : new DradarelMarkingPackage(ptrRet, false);
            return ret;
        }

        public int Append(DradarelMarkingPackage item)
        {
            // item.Ptr() is called on the argument, so a null item throws before the native call.
            var ret = MarkingPackageManagerAppend(BasePtr,item.Ptr());
            return ret;
        }

        public int Remove(DradarelMarkingPackage item)
        {
            var ret = MarkingPackageManagerRemove(BasePtr, item.Ptr());
            return ret;
        }

        public int RemoveAll()
        {
            var ret = MarkingPackageManagerRemoveAll(BasePtr);
            return ret;
        }

        public int Clean()
        {
            var ret = MarkingPackageManagerClean(BasePtr);
            return ret;
        }
    }
}
