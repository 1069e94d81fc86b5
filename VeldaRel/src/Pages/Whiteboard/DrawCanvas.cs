/*
 * Provides a canvas that renders bitmaps through DrawingVisual objects it hosts itself. The
 * visuals live in a VisualCollection, and WPF reaches them through the overridden child count and
 * child lookup. Clear(true) leaves a single base visual, m_Child. SetBitmap2 redraws that base
 * visual, while SetBitmap stacks a new visual on top on each call. Errors during drawing are
 * logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VeldaRel.Log;

namespace VeldaRel.Pages.Whiteboard
{
    public class DrawCanvas : Canvas
    {
        private DrawingVisual m_Child;
        public VisualCollection m_Children;
        IList<Rect> _rectList;

        public DrawCanvas()
        {
            _rectList = new List<Rect>();
            // Passing this as the parent makes each visual added here a visual child of the
            // canvas.
            m_Children = new VisualCollection(this);
            // The canvas starts with one empty base visual, which gives SetBitmap2 a target.
            Clear(true);
        }

        /// <summary>
        /// Each call adds a layer, so the count rises by one: 1 after construction, then 3 after
        /// two calls.
        /// </summary>
        public void SetBitmap(ImageSource bitmap, Rect rc)
        {
            try
            {
                DrawingVisual drawingVisual = new DrawingVisual();
                m_Children.Add(drawingVisual);

                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.DrawImage(bitmap, rc);
                    drawingContext.Close();
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        public void SetBitmap2(ImageSource bitmap, Rect rc)
        {
            try
            {
                // RenderOpen replaces whatever m_Child drew before, so the count stays the same.
                using (DrawingContext drawingContext = m_Child.RenderOpen())
                {
                    drawingContext.DrawImage(bitmap, rc);
                    drawingContext.Close();
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Clear() leaves no visuals at all, and Clear(true) leaves exactly one new base visual.
        /// </summary>
        public void Clear(bool add = false)
        {
            m_Children.Clear();
            _rectList.Clear();

            if (add)
            {
                m_Child = new DrawingVisual();
                m_Children.Add(m_Child);
            }
        }

        public int VisualCount()
        {
            return m_Children.Count;
        }
        /// <summary>
        /// WPF enumerates the children through this count and GetVisualChild, so both must read the
        /// same collection.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return m_Children.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_Children[index];
        }
    }
}
