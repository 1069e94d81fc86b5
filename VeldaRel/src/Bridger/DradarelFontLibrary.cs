/*
 * Registers fonts from the system Fonts folder with the native whiteboard font library, and
 * exposes a fixed list pairing display text with internal font names. Init registers three
 * internal names, each tied to a file path. It calls AppendFont, which marshals both strings as
 * ANSI and targets the library pointer returned by DradarelKernel.DradarelGetFontLibrary.
 */
using VeldaRel.Log;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.Whiteboard
{
    public struct DradarelFontFamily
    {
        public string FontName { get; set; }
        public string FontDisplay { get; set; }
    }

    public class DradarelFontLibrary
    {
        public static DradarelFontFamily[] DradarelFontFamilys = new DradarelFontFamily[]
        {
            new DradarelFontFamily(){ FontDisplay = "宋体",FontName="FontSongTi"},
            new DradarelFontFamily() { FontDisplay = "楷体", FontName = "FontKaiTi" }
        };

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void AppendFont(IntPtr ptr, IntPtr fontName, IntPtr fileName);
        private static void AppendFont(string fontName, string fileName)
        {
            IntPtr fontNamePtr = Marshal.StringToHGlobalAnsi(fontName);
            IntPtr fileNamePtr = Marshal.StringToHGlobalAnsi(fileName);
            IntPtr fontLibrary = DradarelKernel.DradarelGetFontLibrary();
            AppendFont(fontLibrary, fontNamePtr, fileNamePtr);
        }
        public static void Init()
        {
            try
            {
                string fontsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts); //获取系统字体的路径
                // FontDefault and FontKaiTi both point at simkai.ttf. FontDefault has no entry in
                // DradarelFontFamilys.
                AppendFont("FontDefault", fontsPath + @"\simkai.ttf");
                AppendFont("FontSongTi", fontsPath + @"\simsun.ttc");
                AppendFont("FontKaiTi", fontsPath + @"\simkai.ttf");
            }
            catch (Exception e)
            {
                // Any failure shows a message box over the main window and logs the exception, so
                // Init never throws to its caller.
                MessageBox.Show(Application.Current.MainWindow, "获取系统字体路径出现异常,可能会造成微课字体问题");
                LogHelper.WriteException(e);
            }
        }
    }
}
