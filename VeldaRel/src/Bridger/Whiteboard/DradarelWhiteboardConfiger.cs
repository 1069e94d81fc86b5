/*
 * Performs the whiteboard engine's setup in one call. It registers the arrow indicator and laser
 * pointer icons and initialises the background pattern manager's callbacks. It then hands the
 * directory and user-template managers to the kernel and passes the Office-import file path as an
 * ANSI string.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Const;
using VeldaRel.Log;

namespace VeldaRel.Bridger.Whiteboard
{
    public class DradarelWhiteboardConfiger
    {
        public static void Config()
        {
            ConfigIndicator();
            ConfigLaserPointer();
            DradarelWhiteboardBackgroundPatternManager.Instance().Init();
            DradarelKernel.DradarelSetDirectoryManager(DradarelWhiteboardDirManager.Instance().Ptr(),App.UserTemplateManager().Ptr());

            // Marshal.StringToHGlobalAnsi copies the path into unmanaged memory as ANSI text for
            // the kernel call.
            var sqlPtr = Marshal.StringToHGlobalAnsi(SitePathConst.MSOfficeFilePath);
            DradarelKernel.DradarelInitImportMSOfficeFile(sqlPtr);
        }
        
        /// <summary>
        /// Registers the arrow image as indicator 1, with its hotspot at the top-left corner. An
        /// image with zero width or height is skipped, and exceptions are only logged, so Config
        /// carries on to its later steps.
        /// </summary>
        private static void ConfigIndicator()
        {
            try
            {
                using (var converter = new DradarelImageConverter(SiteConst.ArrowPictureUrl))
                {
                    var icon = converter.Image;
                    if (icon.width > 0 && icon.height > 0)
                    {
                        var hotspot = new DradarelPoint
                        {
                            x = 0,
                            y = 0
                        };
                        DradarelKernel.DradarelAddIndicatorIcon(1, ref icon, ref hotspot);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Registers indicator 2 with its hotspot at the image centre using integer division, so a
        /// 33x24 icon gets (16, 12).
        /// </summary>
        private static void ConfigLaserPointer()
        {
            try
            {
                using (var converter = new DradarelImageConverter(SiteConst.LaserPointerPictureUrl))
                {
                    var icon = converter.Image;
                    if (icon.width > 0 && icon.height > 0)
                    {
                        var hotspot = new DradarelPoint
                        {
                            x = (short) (icon.width/2),
                            y = (short) (icon.height/2)
                        };
                        DradarelKernel.DradarelAddIndicatorIcon(2, ref icon, ref hotspot);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
    }
}
