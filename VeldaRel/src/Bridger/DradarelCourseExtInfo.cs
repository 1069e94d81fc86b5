/*
 * Wraps a native course extension-info container, an ordered list of items that it can create,
 * fetch by index, append, remove and reorder. It sits on top of the directory-item base, which
 * manages the native reference. Each list method passes BasePtr to one native function and returns
 * that function's integer result or a new item wrapper.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    public class DradarelCourseExtInfo : DradarelDirectoryItem
    {
        #region interface
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExtInfoCount(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CourseExtInfoCreateItem(IntPtr ptr, DradarelCourseExtItemType type);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CourseExtInfoItem(IntPtr ptr, int index);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExtInfoAppend(IntPtr ptr, IntPtr item);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExtInfoRemove(IntPtr ptr, int index);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExtInfoRemoveAll(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExtInfoMoveByIndex(IntPtr ptr, int from, int to);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExtInfoMoveByItem(IntPtr ptr, IntPtr item, int to);
        #endregion

        /// <summary>
        /// addRef defaults to false, so by default the wrapper adopts the pointer without adding a
        /// reference but still releases it on dispose.
        /// </summary>
        public DradarelCourseExtInfo(IntPtr ptr, bool addRef = false)
            : base(ptr, addRef) { }
        ~DradarelCourseExtInfo()
        {
            // The base finalizer runs after this one and calls Dispose(false) again; the base
            // _disposed flag turns that second call into a no-op.
            Dispose(false);
        }

        public int Count()
        {
            int ret = CourseExtInfoCount(BasePtr);
            return ret;
        }
        public DradarelCourseExtItemInfo CreateItem(DradarelCourseExtItemType type)
        {
            IntPtr itemPtr = CourseExtInfoCreateItem(BasePtr, type);
            // Wrapped with addRef false, unlike Item, so the wrapper adds no reference of its own
            // but still releases one when disposed.
            DradarelCourseExtItemInfo item = new DradarelCourseExtItemInfo((itemPtr), false);
            return item;
        }

        public DradarelCourseExtItemInfo Item(int index)
        {
            // A zero pointer still produces a wrapper here, unlike DradarelClass.Students, which
            // returns null.
            IntPtr itemPtr = CourseExtInfoItem(BasePtr, index);
            DradarelCourseExtItemInfo item = new DradarelCourseExtItemInfo((itemPtr), true);
            return item;
        }

        public int Append(DradarelCourseExtItemInfo item)
        {
            // A null item is passed to the native call as a zero pointer rather than causing a
            // throw; MoveByItem handles null the same way.
            IntPtr itemPtr = item == null ? IntPtr.Zero : item.Ptr();
            var ret = CourseExtInfoAppend(BasePtr, itemPtr);
            return ret;
        }

        public int Remove(int index)
        {
            int ret = CourseExtInfoRemove(BasePtr, index);
            return ret;
        }

        public int RemoveAll()
        {
            int ret = CourseExtInfoRemoveAll(BasePtr);
            return ret;
        }

        /// <summary>
        /// Both indexes go to the native call unchecked, and its result code is returned as it is.
        /// </summary>
        public int MoveByIndex(int from, int to)
        {
            int ret = CourseExtInfoMoveByIndex(BasePtr, from, to);
            return ret;
        }

        public int MoveByItem(DradarelCourseExtItemInfo item, int to)
        {
            IntPtr itemPtr = item == null ? IntPtr.Zero : item.Ptr();
            int ret = CourseExtInfoMoveByItem(BasePtr, itemPtr, to);
            return ret;
        }
    }
}
