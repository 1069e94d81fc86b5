/*
 * Wraps a native marking-package handle, held by the DradarelDirectoryItem base, and exposes two
 * calls into fc_course_question.dll. One sets the whiteboard marking zip file, passing the path as
 * ANSI and returning the native integer result unchanged. The other reads the marking image
 * filename back as ANSI text.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Web;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Log;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Native marking package handle. The finalizer calls Dispose(false), the same lifetime pattern
    /// as DradarelAnswerPackage.
    /// </summary>
    public class DradarelMarkingPackage : DradarelDirectoryItem
    {

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "MarkingPackageSetWhiteboardMarkingZipFile")]
        protected static extern int MarkingPackageSetWhiteboardMarkingZipFile(IntPtr ptr, IntPtr zipFile);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "MarkingPackageMarkingImageFilename")]
        protected static extern IntPtr MarkingPackageMarkingImageFilename(IntPtr ptr);

        /// <summary>
        /// addRef defaults to false, the same as in the answer-package constructor; passing true
        /// asks the base class to take its own reference.
        /// </summary>
        public DradarelMarkingPackage(IntPtr ptr, bool addRef = false) : base(ptr, addRef) {

        }
 
        ~DradarelMarkingPackage() {
            Dispose(false);
        }

        public int SetWhiteboardMarkingZipFile(string file) {
            IntPtr zipFile = Marshal.StringToHGlobalAnsi(file);
            int res = MarkingPackageSetWhiteboardMarkingZipFile(BasePtr, zipFile);
            return res;
        }

        public string MarkingImageFilename() {
            IntPtr markingImageFilenamePtr = MarkingPackageMarkingImageFilename(BasePtr);
            // Marshal.PtrToStringAnsi returns null for a null pointer, so a missing filename comes
            // back as null.
            var filename = Marshal.PtrToStringAnsi(markingImageFilenamePtr);
            return filename;
        }
    }
}
