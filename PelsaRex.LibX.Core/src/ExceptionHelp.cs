/*
 * Walks exception trees: finds cancellation anywhere inside, picks a message for HTTP failures,
 * and flattens an exception, its inner chain and any AggregateException children into arrays of
 * type names, messages, traces or the exceptions themselves. It also throws a collected list as
 * one exception and fills such a list while unwrapping aggregates.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using PelsaRex.LibX.Core.Resources;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// ExceptionHelp
    /// </summary>
    public static class ExceptionHelp
    {
        /// <summary>
        /// 是否被取消（包含內部例外）
        /// </summary>
        public static bool IsTaskCancel(this Exception e)
        {
            // Checks in order: the exception itself (TaskCanceledException is also an
            // OperationCanceledException), then its inner chain recursively, then each child of an
            // AggregateException. A null argument ends that branch with false.
            if (e == null) return false;

            if (e is OperationCanceledException) return true;

            if (IsTaskCancel(e.InnerException)) return true;

            if (e is AggregateException aggr)
            {
                foreach (var innerE in aggr.InnerExceptions)
                    if (IsTaskCancel(innerE)) 
                        return true;
            }

            return false;
        }

        /// <summary>
        /// GetHttpExceptionMsgs
        /// </summary>
        public class ExceptionContext
        {
            /// <summary>
            /// stack trace
            /// </summary>
            public bool? StackTrace;

            /// <summary>
            /// LogPublish
            /// </summary>
            public string SourceText = string.Empty;

            /// <summary>
            /// 是否由HTTP響應字串來的
            /// </summary>
            public bool? IsFromHttp = true;
        }

        /// <summary>
        /// 取得HTTP例外訊息
        /// </summary>
        public static string[] GetHttpExceptionMsgs(Exception e
            , ExceptionContext context = null)
        {
            // The timeout text is used only when a context is passed with IsFromHttp true; with
            // the default null context, a cancelled request reports its own message.
            if (context?.IsFromHttp == true)
            {
                if (e.IsTaskCancel())
                    return new string[] { Strings.ConnectionTimeout };
            }

            var result = e;
            if (e is AggregateException aggrEx)
            {
                // For an aggregate, the first HttpRequestException among its direct children
                // supplies the message; if there is none, the aggregate's own message is used. The
                // result always holds one string.
                result = aggrEx.InnerExceptions.OfType<HttpRequestException>()
                    .FirstOrDefault() ?? e;
            }

            return new string[] { result.Message };
        }

        private static string[] GetChainExceptionTexts(Exception e
            , Func<Exception, string> textExtractor
            , HashSet<Exception> dones)
        {
            // e's own text is always added. Each inner exception is added only if it is not in
            // dones, and is then recorded there, while the loop still walks the whole chain.
            var result = new List<string>() { textExtractor(e) };

            while (e.InnerException != null)
            {
                if (!dones.Contains(e.InnerException))
                {
                    dones.Add(e.InnerException);
                    result.Add(textExtractor(e.InnerException));
                }

                e = e.InnerException;
            }

            return result.ToArray();
        }

        private static string[] GetExceptionTexts(Exception e
            , Func<Exception, string> textExtractor
            , HashSet<Exception> dones)
        {
            if (dones.Contains(e)) return Array.Empty<string>();

            var result = GetChainExceptionTexts(e, textExtractor, dones).ToList();
            // Children already listed through the aggregate's InnerException, which is its first
            // child, are skipped. Each other child gets a header of its Source, a dash and its
            // type name, then its own chain. Example: GetTypes on an aggregate of A and B gives
            // AggregateException, A, "<B.Source>-B", B.
            if (e is AggregateException aggrEx)
            {
                foreach (var innerE in aggrEx.InnerExceptions)
                    if (!dones.Contains(innerE))
                    {
                        dones.Add(innerE);
                        result.Add(innerE.Source + "-" + innerE.GetType().Name);
                        result.AddRange(GetChainExceptionTexts(innerE, textExtractor, dones));
                    }
            }

            return result.ToArray();
        }

        /// <summary>
        /// 取得例外類型
        /// </summary>
        public static string[] GetTypes(Exception e)
        {
            return GetExceptionTexts(e, (ex) => ex.GetType().Name, new HashSet<Exception>());
        }

        /// <summary>
        /// 取得例外訊息
        /// </summary>
        public static string[] GetMessages(Exception e)
        {
            return GetExceptionTexts(e, (ex) => ex.Message, new HashSet<Exception>());
        }

        /// <summary>
        /// Returns e followed by every InnerException down the chain, without the children of an
        /// AggregateException.
        /// </summary>
        private static Exception[] GetChainExceptions(Exception e)
        {
            var result = new List<Exception>(1) { e };
            for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                result.Add(inner);

            return result.ToArray();
        }

        /// <summary>
        /// 取得一個例外的所有例外
        /// </summary>
        public static Exception[] GetExceptions(Exception e)
        {
            var result = GetChainExceptions(e).ToList();
            if (e is AggregateException aggrEx)
            {
                // Children already present, such as the first child reached through the
                // aggregate's InnerException, are skipped; each other child brings its whole
                // chain.
                foreach (var innerE in aggrEx.InnerExceptions)
                    if (!result.Contains(innerE))
                    {
                        // The chain starts with innerE itself.
                        result.AddRange(GetChainExceptions(innerE));
                    }
            }

            return result.ToArray();
        }

        /// <summary>
        /// GetTraces
        /// </summary>
        public static string[] GetTraces(Exception e)
        {
            // Each entry starts with a new line, then the full type name, a colon and the stack
            // trace, which is empty for an exception that was never thrown.
            return GetExceptionTexts(e, (ex) => Environment.NewLine + ex.GetType().FullName +
                ":" + (ex.StackTrace ?? string.Empty), new HashSet<Exception>());
        }

        /// <summary>
        /// 處理例外
        /// </summary>
        public static void ProcessExceptions(IList<Exception>? exceptions)
        {
            // Null or empty does nothing. A single exception is thrown as is; more than one is
            // wrapped in a new AggregateException.
            if (exceptions == null || exceptions.Count == 0) return;

            if (exceptions.Count == 1)
                throw exceptions[0];

            throw new AggregateException(exceptions.ToArray());
        }

        /// <summary>
        /// 記錄例外(不存入 aggregateException)
        /// </summary>
        public static void AddExceptions(IList<Exception> exceptions, Exception newException)
        {
            // Only one level is unwrapped: an aggregate's direct children are added, and an
            // aggregate nested among them stays whole.
            if (newException is AggregateException aggr)
                exceptions.AddRange(aggr.InnerExceptions);
            else
                exceptions.Add(newException);
        }
    }
}
