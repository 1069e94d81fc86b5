using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// 擦除：移动的点先排队，每个计时周期沿“上一点 -> 各点”的线段交给白板擦除，与 WhiteboardPen 分批送笔划的方式相同。
    /// </summary>
    public class StrokeEraser
    {
        private readonly DradarelWhiteboard _whiteboard;
        private readonly DispatcherTimer _eraseTimer;
        private readonly List<DradarelPoint> _listMovePts = new List<DradarelPoint>();

        private DradarelPoint _ptStart;
        private bool _beginErase;

        public StrokeEraser(DradarelWhiteboard whiteboard, int interval)
        {
            _whiteboard = whiteboard;
            // Send priority runs the ticks ahead of other queued dispatcher work, so erasing keeps
            // pace with the pointer.
            _eraseTimer = new DispatcherTimer(DispatcherPriority.Send) { Interval = TimeSpan.FromMilliseconds(interval) };
            _eraseTimer.Tick += _eraseTimer_Tick;
        }

        private void _eraseTimer_Tick(object sender, EventArgs e)
        {
            EraseSegments();
        }

        public void BeginErase(Point pt, int timestamp)
        {
            _listMovePts.Clear();
            _ptStart = ToDradarelPoint(pt);
            _beginErase = true;
            // A zero-length segment erases at the press point, so a tap without movement still
            // erases.
            _whiteboard.Erase(_ptStart, _ptStart);
            _eraseTimer.Start();
        }

        public void AddPoint(Point pt, int timestamp)
        {
            // Points that arrive before BeginErase or after EndErase or CancelErase are dropped.
            if (!_beginErase)
            {
                return;
            }
            _listMovePts.Add(ToDradarelPoint(pt));
        }

        public void EndErase(Point pt, int timestamp)
        {
            if (!_beginErase)
            {
                return;
            }
            // The timer stops first so no tick runs between queuing the last point and the final
            // flush.
            _eraseTimer.Stop();
            _listMovePts.Add(ToDradarelPoint(pt));
            EraseSegments();
            _beginErase = false;
        }

        public void CancelErase()
        {
            _eraseTimer.Stop();
            _listMovePts.Clear();
            _beginErase = false;
        }

        private void EraseSegments()
        {
            try
            {
                // Segments chain: each starts where the previous one ended. With start A and
                // queued B, C this erases A-B and then B-C.
                foreach (var pt in _listMovePts)
                {
                    _whiteboard.Erase(_ptStart, pt);
                    _ptStart = pt;
                }
                _listMovePts.Clear();
            }
            catch (Exception ex)
            {
                // The queue is not cleared on an exception, so the next flush sends the queued
                // points again from the last start reached.
                LogHelper.WriteException(ex);
            }
        }

        private static DradarelPoint ToDradarelPoint(Point pt)
        {
            // Coordinates are truncated to short, so 12.7 becomes 12. They must lie within
            // -32768..32767.
            return new DradarelPoint { x = (short)pt.X, y = (short)pt.Y };
        }
    }
}
