/*
 * Reads machine details through WMI and GDI. It provides a cached device identifier and the free
 * space on the first drive minus a reserve. It also converts between millimetres and screen pixels
 * using the display's reported physical size and resolution.
 */
using System;
using System.Drawing;
using System.IO;
using System.Management;
using VeldaRel.Common.Const;
using VeldaRel.Log;

namespace VeldaRel.Common.Other
{
    public class DeviceManager
    {
        /// <summary>
        /// Null until UniqueId first finishes; once set, later calls return it without querying WMI
        /// again.
        /// </summary>
        private static string _uniqueId = null;
        
        /// <summary>
        /// 获取设备CPU的系列号
        /// </summary>
        /// <returns></returns>
        public static string UniqueId()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_uniqueId))
                {
                    return _uniqueId;
                }

                // Only the first processor's ProcessorId is used, because the loop breaks after
                // one instance.
                ManagementClass managementClass = new ManagementClass("win32_processor");
                ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();
                string cpuId = string.Empty;
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    cpuId = managementObject["processorid"].ToString();
                    managementObject.Dispose();
                    break;
                }

                managementClass = new ManagementClass("Win32_BaseBoard");
                managementObjectCollection = managementClass.GetInstances();
                string motherboardId = string.Empty;
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    // Likewise, only the first baseboard's serial number is used.
                    motherboardId = managementObject.Properties["SerialNumber"].Value.ToString();
                    managementObject.Dispose();
                    break;
                }

                managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                managementObjectCollection = managementClass.GetInstances();
                string MACId = string.Empty;
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    // Each IP-enabled adapter overwrites MACId, so the MAC of the last one
                    // enumerated is the one kept.
                    if ((bool)managementObject["IPEnabled"])
                    {
                        MACId = managementObject["MacAddress"].ToString();
                    }
                    managementObject.Dispose();
                }

                // The three parts are joined without separators. _uniqueId is set only when all
                // three queries finish, so an exception in any of them leaves it null.
                _uniqueId = cpuId + motherboardId + MACId;

            }
            catch (Exception ex)
            {
                
                LogHelper.WriteException(ex);
            }

            if (string.IsNullOrWhiteSpace(_uniqueId))
            {
                // Falls back to a random GUID. Because it is cached in the static field, it stays
                // the same for this process but differs on the next launch.
                _uniqueId = Guid.NewGuid().ToString();
            }
            return _uniqueId;
        }

        /// <summary>
        /// 获取设备C盘的剩余磁盘空间 返回字节数
        /// </summary>
        /// <returns></returns>
        public static long GetCDiscFreeSpace()
        {
            // Takes the first drive from DriveInfo.GetDrives() and subtracts
            // SiteConst.ReservedDiscSpace, so the result is negative when free space is below that
            // reserve.
            long cFreespaceLength = DriveInfo.GetDrives()[0].AvailableFreeSpace - SiteConst.ReservedDiscSpace;
            return cFreespaceLength;
        }

        /// <summary>
        /// 主机显示器设备上下文尺寸和分辨率信息
        /// </summary>
        private const int HORZSIZE = 4;
        /// <summary>
        /// These are Win32 GetDeviceCaps indices: HORZRES and VERTRES give the screen size in
        /// pixels, VERTSIZE gives the height in millimetres, and LOGPIXELSX and LOGPIXELSY give
        /// pixels per logical inch.
        /// </summary>
        private const int HORZRES = 8;
        private const int VERTSIZE = 6;
        private const int VERTRES = 10;
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        /// <summary>
        /// 得到显示设备的有关信息
        /// </summary>
        /// <param name="hdc">32位的显示设备DC句柄</param>
        /// <param name="index">要返回的特殊设备信息</param>
        /// <returns>当前显示信息值。</returns>
        [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(
            System.IntPtr hdc, // handle to DC
            int index          // index of capability
            );

        /// <summary>
        /// wpf窗口中的长度单位：毫米 转化为 固定象素长度
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static double MillimetersToPixelsWidth(System.IntPtr handle, double length)
        {
            // Pixels per millimetre is the horizontal resolution divided by the physical width;
            // for example, 1920 pixels over 508 mm is about 3.78, so 10 mm becomes about 37.8
            // pixels.
            Graphics graphics = Graphics.FromHwnd(handle);
            IntPtr hdc = graphics.GetHdc();
            int widthMm = GetDeviceCaps(hdc, HORZSIZE);
            int horz = GetDeviceCaps(hdc, HORZRES);
            graphics.ReleaseHdc(hdc);

            // The cast to double before dividing keeps the fractional part of the ratio.
            return (double)horz / widthMm * length;
        }

        /// <summary>
        /// Returns millimetres per pixel across the screen, the inverse of the ratio above; for 508
        /// mm and 1920 pixels that is about 0.2646.
        /// </summary>
        public static float lp2dp_scale_x()
        {
            float result = 1;

            // A Graphics created from IntPtr.Zero refers to the whole screen rather than one
            // window.
            using (Graphics theGraphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                IntPtr hdc = theGraphics.GetHdc();
                int widthMm = GetDeviceCaps(hdc, HORZSIZE);
                int horz = GetDeviceCaps(hdc, HORZRES);
                result = (float)widthMm / horz;
            }
            return result;
        }

        /// <summary>
        /// Does the same calculation for height, from VERTSIZE and VERTRES.
        /// </summary>
        public static float lp2dp_scale_y()
        {
            float result = 1;

            using (Graphics theGraphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                IntPtr hdc = theGraphics.GetHdc();
                int heightMm = GetDeviceCaps(hdc, VERTSIZE);
                int vert = GetDeviceCaps(hdc, VERTRES);
                result = (float)heightMm / vert;
            }
            return result;
        }
    }
}
