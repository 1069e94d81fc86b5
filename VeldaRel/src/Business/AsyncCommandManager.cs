/*
 * Runs a Command off the UI thread. Start wraps the command in a CmdTask and queues it on the .NET
 * thread pool, and ThreadProc unwraps it there. CmdTask.Execute then calls Handle on that pool
 * thread and posts Notify to the WPF dispatcher. Exceptions at either level go to the log instead
 * of escaping the pool thread.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;
using System.Windows.Threading;
using System.Windows;
using System.Net.Http;
using VeldaRel.Log;

namespace VeldaRel.Business
{
    /// <summary>
    /// 异步命令管理类
    /// </summary>
    public static class AsyncCommandManager
    {
        /// <summary>
        /// 线程处理逻辑
        /// </summary>
        /// <param name="cmdInfo"></param>
        static void ThreadProc(object cmdInfo)
        {
            try
            {
                // Start queues only CmdTask objects, so this cast succeeds for its work items; any
                // other state object just returns.
                CmdTask task = cmdInfo as CmdTask;
                if (task == null)
                {
                    return;
                }

                task.Execute();
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 加入命令到线程
        /// </summary>
        /// <param name="cmd"></param>
        public static void Start(Command cmd)
        {
            // Returns as soon as the work item is queued; the caller learns the outcome only
            // through the command's NotifyResult event.
            ThreadPool.QueueUserWorkItem(ThreadProc, new CmdTask(cmd));
        }

        /// <summary>
        /// 线程命令任务类
        /// </summary>
        private class CmdTask
        {
            public CmdTask(Command cmd)
            {
                Cmd = cmd;
            }

            private Command Cmd { get; set; }

            /// <summary>
            /// 执行命令
            /// </summary>
            public void Execute()
            {
                try
                {
                    // A null command gets no Handle call and no notification.
                    if (Cmd == null)
                    {
                        return;
                    }
                    // Handle runs the network request synchronously on this pool thread, so the UI
                    // thread does not wait on it.
                    Cmd.Handle();
                    // Notify is posted only after Handle returns normally, so it sees the final
                    // LoadResult. The posted lambda runs later on the UI thread, outside this try
                    // block, so exceptions thrown inside it are not caught here.
                    Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal, (Action)(() =>
                        {
                            Cmd.Notify();
                        }));
                }
                catch (System.Exception ex)
                {
                    LogHelper.WriteException(ex);
                }
            }
        }
    }
}
