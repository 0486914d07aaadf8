/*
 * Gives typed access to a log entry's extended-property dictionary without copying it. Every read
 * and write goes to the wrapped dictionary, so several wrappers over one entry see the same data.
 * Built-in values live under keys prefixed with an underscore, such as "_LoginAccount", and
 * exception data lives under "Exp." keys. Setting a value to null removes its key, so null is
 * never stored and reading a missing key returns null. The write-only Exception property flattens
 * an exception chain into message, type, trace and data entries, and IsException and
 * AssignedSeverity feed the agent's severity rule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PelsaRex.LibX.Core.License;

namespace PelsaRex.LibX.Core.Logging;

public class BizLogEntryProperties
{
    private readonly IDictionary<string, object> ExtendedProperties;

    public BizLogEntryProperties(IDictionary<string, object> extendedProperties)
    {
        ExtendedProperties = extendedProperties;
    }

    /// <summary>
    /// Shares the other wrapper's dictionary rather than copying it.
    /// </summary>
    public BizLogEntryProperties(BizLogEntryProperties entryProperty)
        : this(entryProperty.ExtendedProperties)
    {
    }

    public object? this[string key]
    {
        get
        {
            try
            {
                return ExtendedProperties[key];
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }
        set
        {
            if (value == null)
            {
                ExtendedProperties.Remove(key);
            }
            else
            {
                ExtendedProperties[key] = value;
            }
        }
    }

    protected static string GetSlotName(string name) => "_" + name;

    #region LoginAccount

    public string? LoginAccount
    {
        get => this[GetSlotName("LoginAccount")] as string;
        set => this[GetSlotName("LoginAccount")] = value?.ToString();
    }

    /// <summary>
    /// 同步登入帳號
    /// </summary>
    public virtual void SyncLoginUser()
    {
        LoginAccount = LoggingContext.Default?.LoginAccount;
    }

    #endregion LoginAccount

    #region Program

    public string? Program
    {
        get => this[GetSlotName("Program")] as string;
        set => this[GetSlotName("Program")] = value?.ToString();
    }

    public string? FunctionName
    {
        get => this[GetSlotName("FunctionName")] as string;
        set => this[GetSlotName("FunctionName")] = value?.ToString();
    }

    public string? FunctionId
    {
        get => this[GetSlotName("FunctionId")] as string;
        set => this[GetSlotName("FunctionId")] = value?.ToString();
    }

    /// <summary>
    /// 同步Programcode，如果沒有，則預設為應用程式名就是
    /// </summary>
    public virtual void SyncProgram()
    {
        // Falls back to the application name when there is no context or no program name; a null
        // function leaves its keys removed.
        Program = LoggingContext.Default?.ProgramName ?? LoggingContext.AppName;
        FunctionName = LoggingContext.LogFunc?.Name;
        FunctionId = LoggingContext.LogFunc?.Id;
    }

    #endregion Program

    #region Exception

    private string? ExceptionType
    {
        get => this[GetSlotName("ExceptionType")] as string;
        set => this[GetSlotName("ExceptionType")] = value?.ToString();
    }

    private string? ExceptionMessage
    {
        get => this[GetSlotName("ExceptionMessage")] as string;
        set => this[GetSlotName("ExceptionMessage")] = value?.ToString();
    }

    private string? ExceptionTrace
    {
        get => this[GetSlotName("ExceptionTrace")] as string;
        set => this[GetSlotName("ExceptionTrace")] = value?.ToString();
    }

    /// <summary>
    /// True once a non-empty exception message is stored; the other exception slots don't count.
    /// </summary>
    public bool IsException => !string.IsNullOrEmpty(ExceptionMessage);
    public Severities? AssignedSeverity { get => this[SlotKeys.Severity] as Severities?; set => this[SlotKeys.Severity] = value; }

    /// <summary>
    /// Example: data key "OrderId" is stored under "Exp.OrderId", with no underscore prefix.
    /// </summary>
    private string GetExceptionDataSlot(string expDataKey) => "Exp." + expDataKey;

    private void SetExceptionData(Exception e)
    {
        foreach (DictionaryEntry pair in e.Data)
        {
            // Only non-null keys are stored, and a null value becomes an empty string; a later
            // exception overwrites an earlier one that has the same key.
            string? key = pair.Key?.ToString();
            if (key != null)
                this[GetExceptionDataSlot(key)] = pair.Value?.ToString() ?? string.Empty;
        }
    }

    private static class SlotKeys
    {
        public const string Severity = "_Severity";
    }

    public Exception? Exception
    {
        set
        {
            if (value == null)
            {
                // Clears only the message, type and trace; the "Exp." data slots and the severity
                // stay.
                ExceptionMessage = ExceptionType = ExceptionTrace = null;
                return;
            }

            ExceptionMessage = string.Join(Environment.NewLine, ExceptionHelp.GetMessages(value));
            // License exceptions record just the message and leave type, trace and data unset.
            if (value is LicenseException) return;

            ExceptionType = string.Join(";", ExceptionHelp.GetTypes(value));
            ExceptionTrace = string.Join(Environment.NewLine, ExceptionHelp.GetTraces(value));

            foreach (var e in ExceptionHelp.GetExceptions(value))
            {
                SetExceptionData(e);
            }
        }
    }

    #endregion Exception
}
