/*
 * Keeps a rectangle that may be rotated as three corners: Pt0 and its two neighbours Pt1 and Pt2,
 * with the fourth corner at Pt1 + Pt2 - Pt0. Each moving method shifts the corners by an offset or
 * a WPF RotateTransform or ScaleTransform, then calls Transform. Transform rebuilds the cached
 * width, height, centre, unrotated left and top, and angle that the read-only properties return.
 * GetScale and IntersectsWith read both the corners and that cache.
 */
using System.Windows;
using System.Windows.Media;
using VeldaRel.Common.Other;

namespace VeldaRel.Views.Common.Record
{
    public class ShapePosition
    {
        /// <summary>
        /// 形状控制点
        /// </summary>
        public Point Pt0;
        /// <summary>
        /// Pt1 ends the side from Pt0 that Width measures; Pt2 ends the side that Height measures.
        /// </summary>
        public Point Pt1;
        public Point Pt2;

        /// <summary>
        /// Cache written only by Transform; assigning the public Pt fields directly leaves it stale
        /// until the next method that calls Transform.
        /// </summary>
        private double _angle = 0;
        private double _left = 0;
        private double _top = 0;
        private double _width = 0;//transform 之后也需要重新计算width height
        private double _height = 0;
        private Point _ptCenter;

        public ShapePosition(Point pt0, Point pt1, Point pt2)
        {
            Pt0 = pt0;
            Pt1 = pt1;
            Pt2 = pt2;
            Transform();
        }

        public ShapePosition Clone()
        {
            return new ShapePosition(Pt0, Pt1, Pt2);
        }

        /// <summary>
        /// Translate 平移
        /// </summary>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        public void Translate(double offsetX, double offsetY)
        {
            Pt0.X += offsetX;
            Pt1.X += offsetX;
            Pt2.X += offsetX;
            Pt0.Y += offsetY;
            Pt1.Y += offsetY;
            Pt2.Y += offsetY;
            Transform();
        }

        /// <summary>
        /// 拉伸大小，保持 Pt0 位置
        /// </summary>
        public void StretchAt(double width, double height)
        {
            //拉伸比例
            double height2 = _width * height / width;
            // Keeps the current width and sets the height so Width:Height matches width:height,
            // moving only Pt2 toward or away from Pt0. Example: _width 200, _height 100 and a
            // request of 400 x 100 give height2 50 and magnification 0.5, so Height becomes 50.
            double magnification = height2 / _height;
            ScaleTransform scaleTransform = new ScaleTransform(magnification, magnification, Pt0.X, Pt0.Y);
            Pt2 = scaleTransform.Transform(Pt2);
            Transform();
        }

        /// <summary>
        /// 使文字框适应一定的宽高
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void FitAtWidthHeight(double width, double height)
        {
            // Each side is scaled about Pt0, so it keeps its direction and its length becomes the
            // target: _width 100 with width 150 scales Pt1 by 1.5, and Pt0 does not move.
            double magnificationX = width / _width;
            double magnificationY = height / _height;
            ScaleTransform scaleTransform = new ScaleTransform(magnificationX, magnificationX, Pt0.X, Pt0.Y);
            Pt1 = scaleTransform.Transform(Pt1);

            scaleTransform = new ScaleTransform(magnificationY, magnificationY, Pt0.X, Pt0.Y);
            Pt2 = scaleTransform.Transform(Pt2);
            Transform();
        }

        /// <summary>
        /// Rotate 旋转
        /// </summary>
        /// <param name="angle"></param>
        /// <see cref="http://stackoverflow.com/questions/2259476/rotating-a-point-about-another-point-2d"/>
        /// <see cref="http://stackoverflow.com/questions/6758159/get-the-x-and-y-coordinates-of-matrix"/>
        public void RotateAt(double angle)
        {
            // WPF angles are in degrees. Rotating about the centre keeps width, height and centre,
            // so Transform in effect changes only Angle.
            RotateTransform rotateTransform = new RotateTransform(angle, _ptCenter.X, _ptCenter.Y);
            Pt0 = rotateTransform.Transform(Pt0);
            Pt1 = rotateTransform.Transform(Pt1);
            Pt2 = rotateTransform.Transform(Pt2);
            Transform();
        }

        /// <summary>
        /// 缩放，保持 ptCenter 位置
        /// </summary>
        public void ScaleAt(double scale)
        {
            ScaleAt(scale, scale);
        }

        /// <summary>
        /// 缩放，保持 ptCenter 位置
        /// </summary>
        public void ScaleAt(double scale, double minWidth, double minHeight)
        {
            ScaleAt(scale, scale);
            // Undoes the shrink with one uniform factor; the smaller ratio lifts both sides to at
            // least their minimum. Example: 60 x 30 with a minimum of 100 x 100 gives min(0.6,
            // 0.3) = 0.3, reScale 3.33 and a result of 200 x 100.
            if (_width < minWidth || _height < minHeight)
            {
                double myscale = System.Math.Min(_width / minWidth, _height / minHeight);
                double reScale = 1 / myscale;
                ScaleAt(reScale, reScale);
            }
        }

