using System;
using System.Runtime.InteropServices;
using VeldaRel.Common.Const;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Native form of DradarelQuestionInfo: guid and create_time are UTF-8 pointers, the image file
    /// names ANSI pointers, the texts fixed UTF-8 buffers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelInnerQuestionInfo
    {
        /// <summary>
        /// Pack = 1 and this field order must match the native layout exactly. The pointer fields
        /// change size between 32-bit and 64-bit processes.
        /// </summary>
        public IntPtr guid;
        public IntPtr create_time;
        public int type;
        public int answer;
        public int option_type;
        public int option_count;
        /// <summary>
        /// SizeConst needs compile-time constants, so these lengths must stay const in SiteConst.
        /// Each array must have exactly that length when the struct is marshalled to native code.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SiteConst.DradarelQuestionInfoOptionContentLength)]
        public byte[] option_content;
        public int title_type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SiteConst.DradarelQuestionInfoTitleContentLength)]
        public byte[] title_content;
        public IntPtr titleImage;
        public IntPtr title_image_file_name;
        public int answer_type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SiteConst.DradarelQuestionInfoAnswerContentLength)]
        public byte[] answer_content;
        public IntPtr answer_image;
        public IntPtr answer_image_file_name;
        public int explain_type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SiteConst.DradarelQuestionInfoAnswerContentLength)]
        public byte[] explain_content;
        public IntPtr explain_image;
        public IntPtr explain_image_file_name;
    }
}
