/*
 * Runs the shared pipeline that turns an event id and its arguments into a written log entry. It
 * filters the event, creates the entry from the configured template, lets subclasses add
 * properties and format the message, attaches any exception, settles the severity, and then hands
 * the entry to the logger. Subclasses take part only through the four virtual hooks, which are
 * called in that fixed order. Until an Enabler has supplied a logger and an entry creator, every
 * call returns a completed task and logs nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace PelsaRex.LibX.Core.Logging;

/// <summary>
/// bizLogger的代理物件，所有的Logging API都放在這裡
/// </summary>
public abstract class BizLogAgent
{
    #region EnableLogging

    private IBizLogger? Logger;
    private IBizLogEntryCreator? LogEntryCreator;

    /// <summary>
    /// Being nested, it can set the agent's private Logger and LogEntryCreator; this is the only
    /// way LogEnabled becomes true.
    /// </summary>
    public class Enabler(IBizLogger logger, IBizLogEntryCreator logEntryCreator) : IBizLogAgentEnabler
    {
        private readonly IBizLogger Logger = logger;
        private readonly IBizLogEntryCreator LogEntryCreator = logEntryCreator;

        T IBizLogAgentEnabler.Enable<T>(T agent)
        {
            agent.Logger = Logger;
            agent.LogEntryCreator = LogEntryCreator;
            return agent;
        }
    }

    #endregion EnableLogging

    /// <summary>
    /// Read from BizLogOptions.Default once, when the agent is constructed; later changes to the
    /// defaults don't reach existing agents.
    /// </summary>
    private MissingEventIdAction MissingEventIdAction { get; set; } = BizLogOptions.Default.MissingEventIdAction;

    protected virtual Exception? GetException(int eventId, IReadOnlyList<object> args) => null;

    [MemberNotNullWhen(true, nameof(Logger), nameof(LogEntryCreator))]
    public bool LogEnabled => Logger != null & LogEntryCreator != null;

    /// <summary>
    /// 當有任何的Logging事件
    /// </summary>
    protected virtual void InitLogEntryProperties(int eventId, BizLogEntryProperties properties, IReadOnlyList<object> args)
    {
    }

    /// <summary>
    /// 初始化訊息
    /// </summary>
    protected virtual string InitMessage(int eventId, string messageToken, IReadOnlyList<object> args)
    {
        return messageToken;
    }

    protected virtual bool IsLogging(int eventId, IReadOnlyList<object> args) => true;

    public Task DoLoggingActionAsync(int eventId, IReadOnlyList<object>? args = null, CancellationToken cancelToken = default)
    {
        if (!LogEnabled) return Task.CompletedTask;
        if (!IsLogging(eventId, args)) return Task.CompletedTask;
        BizLogEntry? entry = LogEntryCreator.CreateLogEntry(eventId, MissingEventIdAction);
        if (entry == null) return Task.CompletedTask;

        var properties = new BizLogEntryProperties(entry.ExtendedProperties);
        InitLogEntryProperties(eventId, properties, args);
        entry.Message = InitMessage(eventId, entry.Message, args);
        var exp = GetException(eventId, args);

        if (exp != null)
        {
            // An exception already recorded by InitLogEntryProperties is kept, not replaced.
            if (!properties.IsException)
            {
                properties.Exception = exp;
            }
        }

        if (properties.IsException)
        {
            // A recorded exception defaults the severity to Error, but a severity already set by a
            // hook wins.
            properties.AssignedSeverity ??= Severities.Error;
        }

        if (properties.AssignedSeverity != null)
        {
            entry.Severity = properties.AssignedSeverity;
        }

        return Logger.WriteAsync(entry, cancelToken);
    }
}
