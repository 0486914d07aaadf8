namespace PelsaRex.LibX.Core.Logging;

/// <summary>
/// Event ids that AppBizLogAgent logs, taken from BizLogDefines.EventIds.
/// </summary>
public static class Events
{
    public const int AppStart = (int)BizLogDefines.EventIds.ApplicationStart;
    public const int AppNormalShutdown = (int)BizLogDefines.EventIds.ApplicationStop;
    public const int UnhandledException = (int)BizLogDefines.EventIds.UnhandledException;

    /// <summary>
    /// A LicenseException is logged under this id.
    /// </summary>
    public const int UnhandledException2 = (int)BizLogDefines.EventIds.ViolateLicense;
    public const int CodeSign = (int)BizLogDefines.EventIds.CodeSignError;
    public const int FunctionErrorExit = (int)BizLogDefines.EventIds.SystemErrorId;
}
