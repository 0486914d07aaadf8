/*
 * Checks that loaded assemblies marked with CodeSignCheckerAttribute are signed by a certificate
 * whose thumbprint matches the attribute, optionally also asking a caller-supplied trust check.
 * ValidateDomain walks the loaded assemblies and hands each marked file to ValidateAssembly, which
 * throws a CodeSignException built by NewException on the first failure. CodeSignValidateAgent
 * wraps this with logging and rethrows.
 */
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;

namespace PelsaRex.LibX.Core;


public static class SignHelp
{
    /// <summary>
    /// Runs two checks in order: the signer certificate's thumbprint against fingerPrints, ignoring
    /// case, then the winVerifyTrust callback, whose nonzero result fails; without a callback only
    /// the thumbprint is checked.
    /// </summary>
    public static void ValidateAssembly(string executablePath, string fingerPrints, IErrorCodeProvider<CodeSignException.ErrorCodes>? errorProvider =null, 
        Func<string, uint>? winVerifyTrust = null)
    {

        
        try
        {

            using (X509Certificate cert = X509Certificate.CreateFromSignedFile(executablePath))
            {
                using X509Certificate2 cert2 = new X509Certificate2(cert);

                // A mismatch is thrown inside the try, but it is not a CryptographicException, so
                // the catch below lets it through.
                if (string.Compare(cert2.Thumbprint, fingerPrints, true) != 0)
                {
                    throw CodeSignException.NewException(executablePath, CodeSignException.ErrorCodes.ThumbprintMismatch, errorProvider);
                }
            }
        }
        catch (System.Security.Cryptography.CryptographicException ex)
        {
            // 0x80092009 is the error for a file with no signature, reported as NoSignInfo; other
            // cryptographic errors go on to the trust callback, and without one are reported the same way.
            if (ex.HResult == unchecked((int)0x80092009) || winVerifyTrust == null)
            {
                throw CodeSignException.NewException(executablePath, CodeSignException.ErrorCodes.NoSignInfo, errorProvider);
            }
        }

        // When the certificate could not be read for a reason other than a missing signature,
        // control reaches here with the thumbprint unchecked and the callback alone decides.
        uint? hr = winVerifyTrust?.Invoke(executablePath);

        if (hr.HasValue && hr.Value != 0u)
        {
            throw CodeSignException.NewException(executablePath, CodeSignException.ErrorCodes.VerifyTrustError, errorProvider, hr.Value);
        }
    }

    public static void ValidateDomain(IErrorCodeProvider<CodeSignException.ErrorCodes>? errorProvider = null,
        Func<string, uint>? winVerifyTrust = null)
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            // Dynamic and in-memory assemblies have no file to read a signature from and are
            // skipped, as are assemblies without a fingerprint attribute.
            if (assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location))
            {
                continue;
            }


            CodeSignCheckerAttribute? codeSignChecker = GetCodeSignChecker(assembly);
            var fingerPrint = codeSignChecker?.FingerPrint;

            if (string.IsNullOrEmpty(fingerPrint))
            {
                continue;
            }

            // The first failing assembly throws and ends the walk, so later assemblies go
            // unchecked.
            ValidateAssembly(assembly.Location, fingerPrint, errorProvider, winVerifyTrust);

        }
    }


    internal static CodeSignCheckerAttribute? GetCodeSignChecker(System.Reflection.Assembly assembly)
    {

        return assembly.GetCustomAttributes<CodeSignCheckerAttribute>().Where(A=>!string.IsNullOrEmpty(A.FingerPrint)).FirstOrDefault();
    }
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
public class CodeSignCheckerAttribute : Attribute
{
    public CodeSignCheckerAttribute(string fingerPrint)
    {
        FingerPrint = fingerPrint;
    }
    
    public string FingerPrint { get; }
}

public class CodeSignException : Exception, IErrorCodeException
{
    public enum ErrorCodes
    {
        ThumbprintMismatch = 1,

        NoSignInfo = 2,

        VerifyTrustError = 3,
    }

    public string ErrorCode
    {
        get;
    }

    public string AssemblyName
    {
        get;
    }

    public static CodeSignException NewException(string assemblyName, ErrorCodes error, IErrorCodeProvider<ErrorCodes>? errorProvider, uint? extraCode = null)
    {
        // The code string comes from ErrorCodeProvider for the enum value and optional provider;
        // an extra code such as a trust result of 5 is appended as ":5" before formatting.
        var errorCode =  ErrorCodeProvider<ErrorCodes>.GetErrorCode(errorProvider, error);
        string fileName = Path.GetFileName(assemblyName);
        return new CodeSignException(fileName, errorCode, string.Format(Resources.Strings.CodeSignValidatorErrorDetail, fileName, errorCode
       + ( extraCode.HasValue? $":{extraCode.Value}" : String.Empty)));
    }

    /// <summary>
    /// Only the file name, not the full path, is appended to the message and stored in
    /// AssemblyName.
    /// </summary>
    public CodeSignException(string assemblyName, string errorCode,string message) : base(message+Path.GetFileName(assemblyName))
    {
        AssemblyName = Path.GetFileName(assemblyName);
        ErrorCode = errorCode;
    }
}

public class CodeSignValidateAgent
{
    private readonly Func<string, uint>? WinVerifyTrust;

    private readonly IErrorCodeProvider<CodeSignException.ErrorCodes>? ErrorProvider;


    private readonly Microsoft.Extensions.Logging.ILogger<CodeSignValidateAgent>? Logger;

    private readonly Logging.AppBizLogAgent? BizLogAgent;

    public interface IWinVerifyTrust
    {
        uint Verify(string fileName);
    }


    public CodeSignValidateAgent(Func<string, uint>? winVerifyTrust=null, IErrorCodeProvider< CodeSignException.ErrorCodes>? errorProvider = null,
        Microsoft.Extensions.Logging.ILogger<CodeSignValidateAgent>? logger = null, Logging.IBizLogAgentEnabler? bizLogEnabler = null)
    {
        WinVerifyTrust = winVerifyTrust;
        this.Logger= logger;
        this.ErrorProvider = errorProvider;
        this.BizLogAgent = bizLogEnabler?.Enable<Logging.AppBizLogAgent>(new ());
    }

    /// <summary>
    /// Adapts an IWinVerifyTrust object to the delegate form; this path never enables business
    /// logging.
    /// </summary>
    public CodeSignValidateAgent(IWinVerifyTrust? winVerifyTrust = null, IErrorCodeProvider<CodeSignException.ErrorCodes>? errorProvider = null,
        Microsoft.Extensions.Logging.ILogger<CodeSignValidateAgent>? logger = null):this(winVerifyTrust == null? null: winVerifyTrust.Verify, errorProvider, logger, null)
    {
    }
 


    /// <summary>
    /// Because the method is async void, the rethrown exception does not reach the caller; it is
    /// raised on the synchronization context current at the call, or on the thread pool if there is
    /// none.
    /// </summary>
    public async void Validate()
    {
        try
        {

            SignHelp.ValidateDomain(ErrorProvider, WinVerifyTrust);
        }
        catch (CodeSignException e)
        {
            if (BizLogAgent != null)
            {
                // The business log entry is awaited before the unhandled-exception log and the
                // error log, and the exception is then rethrown unchanged.
                await BizLogAgent.DoLoggingActionAsync(Logging.Events.CodeSign, [e]).ConfigureAwait(false);
                BizLogAgent.DoLogUnhandledException(e);
            }
            Logger?.LogError(e, Resources.Strings.CodeSignValidatorError);
            throw;
        }
    }
}