        /// <summary>
        /// 保持矩形缩放后原矩形中点位置不变，其实可以取缩放矩阵 - 1.0，然后与 w h 相乘即可
        /// </summary>
        /// <param name="scaleX"></param>
        /// <param name="scaleY"></param>
        public void ScaleAt(double scaleX, double scaleY)
        {
            ScaleTransform scaleTransform = new ScaleTransform(scaleX, scaleY, _ptCenter.X, _ptCenter.Y);
            Pt0 = scaleTransform.Transform(Pt0);
            Pt1 = scaleTransform.Transform(Pt1);
            Pt2 = scaleTransform.Transform(Pt2);
            Transform();
        }

        private void Transform()
        {
            _width = WhiteboardMath.Distance(Pt0, Pt1);
            _height = WhiteboardMath.Distance(Pt0, Pt2);
            // Pt1 and Pt2 are opposite corners, so their midpoint is the centre: Pt1 (4,0) and Pt2
            // (0,2) give (2,1).
            _ptCenter = new Point((Pt1.X + Pt2.X) / 2, (Pt1.Y + Pt2.Y) / 2);
            // Left and Top give the corner the shape would have if unrotated about its centre.
            // Angle compares that corner with Pt0 around the centre.
            _left = _ptCenter.X - _width / 2;
            _top = _ptCenter.Y - _height / 2;
            var dradarelPoint0 = new Point(_left, _top);
            _angle = WhiteboardMath.Angle(_ptCenter, dradarelPoint0, Pt0);
        }

        public double GetScale(Point pt, double minDistance = 100)
        {
            //左下
            var ptZz = new Point
            {
                X = Pt1.X + Pt2.X - Pt0.X,
                Y = Pt1.Y + Pt2.Y - Pt0.Y,
            };
            
            // radin1 belongs to the probe point and the other three to corners. The branches
            // compare them to choose which side the line from the centre toward pt crosses, and
            // that crossing gives distance2.
            double radin1 = WhiteboardMath.Radin(_ptCenter, Pt0, pt);
            double radin2 = WhiteboardMath.Radin(_ptCenter, Pt0, Pt1);
            double radin22 = WhiteboardMath.Radin(_ptCenter, Pt0, ptZz);
            double radin3 = WhiteboardMath.Radin(_ptCenter, Pt0, Pt2);

            double distance = WhiteboardMath.Distance(_ptCenter, pt);

            double distance2;
            if (0 < radin1 && radin1 < radin2)
            {
                //右上
                var ptCross = WhiteboardMath.GetCrossPoint(Pt0, Pt1, _ptCenter, pt);
                distance2 = WhiteboardMath.Distance(_ptCenter, ptCross);
            }
            else if (radin2 < radin1 && radin1 < radin22)
            {
                //右下
                var ptCross = WhiteboardMath.GetCrossPoint(Pt1, ptZz, _ptCenter, pt);
                distance2 = WhiteboardMath.Distance(_ptCenter, ptCross);
            }
            else if (-System.Math.PI < radin1 && radin1 < radin3)
            {
                //左下
                var ptCross = WhiteboardMath.GetCrossPoint(ptZz, Pt2, _ptCenter, pt);
                distance2 = WhiteboardMath.Distance(_ptCenter, ptCross);
            }
            else
            {
                //左上
                var ptCross = WhiteboardMath.GetCrossPoint(Pt2, Pt0, _ptCenter, pt);
                distance2 = WhiteboardMath.Distance(_ptCenter, ptCross);
            }
            double magnification2 = 1;
            // Near the centre the distance is raised to minDistance. Distance 50, distance2 100
            // and minDistance 100 give magnification2 2 and a result of 1.0; distance 150 with
            // distance2 100 gives 1.5.
            if (distance < minDistance)
            {
                magnification2 = minDistance / distance;
            }
            return (distance / distance2) * magnification2;
        }

        public double Angle { get { return _angle; } }
        public double Left { get { return _left; } }
        public double Top { get { return _top; } }
        public double Width { get { return _width; } }
        public double Height { get { return _height; } }

        public Point PtCenter { get { return _ptCenter; } }

        public bool IntersectsWith(Rect rect)
        {
            // Tests only whether a corner lies in rect; the fourth corner is computed as in
            // GetScale.
            if (rect.Contains(Pt0) || rect.Contains(Pt1) || rect.Contains(Pt2))
            {
                return true;
            }
            Point ptVector = new Point()
            {
                 X = Pt1.X + Pt2.X - Pt0.X,
                 Y = Pt1.Y + Pt2.Y - Pt0.Y
            };
            if (rect.Contains(ptVector))
            {
                return true;
            }
            return false;
        }
    }
}
