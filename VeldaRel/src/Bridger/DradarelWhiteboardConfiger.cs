/*
 * Performs whiteboard setup against the native kernel. It registers the indicator and
 * laser-pointer icons, starts the background pattern manager's callbacks, hands the kernel the
 * directory and user template managers, and sets the path used for MS Office file import. Each
 * icon helper loads a bitmap, converts it to a DradarelImage and registers it only when both
 * dimensions are positive. Any exception is logged rather than rethrown.
 */
using VeldaRel.Common;
using VeldaRel.Log;
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    public class DradarelWhiteboardConfiger
    {
       /// <summary>
       /// Icon failures are caught inside the helpers, so a missing image leaves that icon
       /// unregistered while the rest of the setup still runs.
       /// </summary>
       public static void Config()
       {            
            ConfigIndicator();
            ConfigLaserPointer();
            App.PatternManager().Init();

            int ret = DradarelKernel.DradarelSetDirectoryManager(App.WhiteboardDirectoryManager().Ptr(), App.UserTemplateManager().Ptr());

            // Copies the path into unmanaged memory as an ANSI string and passes that pointer to
            // the kernel.
            IntPtr pPath = Marshal.StringToHGlobalAnsi(Common.SiteConst.MSOfficeFilePath);
            DradarelKernel.DradarelInitImportMSOfficeFile(pPath);
        }

        private static void ConfigBackground(byte backgroundPatternType, string url)
        {
            try
            {
                // The url is loaded as an absolute URI, and the pattern type byte is passed to the
                // kernel unchanged.
                System.Windows.Media.Imaging.BitmapImage bitmapImage = BitmapLoader.CreateNoPosition(url, UriKind.Absolute);
                DradarelImage image = new BitmapImageToDradarelImageConverter(bitmapImage).Image();
                // An image with zero width or height is skipped rather than added.
                if (image.width > 0 && image.height > 0)
                {
                    DradarelKernel.DradarelAddBackgroundPattern(backgroundPatternType, ref image);
                }
            }
            catch(Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private static void ConfigIndicator()
        {
            try
            {
                System.Windows.Media.Imaging.BitmapImage bitmapImage = BitmapLoader.CreateNoPosition(Common.SiteConst.ArrowPictureUrl, UriKind.Absolute);
                DradarelImage image = new BitmapImageToDradarelImageConverter(bitmapImage).Image();
                if (image.width > 0 && image.height > 0)
                {
                    // Places the hot point at the icon's top-left corner.
                    var hotPoint = new DradarelPoint { x = 0, y = 0 };
                    DradarelKernel.DradarelAddIndicatorIcon(1, ref image, ref hotPoint);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private static void ConfigLaserPointer()
        {
            try
            {
                System.Windows.Media.Imaging.BitmapImage bitmapImage = BitmapLoader.CreateNoPosition(Common.SiteConst.LaserPointerPictureUrl, UriKind.Absolute);
                DradarelImage image = new BitmapImageToDradarelImageConverter(bitmapImage).Image();
                if (image.width > 0 && image.height > 0)
                {
                    // Places the hot point at the image centre: a 32 by 30 image gives (16, 15).
                    // Each half is cast to short.
                    var hotPoint = new DradarelPoint { x = (short)(image.width / 2), y = (short)(image.height / 2) };
                    DradarelKernel.DradarelAddIndicatorIcon(2, ref image, ref hotPoint);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
    }
}
