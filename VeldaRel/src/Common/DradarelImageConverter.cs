using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Log;

namespace VeldaRel.Common{

    /// <summary>
    /// img convert
    /// </summary>
    public class DradarelImageConverter : IDisposable
    {
        private bool _disposed;
        private IntPtr _imagePtr = IntPtr.Zero;
        /// <summary>
        /// convert to B,G,R,A
        /// </summary>
        /// <param name="imagePtr">The image DRADAREL_IMAGE* pointer.</param>
        /// <param name="format">The format. default is BGRA32</param>
        public DradarelImageConverter(IntPtr imagePtr,DradarelPixelFormat format=DradarelPixelFormat.BGRA32)
        {
            // The converted native image is owned by this instance and is released on Dispose or
            // by the finalizer.
            _imagePtr = DradarelKernel.DradarelConvertImage(imagePtr, format);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="DradarelImageConverter"/> class.
        /// </summary>
        ~DradarelImageConverter()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The native image is already released here, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                Release();
            }
            // Set even when nothing was released, so a second Dispose call does not call Release
            // again.
            _disposed = true;
        }

        /// <summary>
        /// Releases this instance.
        /// </summary>
        private void Release()
        {
            if (_imagePtr == IntPtr.Zero)
            {
                return;
            }
            // Passed by ref so the native call can update the field.
            DradarelKernel.DradarelReleaseImage(ref _imagePtr);
        }

        /// <summary>
        /// Gets the bitmap image.Can be used to display
        /// </summary>
        /// <returns></returns>
        public BitmapImage BitmapImage()
        {
            // With no converted image there is nothing to read, so null is returned.
            if (_imagePtr==IntPtr.Zero)
            {
                return null;
            }
            BitmapImage b= DradarelImagePtrToBitmapImage(ref _imagePtr);
            return b;
        }

        /// <summary>
        /// Converts the DRADARELImage to WriteableBitmap.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <returns><see cref="WriteableBitmap"/></returns>
        /// <remarks><paramref name="image"/> need to convert to <see cref="DradarelPixelFormat.RGB24"/> or <see cref="DradarelPixelFormat.BGRA32"/></remarks>
        public static WriteableBitmap DradarelImageToWriteableBitmap(ref DradarelImage image)
        {
            try
            {
                if (image.pixel_format ==DradarelPixelFormat.RGB24)
                {
                    // Three bytes per pixel, e.g. 640x480 gives 921,600 bytes. Rows are read as
                    // tightly packed, so pitch is expected to equal width*3, otherwise WritePixels
                    // throws and null is returned.
                    int data_size=image.width*image.height*3;
                    byte[] data=new byte[data_size];
                    Marshal.Copy(image.data, data, 0, data_size);
                    // Pinned so the array cannot move while WritePixels reads from ptr.
                    GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
                    IntPtr ptr = pinned.AddrOfPinnedObject();
                    WriteableBitmap bitmap = new WriteableBitmap(image.width, image.height, 96, 96, PixelFormats.Rgb24, BitmapPalettes.Halftone256);
                    Int32Rect rect = new Int32Rect(0, 0, image.width, image.height);
                    bitmap.WritePixels(rect, ptr, data_size, image.pitch);
                    if (pinned.IsAllocated)
                    {
                        pinned.Free();
                    }
                    return bitmap;
                }
                else
                {
                    // Any format other than RGB24 is read as four-byte BGRA32, e.g. 640x480 gives
                    // 1,228,800 bytes. Pitch is expected to equal width*4.
                    int data_size=image.width*image.height*4;
                    byte[] data=new byte[data_size];
                    Marshal.Copy(image.data, data, 0, data_size);
                    GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
                    IntPtr ptr = pinned.AddrOfPinnedObject();
                    WriteableBitmap bitmap = new WriteableBitmap(image.width, image.height, 96, 96, PixelFormats.Bgra32, BitmapPalettes.Halftone256);
                    Int32Rect rect = new Int32Rect(0, 0, image.width, image.height);
                    bitmap.WritePixels(rect, ptr, data_size, image.pitch);
                    if (pinned.IsAllocated)
                    {
                        pinned.Free();
                    }
                    return bitmap;
                }
            }
            catch (Exception e)
            {
                // Any failure, including a size mismatch in WritePixels, is logged and gives null,
                // so callers must handle null.
                LogHelper.WriteException(e);
                return null;
            }
        }

        /// <summary>
        /// WKTs the image PTR to bitmap image.
        /// </summary>
        /// <param name="imagePtr">The image PTR.</param>
        /// <returns><see cref="BitmapImage"/></returns>
        public static BitmapImage DradarelImagePtrToBitmapImage(ref IntPtr imagePtr)
        {
            if (imagePtr==IntPtr.Zero)
            {
                return null;
            }
            DradarelImage dradarelImage=DradarelImagePtrToDradarelImage(ref imagePtr);
            BitmapImage image=DradarelImageToBitmapImage(ref dradarelImage);
            return image;
        }
        /// <summary>
        /// WKTs the image PTR to DRADAREL image.
        /// </summary>
        /// <param name="imagePtr">The image PTR.</param>
        /// <returns><see cref="DradarelImage"/></returns>
        public static DradarelImage DradarelImagePtrToDradarelImage(ref IntPtr imagePtr)
        {
            DradarelImage dradarelImage=new DradarelImage();
            // Copies exactly the marshalled size of DradarelImage from the native pointer, so the
            // layout of DradarelImage must match the native struct.
            int dradarelImageSize=Marshal.SizeOf(dradarelImage);
            byte[] datas=new byte[dradarelImageSize];
            Marshal.Copy(imagePtr,datas,0,dradarelImageSize);
            dradarelImage =(DradarelImage) IntPtrStructConverter.BytesToStruct(datas, dradarelImage.GetType());
            return dradarelImage;
        }
        public static BitmapImage DradarelImageToBitmapImage(ref DradarelImage dradarelImage)
        {
            WriteableBitmap writeableBitmap=DradarelImageToWriteableBitmap(ref dradarelImage);
            BitmapImage image= BitmapConverter.ConvertWriteableBitmapToBitmapImage(writeableBitmap);
            return image;
        }
    }
}
