/*
 * Throttles an action: a call runs only when the interval has passed since the last call that ran.
 * Calls inside that window are dropped, not delayed.
 */
using System;
using System.Threading.Tasks;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// 防抖工具
    /// </summary>
    public class Debouncer
    {
        private readonly TimeSpan _interval;
        private DateTime _lastInvoke = DateTime.MinValue;
        private readonly object _lock = new object();

        /// <summary>
        /// 防抖工具
        /// </summary>
        public Debouncer(TimeSpan interval)
        {
            _interval = interval;
        }

        /// <summary>
        /// 執行動作（同步）
        /// </summary>
        public void Invoke(Action action)
        {
            if (ShouldInvoke()) action();
        }

        /// <summary>
        /// 執行動作（非同步）
        /// </summary>
        public async Task InvokeAsync(Func<Task> action)
        {
            if (ShouldInvoke()) 
                await action().ConfigureAwait(false);
        }

        private bool ShouldInvoke()
        {
            // A zero or negative interval turns throttling off.
            if (_interval <= TimeSpan.Zero) return true;

            var now = DateTime.UtcNow;

            lock (_lock)
            {
                // The check and the update share the lock, so only one concurrent caller passes
                // per window. With a 1 s interval, calls at 0, 0.4 and 1.2 s run the first and the
                // third.
                if (now - _lastInvoke < _interval) return false;
                _lastInvoke = now;
                return true;
            }
        }
    }
}
