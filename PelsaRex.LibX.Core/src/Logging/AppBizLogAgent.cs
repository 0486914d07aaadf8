/*
 * Extends the base logging agent with application-level events. It formats start, shutdown,
 * function-failure and exception messages with the application name, copies caller-supplied
 * key/value pairs onto start and shutdown entries, and sorts unhandled exceptions into three event
 * ids. For those three events the exception is the first argument, and GetException hands it to
 * the base pipeline, which records it and raises the severity. Only the plain unhandled-exception
 * event is checked against the bypass list, so license and code-signing failures are never
 * suppressed by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelsaRex.LibX.Core.License;

namespace PelsaRex.LibX.Core.Logging;

public class AppBizLogAgent : BizLogAgent
{
    /// <summary>
    /// Exception types whose unhandled occurrences, subclasses included, are not logged; it starts
    /// with thread-abort and access-violation.
    /// </summary>
    private readonly List<Type> BypassExceptions = [];

    public void AddBypass<T>() where T : Exception
    {
        BypassExceptions.Add(typeof(T));
    }

    public AppBizLogAgent()
    {
        AddBypass<System.Threading.ThreadAbortException>();
        AddBypass<System.AccessViolationException>();
    }

    protected override Exception GetException(int eventId, IReadOnlyList<object> args)
    {
        if (eventId is Events.UnhandledException or Events.UnhandledException2 or Events.CodeSign)
        {
            return (Exception)args[0];
        }

        return base.GetException(eventId, args);
    }

    protected override string InitMessage(int eventId, string messageToken, IReadOnlyList<object> args)
    {
        // Placeholder {0} is the application name. {1} is the exception message for exception
        // events, or the text of args[0] for FunctionErrorExit, with null giving an empty string.
        return eventId switch
        {
            Events.AppStart or Events.AppNormalShutdown => string.Format(messageToken, LoggingContext.AppName),
            Events.UnhandledException or Events.UnhandledException2 or Events.CodeSign =>
                          string.Format(messageToken, LoggingContext.AppName, GetException(eventId, args).Message),
            Events.FunctionErrorExit => string.Format(messageToken, LoggingContext.AppName, args[0]?.ToString() ?? string.Empty),
            _ => base.InitMessage(eventId, messageToken, args),
        };
    }

    protected override bool IsLogging(int eventId, IReadOnlyList<object> args)
    {
        if (BypassExceptions.Count == 0) return base.IsLogging(eventId, args);
        if (eventId == Events.UnhandledException)
        {
            Type Error = GetException(eventId, args).GetType();
           // Example: with AccessViolationException listed, an exception of exactly that type or
           // of any subclass makes this return false.
           if (BypassExceptions.Where((Type Exp) => Error == Exp || Error.IsSubclassOf(Exp)).Any()) return false;
            return base.IsLogging(eventId, args);
        }
        return base.IsLogging(eventId, args);
    }

    protected override void InitLogEntryProperties(int eventId, BizLogEntryProperties properties, IReadOnlyList<object> args)
    {
        base.InitLogEntryProperties(eventId, properties, args);
        switch (eventId)
        {
            case Events.AppStart:
            case Events.AppNormalShutdown:
                {
                    if (!ArrayHelp.IsEmpty(args))
                    {
                        var otherText = args[0] as KeyValuePair<string, string>[];
                        if (!ArrayHelp.IsEmpty(otherText))
                        {
                            foreach (var pair in otherText)
                            {
                                // Pairs with an empty key or an empty value are skipped rather
                                // than stored.
                                if (string.IsNullOrEmpty(pair.Key) || (string.IsNullOrEmpty(pair.Value))) continue;
                                properties[pair.Key] = pair.Value;
                            }
                        }
                    }
                }
                break;
        }
    }

    public virtual async void DoLogUnhandledException(Exception exception)
    {
        // The first matching case decides the event id, so an exception that is neither type falls
        // to the plain unhandled event.
        switch (exception)
        {
            case LicenseException:
                await DoLoggingActionAsync(Events.UnhandledException2, [exception]).ConfigureAwait(false);
                break;
            case CodeSignException:
                await DoLoggingActionAsync(Events.CodeSign, [exception]).ConfigureAwait(false);
                break;
            default:
                await DoLoggingActionAsync(Events.UnhandledException, [exception]).ConfigureAwait(false);
                break;
        }
    }
}
