/*
 * Renders images into the canvas through its own DrawingVisual children instead of through
 * UIElement children. SetBitmap appends a new visual on every call, while SetBitmap2 redraws one
 * persistent visual, _child. The constructor calls Clear(true) so that _child exists and is in the
 * collection before SetBitmap2 is used. The two overrides report the collection to WPF, which is
 * how these visuals get rendered and hit-tested.
 */
using System;
using System.Windows;
using System.Windows.Media;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.Whiteboard
{
    public class DrawCanvas : System.Windows.Controls.Canvas
    {
        private DrawingVisual _child;
        /// <summary>
        ///     存储映射对象的子级图像集合。
        /// </summary>
        private VisualCollection _children;

        public DrawCanvas()
        {
            // Passing this makes the canvas the visual parent of every visual added; the
            // collection must exist before Clear is called below.
            _children = new VisualCollection(this);
            // Creates _child and adds it as the first visual, so SetBitmap2 works right after
            // construction.
            Clear(true);
        }

        /// <summary>
        /// 在新增的子级图像中绘制图像
        /// </summary>
        /// <param name="bitmap">图像</param>
        /// <param name="rc">矩形区域边界</param>
        public void SetBitmap(ImageSource bitmap, Rect rc)
        {
            try
            {
                var drawing = new DrawingVisual();
                // The visual is added before it is drawn, so it stays in the collection even if
                // drawing throws; the collection grows by one per call until Clear.
                _children.Add(drawing);
                using (var g = drawing.RenderOpen())
                {
                    //此drawing为矩形大小于绘制图像有关，此大小依赖于图像的像素大小和炫染方式
                    g.DrawImage(bitmap, rc);
                    g.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers get no signal that the image was
                // not drawn.
                LogHelper.WriteException(ex);
            }
        }


        /// <summary>
        /// 在当前子级图像中重新绘制图像
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="rc"></param>
        public void SetBitmap2(ImageSource bitmap, Rect rc)
        {
            try
            {
                // RenderOpen replaces the previous content of _child instead of adding to it;
                // after Clear(false), _child is no longer in the collection, so what is drawn here
                // is not shown until Clear(true) runs.
                using (var g = _child.RenderOpen())
                {
                    //此drawing为矩形大小于绘制图像有关，此大小依赖于图像的像素大小和炫染方式
                    g.DrawImage(bitmap, rc);
                    g.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 清空子级列表
        /// </summary>
        /// <param name="add"></param>
        public void Clear(bool add = false)
        {
            // Removes every visual, including _child; only add = true puts a fresh _child back.
            _children.Clear();
            if (add)
            {
                _child = new DrawingVisual();
                _children.Add(_child);
            }
        }

        /// <summary>
        ///     复写该方式返回子级图像的数目。 图像的枚举拿到的数目和Visual的count一样
        /// </summary>
        protected override int VisualChildrenCount
        {
            // WPF uses this count together with GetVisualChild to walk the children for rendering.
            get { return _children.Count; }
        }

        /// <summary>
        ///     重写该方式返回指定索引的图像。
        /// </summary>
        /// <param name="index">索引号</param>
        /// <returns>指定的索引</returns>
        protected override Visual GetVisualChild(int index)
        {
            // An index outside 0..Count-1 throws from the collection indexer.
            return _children[index];
        }

        public int VisualCount()
        {
            return _children.Count;
        }
    }
}
