using System;
using System.Threading;

namespace Helpers
{
    /// <summary>
    /// Runs an action once the calls have stopped for the given time: each call cancels the run
    /// that the one before it scheduled. The action runs on a pool thread.
    /// </summary>
    public class Debouncer
    {
        private readonly object sync = new object();
        private Timer timer;

        public void Debounce(Action action, int milliseconds)
        {
            lock (sync)
            {
                timer?.Dispose();
                timer = new Timer(_ => action(), null, milliseconds, Timeout.Infinite);
            }
        }
    }
}
