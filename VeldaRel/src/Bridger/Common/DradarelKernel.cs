using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Process-wide functions of DradarelKernel.dll: engine set-up and native images.
    /// </summary>
    public static class DradarelKernel
    {
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DradarelSetDirectoryManager(IntPtr whiteboardDirManager, IntPtr templateManager);

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DradarelInitImportMSOfficeFile(IntPtr path);

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DradarelAddIndicatorIcon(int type, ref DradarelImage icon, ref DradarelPoint hotspot);

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DradarelGetWhiteboardBackgroundPattern();

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DradarelGetFontLibrary();

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetCacheServerAddress([MarshalAs(UnmanagedType.I1)] bool use, [MarshalAs(UnmanagedType.LPStr)] string server);

        /// <summary>
        /// Loads an image file (ANSI path) into a native image; free it with DradarelReleaseImage.
        /// </summary>
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DradarelLoadImage(IntPtr file, DradarelPixelFormat format);

        /// <summary>
        /// Copies a native image into the given pixel format; free the copy with DradarelReleaseImage.
        /// </summary>
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DradarelConvertImage(IntPtr image, DradarelPixelFormat format);

        /// <summary>
        /// Scales a native image down to fit size; dest receives a new image to free with
        /// DradarelReleaseImage.
        /// </summary>
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DradarelLimitImage(ref IntPtr dest, IntPtr source, DradarelPixelFormat format, ref DradarelSize size);

        /// <summary>
        /// Frees a native image and zeroes the handle.
        /// </summary>
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DradarelReleaseImage(ref IntPtr image);
    }
}
