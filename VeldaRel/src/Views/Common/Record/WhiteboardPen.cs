/*
 * Sends pen or stylus input to a DradarelWhiteboard as one stroke delivered in segments.
 * BeginStroke opens the whiteboard stroke and starts a repeating dispatcher timer, and AddPoint
 * queues points. Each tick, and the final call in EndStroke, sends the queue as one segment.
 * EndStroke leaves the whiteboard stroke open and starts a DelayTimer whose tick closes it and
 * raises StartStroke(false). A BeginStroke that arrives first closes it without that event.
 */
using VeldaRel.Bridger.Whiteboard;
using System;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using VeldaRel.Views.Common.Whiteboard;

namespace VeldaRel.Views.Common.Record
{
    public class WhiteboardPen
    {
        private readonly DispatcherTimer _strokerTimer;
        private readonly DelayTimer _delayTimer;

        private readonly List<DradarelPressurePoint> _listMovePts;
        private readonly DradarelWhiteboard _whiteboard;
        private readonly bool _realPressure;
        private bool _pressure;

        private DradarelPressurePoint _ptStart;
        private bool _beginStroke;
        private PointType _type;
        private int _pointSenderId;
        /// <summary>
        /// False while a whiteboard stroke is still open, and also false before the first stroke,
        /// so the first BeginStroke calls EndWhiteboardStroke too.
        /// </summary>
        private bool _endStroke;

        public delegate void StartStrokeEventHandle(bool start);
        public event StartStrokeEventHandle StartStroke;

        public WhiteboardPen(DradarelWhiteboard whiteboard, int interval, bool realPressure = true)
        {
            _listMovePts = new List<DradarelPressurePoint>();
            _whiteboard = whiteboard;
            _realPressure = realPressure;
            _delayTimer = new DelayTimer(100);
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            // Send is the highest dispatcher priority, so segment ticks run ahead of other queued
            // dispatcher work.
            _strokerTimer = new DispatcherTimer(DispatcherPriority.Send) { Interval = TimeSpan.FromMilliseconds(interval) };
            _strokerTimer.Tick += _strokerTimer_TimerTick;
        }

        private void _strokerTimer_TimerTick(object sender, EventArgs e)
        {
            CreateStrokeSegment(false);
        }

        private bool _delayTimer_TimerTick()
        {
            EndWhiteboardStroke(true);
            return true;
        }

        public void BeginStroke(List<DradarelPressurePoint> listPt, int timestamp, bool pressure, PointType type, int pointSenderId)//StrokeBegin
        {
            try
            {
                OnStartStroke(true);
                // A different sender starting mid-stroke cancels the current stroke and starts no
                // new one.
                if (_beginStroke && pointSenderId != _pointSenderId)
                {
                    CancelStroke();
                    return;
                }
                // An open stroke left by an earlier EndStroke is closed here, and its pending
                // delayed close is stopped, so StartStroke(false) is not raised for it.
                if (!_endStroke)
                {
                    _delayTimer.Stop();
                    EndWhiteboardStroke();
                }
                _type = type;
                _pointSenderId = pointSenderId;
                _listMovePts.Clear();
                _strokerTimer.Start();
                // Only the first point is kept, as the head of the first segment; the rest of
                // listPt is not used.
                _ptStart = listPt[0];
                _beginStroke = true;
                _pressure = pressure;
                _whiteboard.BeginStroke(_pressure);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return;
            }
        }

        public void AddPoint(List<DradarelPressurePoint> listPt, int timestamp, PointType type, int pointSenderId, bool last = false)
        {
            // Points are dropped when no stroke is open, when the list is empty, when the point
            // type differs, or when they come from another stylus sender.
            if (!_beginStroke || listPt == null || !(listPt.Count > 0))//StrokeMove
            {
                return;
            }
            if (type != _type)
            {
                return;
            }
            if (type == PointType.Stylus && pointSenderId != _pointSenderId)
            {
                return;
            }
            _listMovePts.AddRange(listPt);
        }

        public void EndStroke(List<DradarelPressurePoint> listPt, int timestamp)
        {
            try
            {
                if (!_beginStroke)
                {
                    return;
                }
                _strokerTimer.Stop();
                CreateStrokeSegment(true);
                _beginStroke = false;
                // The whiteboard stroke stays open until the delay timer or the next BeginStroke
                // closes it.
                _endStroke = false;
                _delayTimer.Start();
                _pointSenderId = 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void CreateStrokeSegment(bool last)
        {
            try
            {
                if (!_beginStroke)
                {
                    return;
                }
                var countMoveTrail = _listMovePts.Count();
                if (countMoveTrail < 1)
                {
                    return;
                }

                // The last point already sent is repeated at the head so segments join. Start A
                // with queued B and C sends A, B, C with count 3, and C becomes the head of the
                // next one.
                var strokeSegment = new DradarelStrokeSegment
                {
                    time = 0,
                    last_segment = last,
                    count = (ushort)(countMoveTrail + 1),
                };

                var points = new DradarelPressurePoint[strokeSegment.count];

                points[0] = _ptStart;
                for (var i = 1; i < points.Count(); i++)
                {
                    points[i] = _listMovePts[i - 1];
                }

                // Pinned so the garbage collector cannot move the array while the whiteboard reads
                // it through the raw pointer; the handle is freed once AddStrokeSegment returns.
                var h = GCHandle.Alloc(points, GCHandleType.Pinned);
                strokeSegment.points = h.AddrOfPinnedObject();
                _whiteboard.AddStrokeSegment(strokeSegment);

                _ptStart = _listMovePts[countMoveTrail - 1];
                _listMovePts.Clear();
                if (h.IsAllocated)
                   h.Free();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void EndWhiteboardStroke(bool trueEnd = false)
        {
            _whiteboard.EndStroke(false);
            _endStroke = true;
            if (trueEnd)
            {
                OnStartStroke(false);
            }
        }

        public void CancelStroke()
        {
            // Unlike EndStroke, this discards the stroke at once and leaves the delay timer and
            // _endStroke unchanged.
            _strokerTimer.Stop();
            _listMovePts.Clear();
            _beginStroke = false;
            _whiteboard.EndStroke(true);//不画此条笔划
            _pointSenderId = 0;
           
        }

        public void Stop()
        {
            // Stops both timers without sending or closing anything.
            _delayTimer.Stop();
            _strokerTimer.Stop();
        }

        protected virtual void OnStartStroke(bool start)
        {
            StartStrokeEventHandle handle = StartStroke;
            if (handle != null) handle(start);
        }
    }
}
