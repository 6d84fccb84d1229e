using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Peripheral_FX.Engine
{
    /// <summary>
    /// Sets its Initialized flag on a background task. The flag is not synchronised, so other
    /// threads may read it as false for a while after the task runs.
    /// </summary>
    public class Performance
    {
        bool Initialized;

        public Performance()
        {
            Initialized = false;

            // Initialize outside of our main thread.
            Task t = new Task(() => { InitializePerformance(); });
            t.Start();
        }

        /// <summary>
        /// This should run in its own thread.
        /// </summary>
        public void InitializePerformance()
        {
            Initialized = true;
            Logger.WriteLine(LoggingLevel.Info, string.Format("Performance counters initialized: {0}", Initialized));
        }
    }
}
