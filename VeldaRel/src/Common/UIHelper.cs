using System.Windows.Threading;

namespace VeldaRel.Common
{
    public class UIHelper : App
    {
        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

        /// <summary>
        /// Runs queued work above Background priority, including input and rendering, then returns.
        /// Event handlers can re-enter the caller meanwhile. Call it on the UI thread.
        /// </summary>
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            DispatcherOperation op = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, frame);
            Dispatcher.PushFrame(frame);
            if (op.Status != DispatcherOperationStatus.Completed)
            {
                // Drops the queued callback if the frame ended without running it.
                op.Abort();
            }
        }


        private static object ExitFrame(object state)
        {
            DispatcherFrame frame = state as DispatcherFrame;
            if (frame != null)
            {
                frame.Continue = false;
            }
            return null;
        }
    }
}
