/*
 * Turns a stream of begin, add and end pen events into timed stroke segments on a
 * DradarelWhiteboard. BeginStroke opens a whiteboard stroke and starts a dispatcher timer.
 * AddPoint only buffers points, and each timer tick sends the buffer as one segment that starts at
 * the last point of the previous segment. EndStroke sends a final segment and starts a delay
 * timer; when it ticks, the whiteboard stroke is closed and StartStroke(false) is raised. A new
 * BeginStroke before that tick closes the previous stroke at once, and only one sender can hold a
 * stroke at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using VeldaRel.Bridger;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.Whiteboard;

namespace VeldaRel.Pages.RecordPlay
{
    public class WhiteboardPen
    {
        /// <summary>
        ///     绘制笔画分段时间
        /// </summary>
        private readonly int _interval = 10;

        /// <summary>
        ///     笔画分段timer
        /// </summary>
        private readonly DispatcherTimer _strokerTimer;

        /// <summary>
        ///     暂停时间
        /// </summary>
        private readonly DelayTimer _delayTimer ; 

        /// <summary>
        /// 白板
        /// </summary>
        private readonly DradarelWhiteboard _whiteboard;

        /// <summary>
        ///     是否真实压力
        /// </summary>
        private readonly bool _realPressure;

        /// <summary>
        /// Whether the current stroke uses pressure; BeginStroke sets it and hands it to the
        /// whiteboard when the stroke opens.
        /// </summary>
        private bool _pressure;

        /// <summary>
        /// 笔画起点
        /// </summary>
        private DradarelPressurePoint _ptStart;

        /// <summary>
        ///     笔画的点列表
        /// </summary>
        private readonly List<DradarelPressurePoint> _listMovePts = new List<DradarelPressurePoint>();

        /// <summary>
        /// 笔画是否已开始
        /// </summary>
        private bool _beginStroke;

        /// <summary>
        ///     事件时间
        /// </summary>
        private int _timestamp;

        /// <summary>
        /// 终端类型
        /// </summary>
        private PointType _type;

        /// <summary>
        /// 终端编号
        /// </summary>
        private int _pointSenderId;

        /// <summary>
        ///     笔画是否已结束
        /// </summary>
        private bool _endStroke;






        /// <summary>
        /// 初始化<see cref="WhiteboardPen"/>类的新实例。
        /// </summary>
        /// <param name="whiteboard">白板</param>
        /// <param name="interval">绘制笔画分段时间</param>
        /// <param name="realPressure">true, 模拟真实压力</param>
        public WhiteboardPen(DradarelWhiteboard whiteboard, int interval, bool realPressure = true)
        {
            // Replaces the field initializer of 10, so this field always holds the caller's value,
            // the same value the stroke timer uses.
            _interval = interval;
            _whiteboard = whiteboard;
            _realPressure = realPressure;
            _delayTimer = new DelayTimer(100);
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            // Send priority puts segment flushes ahead of other dispatcher work queued on this
            // thread.
            _strokerTimer = new DispatcherTimer(DispatcherPriority.Send);
            _strokerTimer.Interval = TimeSpan.FromMilliseconds(interval);
            _strokerTimer.Tick += _strokerTimer_TimerTick;
        }

        private void _strokerTimer_TimerTick(object sender, EventArgs e)
        {
            CreateStrokeSegment(false);
        }

        /// <summary>
        /// Runs after EndStroke. It closes the whiteboard stroke for real and tells StartStroke
        /// listeners that drawing has stopped.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            EndWhiteboardStroke(true);
            return true;
        }

        /// <summary>
        /// 开始笔画
        /// </summary>
        /// <param name="listPt">起始点</param>
        /// <param name="timestamp">时间戳</param>
        /// <param name="pressure">是否压力笔</param>
        /// <param name="type">终端类型</param>
        /// <param name="pointSenderId">终端编号</param>
        public void BeginStroke(List<DradarelPressurePoint> listPt, int timestamp, bool pressure, PointType type, int pointSenderId)
        {
            try
            {
                // Raised before any checks, so listeners see start=true even when this call ends
                // up cancelling the current stroke.
                OnStartStroke(true);
                // A begin from another sender in the middle of a stroke cancels the running stroke
                // and does not start its own.
                if (_beginStroke && pointSenderId != _pointSenderId)
                {
                    // 如果是在绘制过程中有新的人绘制，则撤销本次绘制
                    CancelStroke();
                    return;
                }

                // _endStroke is false from EndStroke until the delay timer fires, and before the
                // first stroke. In that state the pending end is done here at once and the delay
                // timer is stopped, without raising StartStroke(false).
                if (!_endStroke)
                {
                    _delayTimer.Stop();
                    EndWhiteboardStroke(false);
                }
                _type = type;
                _pointSenderId = pointSenderId;
                // Discards any points still buffered from an unfinished stroke by the same sender.
                _listMovePts.Clear();
                _strokerTimer.Start();
                // listPt needs at least one point; an empty or null list throws here and the
                // exception is only logged.
                _ptStart = listPt[0];
                _timestamp = timestamp;
                _beginStroke = true;
                _pressure = pressure;
                _whiteboard.BeginStroke(_pressure);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 添加笔画的点
        /// </summary>
        /// <param name="listPt">点列表</param>
        /// <param name="timestamp">事件时间戳</param>
        /// <param name="type">终端类型</param>
        /// <param name="pointSenderId">终端编号</param>
        /// <param name="last">是否是最后一段</param>
        public void AddPoint(List<DradarelPressurePoint> listPt, int timestamp, PointType type, int pointSenderId, bool last= false)
        {
            // Points are dropped unless a stroke is open and the batch holds at least one point.
            if (!_beginStroke || listPt == null || listPt.Count <= 0)
            {
                return;
            }
            if (type != _type)
            {
                return;
            }
            // The sender id is checked only for stylus input; other input of the matching type is
            // accepted from any sender.
            if (type == PointType.Stylus && pointSenderId != _pointSenderId)
            {
                return;
            }
            _listMovePts.AddRange(listPt);
        }

        /// <summary>
        /// 结束笔画
        /// </summary>
        /// <param name="listPt">结束点</param>
        /// <param name="timestamp">时间戳</param>
        public void EndStroke(List<DradarelPressurePoint> listPt, int timestamp)
        {
            try
            {
                if (!_beginStroke)
                {
                    return;
                }
                // The timer stops first so that no tick can flush points between the final segment
                // and the state reset below.
                _strokerTimer.Stop();
                // Sends the remaining points as the last segment. If nothing is buffered, no
                // segment flagged as last is sent.
                CreateStrokeSegment(true);

                _beginStroke = false;
                _endStroke = false;
                // The whiteboard stroke stays open until the delay timer ticks or the next
                // BeginStroke closes it.
                _delayTimer.Start();
                _pointSenderId = 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 创建笔画分段
        /// </summary>
        /// <param name="last">是否是笔画的最后一段</param>
        private void CreateStrokeSegment(bool last)
        {
            try
            {
                if (!_beginStroke)
                {
                    return;
                }
                var count = _listMovePts.Count();
                if (count < 1)
                {
                    return;
                }

                var segment = new DradarelStrokeSegment();
                segment.time = 0;
                segment.last_segment = last;
                // One extra slot holds _ptStart, so each segment starts where the previous one
                // ended. Example: start P0 and buffered P1, P2, P3 give count 4 and points P0 to
                // P3, and P3 becomes the next start.
                segment.count = (ushort) (count + 1);
                var points = new DradarelPressurePoint[segment.count];
                points[0] = _ptStart;
                for (var i = 1; i < points.Count(); i++)
                {
                    points[i] = _listMovePts[i - 1];
                }
                // Pinned so the array's address can be passed inside the segment struct. The
                // handle is freed once AddStrokeSegment returns, and after that the address is no
                // longer pinned.
                var hPoints = GCHandle.Alloc(points, GCHandleType.Pinned);
                segment.points = hPoints.AddrOfPinnedObject();
                _whiteboard.AddStrokeSegment(segment);
                _ptStart = _listMovePts[count - 1];
                _listMovePts.Clear();
                if (hPoints.IsAllocated) hPoints.Free();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 结束白板绘制
        /// </summary>
        private void EndWhiteboardStroke(bool trueEnd = false)
        {
            // This path always passes false; CancelStroke is the path that passes true.
            _whiteboard.EndStroke(false);
            _endStroke = true;
            // Only the delay-timer path passes true, so StartStroke(false) fires once for each
            // stroke that finishes normally.
            if (trueEnd)
            {
                OnStartStroke(false);
            }
        }

        /// <summary>
        /// 取消笔画
        /// </summary>
        public void CancelStroke()
        {
            // Leaves _endStroke and the delay timer untouched and raises no StartStroke(false).
            _strokerTimer.Stop();
            _listMovePts.Clear();
            _beginStroke = false;
            _whiteboard.EndStroke(true);
            _pointSenderId = 0;
        }

        /// <summary>
        /// 停止绘制
        /// </summary>
        public void Stop()
        {
            // Stops both timers without closing the whiteboard stroke. A stroke waiting on the
            // delay timer is left open, and no StartStroke(false) follows.
            _delayTimer.Stop();
            _strokerTimer.Stop();
        }

        /// <summary>开始绘制的回调  true开始 false停止</summary>
        /// <param name="start">true开始 false停止</param>
        public delegate void StartStrokeEventHandle(bool start);
        
        /// <summary>
        /// 开始绘制的回调
        /// </summary>
        public event StartStrokeEventHandle StartStroke;

        /// <summary>
        /// 当发生<see cref="StartStroke"/>事件时调用。
        /// </summary>
        /// <param name="start">true开始 false停止</param>
        protected virtual void OnStartStroke(bool start)
        {
            // Copied to a local so that the null check and the call use the same handler list.
            var eh = StartStroke;
            if (eh != null) eh(start);
        }
    }
}
