namespace PelsaRex.LibX.Core.License;

/// <summary>
/// A licence check failed. AppBizLogAgent logs it under its own event, and
/// BizLogEntryProperties records only its message.
/// </summary>
public class LicenseException(string message) : Exception(message)
{
}
