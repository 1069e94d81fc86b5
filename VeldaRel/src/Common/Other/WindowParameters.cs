/*
 * Maps coordinates between a fixed 1123 × 631 whiteboard space and the window size stored in
 * SuitableWindowSize. Static helpers fit a size to an aspect ratio and scale the window to the
 * screen.
 */
using System;
using System.Windows;
using VeldaRel.Common.Const;

namespace VeldaRel.Common.Other
{
    public class WindowParameters
    {
        public const double KWhiteboardWidth = 1123;
        public const double KWhiteboardHeight = 631;
        public const double KRecorderToolbarHeight = 85;
        public const double KWorkAreaWidth = 1123;
        public const double KWorkAreaHeight = 716;
        public const double KAspectRatio = 0.6375779162956366;

        public Size SuitableWindowSize;
        public Size SuitableWorkAreaSize;

        public double OnePainterScreenWidth()
        {
            return KWhiteboardWidth;
        }

        public double OnePainterScreenHeight()
        {
            return KWhiteboardHeight;
        }

        public double XConvetToWhiteboard(double x)
        {
            // SuitableWindowSize must be set before any conversion, because a zero size makes
            // these divisions give infinity or NaN. Example: with a width of 561.5, x = 100 maps
            // to 100 × 1123 / 561.5 = 200, and the Painter methods reverse this.
            return x * KWhiteboardWidth / SuitableWindowSize.Width;
        }

        public double YConvetToWhiteboard(double y)
        {
            return y * KWhiteboardHeight / SuitableWindowSize.Height;
        }

        public double XConvetToPainter(double x)
        {
            return x * SuitableWindowSize.Width / KWhiteboardWidth;
        }

        public double YConvetToPainter(double y)
        {
            return y * SuitableWindowSize.Height / KWhiteboardHeight;
        }

        /// <summary>
        /// ratio is height over width. Example: ratio 0.5 in 800 × 600 first tries a width of 600 /
        /// 0.5 = 1200, which is too wide, so the result is 800 × 400.
        /// </summary>
        public static Size GetSameRatioSize(double ratio, double width, double height)
        {
            double fitWidth = height / ratio;
            double fitHeight = height;

            if (fitWidth > width)
            {
                fitWidth = width;
                fitHeight = width * ratio;
            }
            return new Size(fitWidth, fitHeight);
        }

        public static bool IsPad()
        {
            return SystemParameters.IsTabletPC;
        }

        public static double FitScale(double width, double height)
        {
            if (!SiteConst.IsAutoFit) return 1; //是否开启窗体适应屏幕设置
            double scaleX, scaleY;

            if (double.IsNaN(width) || double.IsNaN(height))
            {
                scaleX = SystemParameters.FullPrimaryScreenWidth / SiteConst.WholeWidth;
                scaleY = SystemParameters.FullPrimaryScreenHeight / SiteConst.WholeHeight;
            }
            else
            {
                scaleX = width / SiteConst.WholeWidth;
                scaleY = height / SiteConst.WholeHeight;
            }

            // Outside tablet mode the scale is capped at 1, so the window is only shrunk. Taking
            // the smaller axis keeps the aspect ratio, and a NaN size uses the primary screen
            // instead.
            if (!SystemParameters.IsTabletPC)
            {
                scaleX = scaleX > 1 ? 1 : scaleX;
                scaleY = scaleY > 1 ? 1 : scaleY;
            }

            var scaleXy = Math.Min(scaleX, scaleY);
            return scaleXy;
        }
    }
}
