/*
 * Plane-geometry helpers on WPF Points for angles, line intersections, bounding-box centres and
 * distances. Both Angle overloads rest on Radin, which returns a signed angle in radians between
 * two directions from an origin, and convert its result to degrees. Tolerance is the shared
 * threshold below which coordinate, cross-product and slope differences count as zero.
 */
using System;
using System.Windows;

namespace VeldaRel.Common.Other
{
    class WhiteboardMath
    {
        /// <summary>
        /// 误差值
        /// </summary>
        public const double Tolerance = 0.0001;

        #region 计算角度

        /// <summary>
        /// 计算三点的角度
        /// </summary>
        /// <param name="origin">原点</param>
        /// <param name="point2">开始对比点</param>
        /// <param name="point3">结束对比点</param>
        /// <returns></returns>
        public static double Angle(Point origin, Point point2, Point point3)
        {
            // Example: origin (0,0), point2 (1,0) and point3 (0,1) give π/2 from Radin and 90
            // here.
            double rotateRadian = Radin(origin, point2, point3);
            return rotateRadian / Math.PI * 180;
        }

        /// <summary>
        /// 计算角度
        /// </summary>
        /// <param name="origin1">开始点原点</param>
        /// <param name="p1">开始点</param>
        /// <param name="origin2">结束点原点</param>
        /// <param name="p2">结束点</param>
        /// <returns>角度</returns>
        public static double Angle(Point origin1, Point p1, Point origin2, Point p2)
        {
            // Each direction is measured against a horizontal reference 100 units right of its own
            // origin, so the result is the turn from the first direction to the second. The 100
            // fixes only the reference direction, not the scale.
            double radinStart = Radin(origin1, new Point(origin1.X + 100, origin1.Y), p1);
            double radinEnd = Radin(origin2, new Point(origin2.X + 100, origin2.Y), p2);

            // The difference is not normalized and can reach ±360: start 170° and end -170° gives
            // -340.
            double angle = (radinEnd - radinStart) / Math.PI * 180;

            return angle;
        }

        /// <summary>
        /// 计算弧度
        /// </summary>
        /// <param name="origin">原点</param>
        /// <param name="point1">point1</param>
        /// <param name="point2">point2</param>
        /// <returns>弧度</returns>
        public static double Radin(Point origin, Point point1, Point point2)
        {
            Point p1 = new Point(point1.X - origin.X, point1.Y - origin.Y);
            Point p2 = new Point(point2.X - origin.X, point2.Y - origin.Y);

            float cosfi = 0f;
            bool isAnticlockwise = false;

            // m is the 2D cross product of the two vectors: zero means they are collinear, and its
            // sign gives the turn direction.
            double m = p1.X * p2.Y - p2.X * p1.Y;

            // For collinear vectors the result is 0 when both points lie on the same side of the
            // origin and π otherwise. A point equal to origin also makes m zero and lands here.
            if (Math.Abs(m - 0) < Tolerance)
            {
                // Vertical vectors have zero X offsets, so their sides are compared on Y instead.
                if (Math.Abs(point1.X - origin.X) < Tolerance && Math.Abs(point2.X - origin.X) < Tolerance)
                {
                    if ((point1.Y > origin.Y && point2.Y > origin.Y) || (point1.Y < origin.Y && point2.Y < origin.Y))
                    {
                        return 0d;
                    }
                    else
                        return Math.PI; //方向正好相反
                }
                else
                {
                    if ((point1.X > origin.X && point2.X > origin.X) || (point1.X < origin.X && point2.X < origin.X))
                    {
                        return 0d; //方向相同
                    }
                    else
                        return Math.PI; //方向正好相反
                }
            }

            // A negative cross product negates the result, so Radin ranges from -π to π; origin
            // (0,0), point1 (1,0) and point2 (0,-1) give m = -1 and -π/2.
            if (m < 0)
            {
                isAnticlockwise = true;
            }

            // dp1, dp2 and dp3 are the squared side lengths of the triangle formed by origin,
            // point1 and point2, with dp1 the side opposite the origin.
            double dp1 = ((point2.X - point1.X) * (point2.X - point1.X)) + ((point2.Y - point1.Y) * (point2.Y - point1.Y));
            double dp2 = ((point2.X - origin.X) * (point2.X - origin.X)) + ((point2.Y - origin.Y) * (point2.Y - origin.Y));
            double dp3 = ((point1.X - origin.X) * (point1.X - origin.X)) + ((point1.Y - origin.Y) * (point1.Y - origin.Y));
            double under = 2 * Math.Sqrt(dp2 * dp3);
            // Law of cosines: for point1 (1,0) and point2 (0,1) this is (1 + 1 - 2) / 2 = 0, so
            // Acos gives π/2.
            double div = (dp3 + dp2 - dp1) / under;
            cosfi = (float)Math.Acos(div);
            if (isAnticlockwise)
            {
                cosfi = -cosfi;
            }
            return cosfi;
        }

