using System.Windows.Threading;

namespace UpdateInstallerUI
{
    /// <summary>
    /// Lets the window process its pending work (bindings, rendering) while the update runs on the
    /// UI thread without a message loop.
    /// </summary>
    public static class DispatcherHelper
    {
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private static object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }
    }
}
