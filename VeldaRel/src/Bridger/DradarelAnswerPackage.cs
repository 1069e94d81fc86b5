/*
 * Wraps a native answer-package handle, held by the DradarelDirectoryItem base, and forwards each
 * call to fc_course_question.dll with BasePtr as the first argument. String arguments are passed
 * as ANSI, except the JSON text, which is converted to a UTF-8 buffer. Strings that come back are
 * read as ANSI, except Json, which is decoded as UTF-8 so that it matches SetJson. The setters
 * return the native integer result unchanged, and no check is made on it here.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Log;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// The addRef flag is handed to the base class, which owns the handle's lifetime. The manager's
    /// Item and Find pass true, while its CreateItem and CreateItemFromZip keep the default of
    /// false.
    /// </summary>
    public class DradarelAnswerPackage : DradarelDirectoryItem
    {

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageSetImageAnswer")]
        protected static extern int AnswerPackageSetImageAnswer(IntPtr ptr, ref DradarelImage image);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageSetWhiteboardAnswerZipFile")]
        protected static extern int AnswerPackageSetWhiteboardAnswerZipFile(IntPtr ptr, IntPtr file);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageAnswerImageFilename")]
        protected static extern IntPtr AnswerPackageAnswerImageFilename(IntPtr ptr);

        /// <summary>
        /// The native boolean is marshalled as a one-byte value (I1), not as the default four-byte
        /// Win32 BOOL, so the managed result matches the native return type.
        /// </summary>
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageSetJson")]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool AnswerPackageSetJson(IntPtr ptr, IntPtr json);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageJson")]
        protected static extern IntPtr AnswerPackageJson(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageAddResource")]
        protected static extern IntPtr AnswerPackageAddResource(IntPtr ptr, IntPtr file);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AnswerPackageAddImageResource")]
        protected static extern IntPtr AnswerPackageAddImageResource(IntPtr ptr, ref DradarelImage image);

        public DradarelAnswerPackage(IntPtr ptr, bool addRef = false) : base(ptr, addRef) {

        }
        
        /// <summary>
        /// Finalization hands off to the base class's Dispose(false), so an undisposed package
        /// still reaches the base cleanup path when it is collected.
        /// </summary>
        ~DradarelAnswerPackage() {
            Dispose(false);
        }

        public int SetImageAnswer(DradarelImage image) {
            int res = AnswerPackageSetImageAnswer(BasePtr, ref image);
            return res;
        }

        public int SetWhiteboardAnswerZipFile(string zipFile) {
            IntPtr file = Marshal.StringToHGlobalAnsi(zipFile);
            int res = AnswerPackageSetWhiteboardAnswerZipFile(BasePtr, file);
            return res;
        }

        /// <summary>
        /// Marshal.PtrToStringAnsi returns null for IntPtr.Zero, so this method returns null if the
        /// native side gives back no filename.
        /// </summary>
        public string AnswerImageFilename() {
            IntPtr answerImageFilenamePtr = AnswerPackageAnswerImageFilename(BasePtr);
            var filename = Marshal.PtrToStringAnsi(answerImageFilenamePtr);
            return filename;
        }

        public bool SetJson(string json) {
            // The JSON goes through a UTF-8 converter rather than ANSI marshalling, so characters
            // outside the ANSI code page keep their value on the way in.
            String2Utf8PtrConverter p = new String2Utf8PtrConverter(json);
            return AnswerPackageSetJson(BasePtr, p.Ptr());
        }

        /// <summary>
        /// Decoded as UTF-8 through DradarelStringConverter, which is the same encoding SetJson
        /// writes, so a round trip keeps non-ASCII text.
        /// </summary>
        public string Json() {
            var ptr = AnswerPackageJson(BasePtr);
            var json = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
            return json;
        }

        /// <summary>
        /// Returns the native string for the added resource, read as ANSI; a null native pointer
        /// becomes a null result.
        /// </summary>
        public string AddResource(string file) {
            IntPtr ptr = AnswerPackageAddResource(BasePtr, Marshal.StringToHGlobalAnsi(file));
            var resource = Marshal.PtrToStringAnsi(ptr);
            return resource;
        }

        public string AddImageResource(DradarelImage image) {
            // The image goes in by reference, the same way as in SetImageAnswer, and the returned
            // resource string is read as ANSI.
            IntPtr ptr = AnswerPackageAddImageResource(BasePtr, ref image);
            var resource = Marshal.PtrToStringAnsi(ptr);
            return resource;
        }
    }
}