        #endregion

        #region 直线与直线交点

        /// <summary>
        /// 直线与直线交点
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="p4"></param>
        /// <returns></returns>
        public static Point GetCrossPoint(Point p1, Point p2, Point p3, Point p4)
        {
            // Each line is treated as y = kx + b through its two points; vertical lines, where the
            // slope would divide by near zero, are handled separately.
            Point p = new Point();

            if (Math.Abs(p1.X - p2.X) < Tolerance)
            {
                if (Math.Abs(p3.X - p4.X) < Tolerance)
                {
                    // Two vertical lines have no single crossing, so p4 is returned; parallel
                    // sloped lines below get the same result.
                    p.X = p4.X;
                    p.Y = p4.Y;
                }
                else
                {
                    double k2 = (p3.Y - p4.Y) / (p3.X - p4.X);
                    double b2 = p3.Y - k2 * p3.X;
                    p.X = p1.X;
                    p.Y = k2 * p1.X + b2;
                }

            }
            else if (Math.Abs(p3.X - p4.X) < Tolerance)
            {
                double k3 = (p1.Y - p2.Y) / (p1.X - p2.X);
                double b3 = p1.Y - k3 * p1.X;
                p.X = p3.X;
                p.Y = k3 * p3.X + b3;
            }
            else
            {
                double k1 = (p1.Y - p2.Y) / (p1.X - p2.X);
                double b1 = p1.Y - k1 * p1.X;

                double k2 = (p3.Y - p4.Y) / (p3.X - p4.X);
                double b2 = p3.Y - k2 * p3.X;
                if (Math.Abs(k2 - k1) < Tolerance)
                {
                    p.X = p4.X;
                    p.Y = p4.Y;
                }
                else
                {
                    // For p1 (0,0), p2 (2,2), p3 (0,2) and p4 (2,0): k1 = 1, b1 = 0, k2 = -1 and
                    // b2 = 2, so x = (0 - 2) / (-1 - 1) = 1 and y = 1.
                    p.X = (b1 - b2) / (k2 - k1);
                    p.Y = k1 * p.X + b1;
                }
            }
            return p;
        }

        #endregion

        /// <summary>
        /// 获取几何图形的中心点
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="p4"></param>
        /// <returns></returns>
        public static Point GetCenterPoint(Point p1, Point p2, Point p3, Point p4)
        {
            // Gives the centre of the axis-aligned bounding box, not the mean of the points:
            // (0,0), (4,0), (4,2) and (0,2) give (2,1), in any order.
            double minX = Math.Min(Math.Min(Math.Min(p1.X, p2.X), p3.X), p4.X);
            double maxX = Math.Max(Math.Max(Math.Max(p1.X, p2.X), p3.X), p4.X);
            double minY = Math.Min(Math.Min(Math.Min(p1.Y, p2.Y), p3.Y), p4.Y);
            double maxY = Math.Max(Math.Max(Math.Max(p1.Y, p2.Y), p3.Y), p4.Y);

            Point pc = new Point((minX + maxX) / 2, (minY + maxY) / 2);
            return pc;
        }

        #region 计算两点的距离

        /// <summary>
        /// 计算两点的距离
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static double Distance(Point point1, Point point2)
        {
            // Euclidean distance; (0,0) to (3,4) gives 5.
            double distance = Math.Sqrt(Math.Pow(point1.X - point2.X, 2) +
                                        Math.Pow(point1.Y - point2.Y, 2));
            return distance;
        }

        #endregion
    }
}
