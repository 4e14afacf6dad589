using System;
using System.Threading;
using AjaxUploader.Providers;

namespace AjaxUploader.Services
{
    /// <summary>
    /// Runs the storage's maintenance (removal of expired temporary files) on a timer.
    /// </summary>
    public static class TempFileCleanupService
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(10);
        private static readonly object Sync = new object();
        private static Timer _timer;

        /// <summary>
        /// A second Start while the timer exists does nothing. The first pass runs at once, then
        /// one every 10 minutes.
        /// </summary>
        public static void Start()
        {
            lock (Sync)
            {
                if (_timer == null)
                    _timer = new Timer(Maintain, null, TimeSpan.Zero, Interval);
            }
        }

        /// <summary>
        /// Stop without a prior Start does nothing; a later Start creates a new timer.
        /// </summary>
        public static void Stop()
        {
            lock (Sync)
            {
                if (_timer != null)
                    _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// This runs on a thread-pool thread. A pass that takes longer than the interval can
        /// overlap the next one.
        /// </summary>
        private static void Maintain(object state)
        {
            try
            {
                ProviderFactory.GetProvider().Maintain();
            }
            catch (Exception ex)
            {
                // A failed pass must not end the application; the next one tries again.
                System.Diagnostics.Trace.TraceWarning("AjaxUploader temp file cleanup failed: " + ex.Message);
            }
        }
    }
}
