/*
 * Wraps two kinds of native course objects behind P/Invoke calls into fc_course_question.dll and
 * DradarelKernel.dll. DradarelCourseExtItemInfo holds one item pointer in BasePtr and turns each
 * getter and setter into a single native call. Text crosses as UTF-8 through the string
 * converters, except the thumbnail URL, which goes as ANSI. DradarelCourseExtInfoManager creates
 * its native manager, initializes it with a path and count, then cleans it. After that it hands
 * out DradarelCourseExtInfo wrappers for the items it indexes, finds or creates. Both classes
 * release their native pointer once, from Dispose or the finalizer, and clear BasePtr afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Wraps one native extension item pointer kept in BasePtr. Every accessor reads or writes
    /// through that pointer, so after Dispose has zeroed BasePtr the accessors pass IntPtr.Zero to
    /// the native functions.
    /// </summary>
    public class DradarelCourseExtItemInfo : DradarelRef, IDisposable
    {
        /// <summary>
        /// Set after the first disposal pass, so later Dispose calls and the finalizer skip
        /// Release.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Stores ptr as given. AddRef is called only when addRef is true and ptr is non-zero. With
        /// addRef false the wrapper only stores the pointer, yet disposal still passes it to
        /// Release.
        /// </summary>
        public DradarelCourseExtItemInfo(IntPtr ptr,bool addRef=false)
        {
            BasePtr = ptr;
            if (addRef && ptr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }
        /// <summary>
        /// Explicit disposal releases the native pointer now and takes the object off the finalizer
        /// queue, since nothing would be left for the finalizer to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Shared by Dispose and the finalizer. The _disposed check stops a second call from
        /// reaching Release again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if(disposing)
                {

                }
                // Runs on both the explicit and the finalizer path, because the native pointer is
                // the only resource and is not managed by the GC.
                Release();
            }

            _disposed = true;
        }
        /// <summary>
        /// Hands BasePtr to the base Release(IntPtr) and then zeroes it. A zero pointer is never
        /// passed to Release, and a repeated call returns early.
        /// </summary>
        private void Release()
        {
            if (BasePtr == System.IntPtr.Zero)
                return;
            Release(BasePtr);
            BasePtr = System.IntPtr.Zero;
        }
        /// <summary>
        /// Runs only if Dispose was never called, so the native pointer is still released when the
        /// wrapper is collected.
        /// </summary>
        ~DradarelCourseExtItemInfo()
        {
            Dispose(false);
        }

        /// <summary>
        /// No EntryPoint is given, so each extern's method name is also its export name in
        /// fc_course_question.dll and must stay exactly as written.
        /// </summary>
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern DradarelCourseExtItemType ExtItemInfoType(IntPtr ptr);
        /// <summary>
        /// Enum results cross the boundary as their underlying integer, so
        /// DradarelCourseExtItemType must keep the native numbering.
        /// </summary>
        public DradarelCourseExtItemType Type()
        {
            DradarelCourseExtItemType type = ExtItemInfoType(BasePtr);
            return type;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ExtItemInfoName(IntPtr ptr);

        /// <summary>
        /// Reads the UTF-8 text at the returned pointer and converts it to a .NET string. The
        /// pointer is only read here and is not freed.
        /// </summary>
        public string Name()
        {
            IntPtr namePtr = ExtItemInfoName(BasePtr);
            string name = DradarelStringConverter.Utf8IntPtrToUnicodeString(namePtr);
            return name;
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ExtItemInfoSetName(IntPtr ptr, IntPtr name);

        /// <summary>
        /// Converts name to a UTF-8 buffer owned by the String2Utf8PtrConverter and passes that
        /// buffer's pointer to the native setter. The other UTF-8 setters in this class follow the
        /// same pattern.
        /// </summary>
        public void SetName(string name)
        {
            String2Utf8PtrConverter NamePtr = new String2Utf8PtrConverter(name);
            ExtItemInfoSetName(BasePtr, NamePtr.Ptr());
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ExtItemInfoUrl(IntPtr ptr);

        public string Url()
        {
            IntPtr urlPtr = ExtItemInfoUrl(BasePtr);
            string url = DradarelStringConverter.Utf8IntPtrToUnicodeString(urlPtr);
            return url;
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ExtItemInfoSetUrl(IntPtr ptr, IntPtr url);

        public void SetUrl(string url)
        {
            String2Utf8PtrConverter urlPtr = new String2Utf8PtrConverter(url);
            ExtItemInfoSetUrl(BasePtr, urlPtr.Ptr());
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ExtItemInfoText(IntPtr ptr);

        public string Text()
        {
            IntPtr textPtr = ExtItemInfoText(BasePtr);
            string text = DradarelStringConverter.Utf8IntPtrToUnicodeString(textPtr);
            return text;
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ExtItemInfoSetText(IntPtr ptr, IntPtr text);

        public void SetText(string text)
        {
            String2Utf8PtrConverter textPtr = new String2Utf8PtrConverter(text);
            ExtItemInfoSetText(BasePtr, textPtr.Ptr());
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern DradarelCourseLocationType ExtItemInfoCourseLocationType(IntPtr ptr);

        /// <summary>
        /// Like Type, this value is marshaled as its integer value in both directions, together
        /// with SetCourseLocationType.
        /// </summary>
        public DradarelCourseLocationType CourseLocationType()
        {
            DradarelCourseLocationType type = ExtItemInfoCourseLocationType(BasePtr);
            return type;
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ExtItemInfoSetCourseLocationType(IntPtr ptr, DradarelCourseLocationType type);
        public void SetCourseLocationType(DradarelCourseLocationType type)
        {
            ExtItemInfoSetCourseLocationType(BasePtr, type);
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern uint ExtItemInfoCourseId(IntPtr ptr);

        /// <summary>
        /// The id is a plain uint, passed by value with no conversion either way.
        /// </summary>
        public uint CourseId()
        {
            uint id = ExtItemInfoCourseId(BasePtr);
            return id;
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ExtItemInfoSetCourseId(IntPtr ptr, uint id);
        public void SetCourseId(uint id)
        {
            ExtItemInfoSetCourseId(BasePtr, id);
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ExtItemInfoCourseThumbnailUrl(IntPtr ptr);

        public string CourseThumbnailUrl()
        {
            IntPtr urlPtr = ExtItemInfoCourseThumbnailUrl(BasePtr);
            // Unlike the other text fields, the thumbnail URL is read as ANSI with
            // Marshal.PtrToStringAnsi, which returns null for a zero pointer.
            string url = Marshal.PtrToStringAnsi(urlPtr);
            return url;
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ExtItemInfoSetCourseThumbnailUrl(IntPtr ptr, IntPtr url);

        public void SetCourseThumbnailUrl(string url)
        {
            // Marshals url as ANSI into unmanaged memory from Marshal.StringToHGlobalAnsi,
            // matching the encoding CourseThumbnailUrl uses to read it back.
            IntPtr urlPtr = Marshal.StringToHGlobalAnsi(url);
            ExtItemInfoSetCourseThumbnailUrl(BasePtr, urlPtr);
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ExtItemInfoCourseGuid(IntPtr ptr);

        public string CourseGuid()
        {
            IntPtr guidPtr = ExtItemInfoCourseGuid(BasePtr);
            string guid = DradarelStringConverter.Utf8IntPtrToUnicodeString(guidPtr);
            return guid;
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ExtItemInfoSetCourseGuid(IntPtr ptr, IntPtr guid);

        /// <summary>
        /// The parameter is named url but carries the GUID text. It is sent as UTF-8, the same
        /// encoding the manager's Find and CreateItem use for GUIDs.
        /// </summary>
        public void SetCourseGuid(string url)
        {
            String2Utf8PtrConverter guidPtr = new String2Utf8PtrConverter(url);
            ExtItemInfoSetCourseGuid(BasePtr, guidPtr.Ptr());
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern DradarelCourseContentType ExtItemInfoCourseContentType(IntPtr ptr);

        /// <summary>
        /// The content type is marshaled as its integer value, as with the other enum accessors.
        /// </summary>
        public DradarelCourseContentType CourseContentType()
        {
            DradarelCourseContentType type = ExtItemInfoCourseContentType(BasePtr);
            return type;
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ExtItemInfoSetCourseContentType(IntPtr ptr, DradarelCourseContentType type);
        public void SetCourseContentType(DradarelCourseContentType type)
        {
            ExtItemInfoSetCourseContentType(BasePtr, type);
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ExtItemInfoAttatchmentMd5(IntPtr ptr);

        /// <summary>
        /// Read as UTF-8 like Name; the attachment name and extension accessors below work the same
        /// way.
        /// </summary>
        public string AttatchmentMd5()
        {
            IntPtr md5Ptr = ExtItemInfoAttatchmentMd5(BasePtr);
            string md5 = DradarelStringConverter.Utf8IntPtrToUnicodeString(md5Ptr);
            return md5;
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ExtItemInfoSetAttatchmentMd5(IntPtr ptr, IntPtr md5Ptr);

        public void SetAttatchmentMd5(string md5)
        {
            String2Utf8PtrConverter md5Ptr = new String2Utf8PtrConverter(md5);
            ExtItemInfoSetAttatchmentMd5(BasePtr, md5Ptr.Ptr());
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ExtItemInfoAttatchmentName(IntPtr ptr);

        public string AttatchmentName()
        {
            IntPtr namePtr = ExtItemInfoAttatchmentName(BasePtr);
            string name = DradarelStringConverter.Utf8IntPtrToUnicodeString(namePtr);
            return name;
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ExtItemInfoSetAttatchmentName(IntPtr ptr, IntPtr namePtr);

        public void SetAttatchmentName(string name)
        {
            String2Utf8PtrConverter namePtr = new String2Utf8PtrConverter(name);
            ExtItemInfoSetAttatchmentName(BasePtr, namePtr.Ptr());
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ExtItemInfoAttatchmentExtName(IntPtr ptr);

        public string AttatchmentExtName()
        {
            IntPtr namePtr = ExtItemInfoAttatchmentExtName(BasePtr);
            string name = DradarelStringConverter.Utf8IntPtrToUnicodeString(namePtr);
            return name;
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ExtItemInfoSetAttatchmentExtName(IntPtr ptr, IntPtr namePtr);

        public void SetAttatchmentExtName(string name)
        {
            String2Utf8PtrConverter namePtr = new String2Utf8PtrConverter(name);
            ExtItemInfoSetAttatchmentExtName(BasePtr, namePtr.Ptr());
        }
    }

    /// <summary>
    /// Owns one native course extension manager created in DradarelKernel.dll. It hands out
    /// DradarelCourseExtInfo wrappers for its items.
    /// </summary>
    public class DradarelCourseExtInfoManager : DradarelRef, IDisposable
    {
        private bool _disposed= false;

        /// <summary>
        /// Order matters here. DradarelCreateCourseExtInfoManager writes the new native pointer
        /// into BasePtr through the ref argument, and Init and Clean both pass that BasePtr, so
        /// they have to run after it.
        /// </summary>
        public DradarelCourseExtInfoManager(string path, int maxCount)
        {
            DradarelCreateCourseExtInfoManager(ref BasePtr);
            Init(path, maxCount);
            Clean();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Virtual so a subclass can add its own disposal. The native manager is released on both
        /// the explicit and the finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            else
            {
                if(disposing)
                {

                }
                Release();
            }
            _disposed = true;
        }
        /// <summary>
        /// Frees the manager through DradarelKernel.dll, the library that created it, and then
        /// zeroes BasePtr so any later call returns early.
        /// </summary>
        private void Release()
        {
            if (BasePtr == System.IntPtr.Zero)
                return;
            DradarelReleaseCourseExtInfoManager(ref BasePtr);
            BasePtr = System.IntPtr.Zero;
        }
        ~DradarelCourseExtInfoManager()
        {
            Dispose(false);
        }

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int DradarelCreateCourseExtInfoManager(ref IntPtr ptr);

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int DradarelReleaseCourseExtInfoManager(ref IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExtInfoManagerInit(IntPtr ptr, IntPtr path, int maxCount);

        /// <summary>
        /// Marshals path as ANSI, passes maxCount unchanged, and returns the native result as the
        /// error code.
        /// </summary>
        public int Init(string path,int maxCount)
        {
            IntPtr pathPtr = Marshal.StringToHGlobalAnsi(path);
            int erroCode = CourseExtInfoManagerInit(BasePtr, pathPtr, maxCount);
            return erroCode;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExtInfoManagerItemCount(IntPtr ptr);
        public int  ItemCount()
        {
            int count = CourseExtInfoManagerItemCount(BasePtr);
            return count;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CourseExtInfoManagerItem(IntPtr ptr,int index);
        /// <summary>
        /// A zero pointer from the native call becomes null. Otherwise the wrapper is built with
        /// addRef true, as in Find. CreateItem and CreateItemFromZip pass false.
        /// </summary>
        public DradarelCourseExtInfo Item(int index)
        {
            IntPtr itemPtr = CourseExtInfoManagerItem(BasePtr, index);
            DradarelCourseExtInfo info = (itemPtr == IntPtr.Zero ? null : new DradarelCourseExtInfo(itemPtr,true));
            return info;

        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CourseExtInfoManagerFind(IntPtr ptr,IntPtr guid);
        /// <summary>
        /// The GUID is sent as UTF-8, and a zero result yields null instead of a wrapper.
        /// </summary>
        public DradarelCourseExtInfo Find(string guid)
        {
            String2Utf8PtrConverter guidPtr = new String2Utf8PtrConverter(guid);
            IntPtr itemPtr = CourseExtInfoManagerFind(BasePtr, guidPtr.Ptr());
            DradarelCourseExtInfo info = (itemPtr == IntPtr.Zero ? null : new DradarelCourseExtInfo(itemPtr,true));
            return info;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CourseExtInfoManagerCreateItem(IntPtr ptr,IntPtr guid);
        /// <summary>
        /// Builds the wrapper with addRef false, unlike Item and Find. A zero pointer from the
        /// native call yields null.
        /// </summary>
        public DradarelCourseExtInfo CreateItem(string guid)
        {
            String2Utf8PtrConverter guidPtr = new String2Utf8PtrConverter(guid);
            IntPtr itemPtr = CourseExtInfoManagerCreateItem(BasePtr, guidPtr.Ptr());
            DradarelCourseExtInfo info = (itemPtr == IntPtr.Zero ? null : new DradarelCourseExtInfo(itemPtr,false));
            return info;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CourseExtInfoManagerCreateItemFromZip(IntPtr ptr, IntPtr fileName,
            [MarshalAs(UnmanagedType.I1)]bool newGuid);
        /// <summary>
        /// The file name is sent as ANSI. Because of UnmanagedType.I1 on the extern, newGuid is
        /// marshaled as a one-byte bool rather than the default four-byte Win32 BOOL.
        /// </summary>
        public DradarelCourseExtInfo CreateItemFromZip(string fileName, bool newGuid)
        {
            IntPtr filePtr = Marshal.StringToHGlobalAnsi(fileName);
            IntPtr itemPtr = CourseExtInfoManagerCreateItemFromZip(BasePtr, filePtr, newGuid);
            DradarelCourseExtInfo info = (itemPtr == IntPtr.Zero ? null : new DradarelCourseExtInfo(itemPtr,false));
            return info;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExtInfoManagerAppend(IntPtr ptr, IntPtr item);
        /// <summary>
        /// Dereferences item to get its pointer, so a null item throws NullReferenceException
        /// before any native call. The native int is returned unchanged; Remove works the same way.
        /// </summary>
        public int Append(DradarelCourseExtInfo item)
        {
            int errorCode = CourseExtInfoManagerAppend(BasePtr, item.Ptr());
            return errorCode;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExtInfoManagerRemove(IntPtr ptr, IntPtr item);
        public int Remove(DradarelCourseExtInfo item)
        {
            int errorCode = CourseExtInfoManagerRemove(BasePtr, item.Ptr());
            return errorCode;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExtInfoManagerRemoveAll(IntPtr ptr);
        public int RemoveAll()
        {
            int errorCode = CourseExtInfoManagerRemoveAll(BasePtr);
            return errorCode;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExtInfoManagerClean(IntPtr ptr);
        /// <summary>
        /// Also run once by the constructor, right after Init.
        /// </summary>
        public int Clean()
        {
            int errorCode = CourseExtInfoManagerClean(BasePtr);
            return errorCode;
        }
    }
}
