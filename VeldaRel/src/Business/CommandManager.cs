/*
 * Runs commands one at a time on a background worker that reads from a shared queue. Callers
 * enqueue through Add or Exectue, which replace any queued command with the same Uid and then
 * signal the event. The worker loop waits on that event, pops the head of the queue under the
 * lock, and calls Handle. It then calls Notify only when no newer command with that Uid has been
 * queued in the meantime. Disposal empties the queue, cancels the worker and wakes it so the loop
 * can stop.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using VeldaRel.Log;
using Telerik.Windows.Controls;

#endregion

namespace VeldaRel.Business.Cmd
{
    public class CommandManager:IDisposable
    {
        private BackgroundWorker _backgroundWorker;
        private List<Command> _cmdTasks;
        private bool _disposed;
        /// <summary>
        /// Manual-reset signal that work may be queued; it stays set until the worker finds the
        /// queue empty and resets it, so several Adds between waits are all drained after one
        /// wake-up.
        /// </summary>
        private readonly ManualResetEvent EventWait = new ManualResetEvent(initialState: false);
        private object Locker = new object();

        public CommandManager()
        {
            _cmdTasks = new List<Command>();
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += backgroundWorker_DoWork;
            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.RunWorkerAsync();
        }

        #region DIPOSE

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {

                }
                Release();
            }
            this._disposed = true;
        }

        private void Release()
        {
            Clear();
            lock (Locker)
            {
                _cmdTasks = null;
            }

            _backgroundWorker.CancelAsync();
            // Setting the event wakes a worker blocked in WaitOne; with the list now null it
            // resets the event and rechecks cancellation, which lets the loop end.
            EventWait.Set();
            _backgroundWorker.Dispose();
            _backgroundWorker = null;
        }

        ~CommandManager()
        {
            this.Dispose(false);
        }

        #endregion

        public void Clear()
        {
            lock(Locker)
            {
                if (_cmdTasks == null)
                    return;
                _cmdTasks.Clear();
            }
        }

        public void Exectue(Command cmd)
        {
            Add(cmd);
        }

        public void Add(Command cmd)
        {
            if (this._cmdTasks == null) return;
            lock (Locker)
            {
                // Only the latest command per Uid is kept: if A and B both carry Uid 5 and A is
                // still queued, A is dropped and B is appended at the tail.
                _cmdTasks.RemoveAll(task => task.Uid == cmd.Uid);
                _cmdTasks.Add(cmd);
            }
            EventWait.Set();
        }

        private bool IsCurrentRequestId(int uid)
        {
            lock (Locker)
            {
                // True when no queued command shares this Uid, meaning nothing newer has
                // superseded the command just handled.
                return _cmdTasks.All(task => task.Uid != uid);
            }
        }

        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (_backgroundWorker != null && !_backgroundWorker.CancellationPending)
            {
                EventWait.WaitOne();
                Command cmd;
                lock (Locker)
                {
                    if (_cmdTasks == null || _cmdTasks.Count == 0)
                    {
                        EventWait.Reset();
                        continue;
                    }                    
                    cmd = _cmdTasks[0];
                    _cmdTasks.Remove(cmd);
                }

                if (cmd != null)
                {
                    cmd.Handle();
                    // If a command with the same Uid arrived while this one ran Handle, this
                    // result is treated as stale and Notify is skipped; the newer command will
                    // notify when it finishes.
                    if (IsCurrentRequestId(cmd.Uid))
                    {
                        cmd.Notify();
                    }
                    cmd = null;
                }
         
            }
        }

     
    }
}
