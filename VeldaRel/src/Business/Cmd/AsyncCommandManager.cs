/*
 * Runs commands off the UI thread. Each command's Handle runs on a thread-pool worker, and Notify
 * is then posted to the WPF application dispatcher, so result handlers run on the UI thread. One
 * shared instance is created on first use of Instance.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using VeldaRel.Log;

namespace VeldaRel.Business.Cmd
{
    public class AsyncCommandManager : ICommandManager
    {
        #region private var

        private static AsyncCommandManager _asyncCommandManager;

        #endregion

        #region public methods

        public static AsyncCommandManager Instance()
        {
            return _asyncCommandManager ?? (_asyncCommandManager = new AsyncCommandManager());
        }

        #endregion

        #region overried

        public void FinalRelease()
        {

        }

        public void Exectue(Command cmd)
        {
            ThreadPool.QueueUserWorkItem(t =>
            {
                try
                {
                    if (cmd == null) return;
                    cmd.Handle();
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(cmd.Notify));
                }
                catch (Exception e)
                {
                    // Exceptions from Handle, or from posting Notify, are logged and swallowed, so
                    // no Notify is posted and result handlers never run for that command.
                    LogHelper.WriteException(e);
                }
            });
        }

        #endregion
    }
}
