/*
 * Wraps a native course extension-info list as a managed object. Every method passes the native
 * pointer held in BasePtr to an export of fc_course_question.dll and returns either its integer
 * status or a newly wrapped DradarelCourseExtItemInfo. Items go back into the list through their
 * Ptr(). Reference counting and disposal come from DradarelDirectoryItem, which also gives this
 * list its path, guid, save and version operations.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.ExtInfo
{
    public class DradarelCourseExtInfo : DradarelDirectoryItem
    {
        /// <summary>
        /// Every import takes the list's native pointer first. The int results are returned to the
        /// caller unchanged, so the native library defines what they mean.
        /// </summary>
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int CourseExtInfoCount(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr CourseExtInfoCreateItem(IntPtr ptr, DradarelCourseExtItemType type);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr CourseExtInfoItem(IntPtr ptr, int index);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int CourseExtInfoAppend(IntPtr ptr, IntPtr item);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int CourseExtInfoRemove(IntPtr ptr, int index);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int CourseExtInfoRemoveAll(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int CourseExtInfoMoveByIndex(IntPtr ptr, int from, int to);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int CourseExtInfoMoveByItem(IntPtr ptr, IntPtr item, int to);

        /// <summary>
        /// With addRef at its default of false, the wrapper adopts the pointer as given. Passing
        /// true makes the base constructor call AddRef first, as Item does. Either way, disposing
        /// the wrapper calls Release once.
        /// </summary>
        public DradarelCourseExtInfo(IntPtr ptr, bool addRef = false) : base(ptr, addRef)
        {
        }

        /// <summary>
        /// Runs the virtual Dispose(false) from the base class. The base finalizer then calls it a
        /// second time, and the _disposed flag turns that second call into a no-op.
        /// </summary>
        ~DradarelCourseExtInfo()
        {
            Dispose(false);
        }

        public int Count()
        {
            var count = CourseExtInfoCount(BasePtr);
            return count;
        }
        public DradarelCourseExtItemInfo CreateItem(DradarelCourseExtItemType type)
        {
            // The created item is wrapped with addRef false, so the wrapper takes over the pointer
            // as it comes back and releases it when disposed.
            var ptr = CourseExtInfoCreateItem(BasePtr, type);
            var item = new DradarelCourseExtItemInfo(ptr, false);
            return item;
        }

        public DradarelCourseExtItemInfo Item(int index)
        {
            var ptr = CourseExtInfoItem(BasePtr, index);
            // Unlike CreateItem, this passes addRef true, so disposing the returned wrapper
            // releases only the reference it added. A zero result is still wrapped, but the base
            // constructor skips AddRef for zero and Release skips it as well.
            var item = new DradarelCourseExtItemInfo(ptr, true);
            return item;
        }
        public int Append(DradarelCourseExtItemInfo item)
        {
            // A null item becomes IntPtr.Zero instead of throwing, and the result code is left to
            // the native call.
            var itemPtr = item != null ? item.Ptr() : IntPtr.Zero;
            var result = CourseExtInfoAppend(BasePtr, itemPtr);
            return result;
        }
        public int Remove(int index)
        {
            var result = CourseExtInfoRemove(BasePtr, index);
            return result;
        }
        public int RemoveAll()
        {
            var result = CourseExtInfoRemoveAll(BasePtr);
            return result;
        }
        public int MoveByIndex(int from, int to)
        {
            // from and to are forwarded to the native call without any checks here.
            var result = CourseExtInfoMoveByIndex(BasePtr, from, to);
            return result;
        }
        public int MoveByItem(DradarelCourseExtItemInfo item, int to)
        {
            // Same null handling as Append: a null item is passed as IntPtr.Zero.
            var itemPtr = item != null ? item.Ptr() : IntPtr.Zero;
            var result = CourseExtInfoMoveByItem(BasePtr, itemPtr, to);
            return result;
        }
    }
}
