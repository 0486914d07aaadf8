/*
 * Runs actions one after another while catching their exceptions, so later actions still run. Each
 * caught exception is also recorded, with AggregateExceptions split into their children. Complete
 * then throws what was recorded, either the single exception or an AggregateException of all of
 * them.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// ExcpAggr
    /// </summary>
    public class ExcpAggrWorker
    {
        readonly List<Exception> Exceptions = new();

        /// <summary>
        /// DoAction
        /// </summary>
        public Exception? DoAction(Action action)
        {
            try
            {
                action();
                return null;
            }
            catch (Exception ex)
            {
                // The caller gets the exception as it was caught, while the recorded list holds it
                // unwrapped one level if it is an aggregate.
                AddExceptions(new[] { ex });
                return ex;
            }
        }

        /// <summary>
        /// DoAction
        /// </summary>
        public Tuple<T?, Exception?> DoAction<T>(Func<T> action)
        {
            try
            {
                return new Tuple<T?, Exception?>(action(), null);
            }
            catch (Exception ex)
            {
                AddExceptions(new[] { ex });
                // On failure the value slot holds default(T), so a null or zero result is
                // ambiguous without checking the exception slot.
                return new Tuple<T?, Exception?>(default, ex);
            }
        }

        /// <summary>
        /// DoAction
        /// </summary>
        public async Task<Exception?> DoActionAsync(Func<Task> action)
        {
            try
            {
                // Both exceptions thrown by action() before it returns a task and those raised
                // while awaiting that task are caught here.
                await action().ConfigureAwait(false);
                return null;
            }
            catch (Exception ex)
            {
                AddExceptions(new[] { ex });
                return ex;
            }
        }

        /// <summary>
        /// DoAction
        /// </summary>
        public async Task<Tuple<T?, Exception?>> DoActionAsync<T>(Func<Task<T?>> action)
        {
            try
            {
                return new Tuple<T?, Exception?>(await action().ConfigureAwait(false), null);
            }
            catch (Exception ex)
            {
                AddExceptions(new[] { ex });
                return new Tuple<T?, Exception?>(default, ex);
            }
        }

        /// <summary>
        /// AddExceptions
        /// </summary>
        public ExcpAggrWorker AddExceptions(Exception[] exs)
        {
            foreach (var ex in exs)
                ExceptionHelp.AddExceptions(Exceptions, ex);

            return this;
        }

        /// <summary>
        /// 完成
        /// </summary>
        public void Complete()
        {
            // The recorded list is not cleared, so calling Complete again throws again.
            ExceptionHelp.ProcessExceptions(Exceptions);
        }

        /// <summary>
        /// 取得記錄用的例外
        /// </summary>
        public Exception? GetLogException()
        {
            // Gives the first recorded exception, or null when nothing failed; for a caught
            // aggregate, that is its first child.
            if (Exceptions.Count <= 0) return null;

            return Exceptions[0];
        }
    }
}
