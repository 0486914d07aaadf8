/*
 * Tests the certificate helpers. They create self-signed certificates, create and reload a
 * self-sign pfx file chosen by the URL's scheme, find certificates by subject in a real user
 * store, accept peers by public key only, and validate a file's signer by thumbprint and trust.
 * Each failure maps to an offset error code. The last test makes a code-sign validation fail and
 * checks that its exception reaches a captured synchronization context and that its entries reach
 * a recording business logger under the CodeSign event.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;
using PelsaRex.LibX.Core;
using PelsaRex.LibX.Core.Certificate;
using PelsaRex.LibX.Core.Logging;

// The test assembly asks for a signature it lacks, so CodeSignValidateAgent has a failure to log.
[assembly: CodeSignChecker("0000")]

namespace PelsaRex.Tests;

public class CertificateTests
{
    /// <summary>
    /// Builds an in-memory configuration from key/value pairs, so each test sets only the keys it
    /// reads. A test can also replace the whole configuration later.
    /// </summary>
    static ConfigurationManager Config(params (string Key, string Value)[] values)
    {
        var config = new ConfigurationManager();
        config.AddInMemoryCollection(values.Select(v => new KeyValuePair<string, string?>(v.Key, v.Value)));
        return config;
    }

    [Fact]
    public void CreateSelfSignedCertificate_HasSubjectAndValidity()
    {
        using var cert = CertificateHelp.CreateSelfSignedCertificate("CN=pelsarex-test", 2);

        Assert.Equal("CN=pelsarex-test", cert.Subject);
        // The validity of 2 years means NotAfter falls on today's local date two years on. Only
        // the date part is compared.
        Assert.Equal(DateTime.Now.AddYears(2).Date, cert.NotAfter.Date);
        Assert.True(cert.HasPrivateKey);
    }

    [Fact]
    public void GetSelfCertificate_CreatesSavesThenLoadsThePfx_HttpGivesOnlyTheEndpoint()
    {
        // The "sub" folder doesn't exist yet, so the file check below also shows that saving
        // creates missing folders.
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "sub", "self.pfx");
        var context = new CertificateHelp.CertConfigContext
        {
            Config = Config(("Url", "https://localhost:5443")), UrlKey = "Url", CertificateKey = "Cert",
            SelfSignFile = file, SelfSignPIN = "pin", SelfSignSubject = "CN=self",
        };

        // No file exists yet, so a certificate is created and saved. The https URL yields the
        // endpoint: localhost maps to loopback, with port 5443.
        using var created = CertificateHelp.GetSelfCertificate(context, out var endpoint);
        Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5443), endpoint);
        Assert.Equal("CN=self", created!.Subject);
        Assert.True(File.Exists(file));
        // The second call finds the pfx, and the matching thumbprint shows it was loaded, not made
        // again.
        using var loaded = CertificateHelp.GetSelfCertificate(context, out _);
        Assert.Equal(created.Thumbprint, loaded!.Thumbprint);

        context.Config = Config(("Url", "http://0.0.0.0:8080"));
        Assert.Null(CertificateHelp.GetSelfCertificate(context, out endpoint));
        Assert.Equal(new IPEndPoint(IPAddress.Any, 8080), endpoint);
    }

    [Fact]
    public void LoadCertificate_FindsBySubjectInTheConfiguredStore_NothingWithoutSection_GetSelfCertificateHonoursValidOnly()
    {
        // A unique subject per run keeps any other certificate in the user's My store from
        // matching.
        var subject = "pelsarex-store-" + Guid.NewGuid().ToString("N");
        using var cert = CertificateHelp.CreateSelfSignedCertificate("CN=" + subject, 1);
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(cert);
        // The finally block removes the certificate from the real store even when an assertion
        // fails.
        try
        {
            // The Cert section names subject, store and location. validOnly is false because this
            // self-signed certificate is not trusted, as the ValidOnly steps below show.
            var config = Config(("Cert:Subject", subject), ("Cert:Store", "My"), ("Cert:Location", "CurrentUser"), ("Url", "https://localhost:5443"));
            Assert.True(CertificateHelp.IsCertificateExist(config, "Cert", validOnly: false));
            Assert.Equal(cert.Thumbprint, CertificateHelp.LoadCertificate(config, "Cert", validOnly: false)!.Thumbprint);
            // An absent section gives false and null, not an exception.
            Assert.False(CertificateHelp.IsCertificateExist(config, "Missing"));
            Assert.Null(CertificateHelp.LoadCertificate(config, "Missing"));

            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "self.pfx");
            var context = new CertificateHelp.CertConfigContext
            {
                Config = config, UrlKey = "Url", CertificateKey = "Cert", SelfSignFile = file, SelfSignSubject = "CN=self", ValidOnly = false,
            };
            // With ValidOnly false the store certificate counts as found, so nothing is created
            // and no file is written. With ValidOnly true the untrusted store certificate is
            // passed over, and a self-signed one is created and saved.
            Assert.Null(CertificateHelp.GetSelfCertificate(context, out _));
            Assert.False(File.Exists(file));
            context.ValidOnly = true;
            using var created = CertificateHelp.GetSelfCertificate(context, out _);
            Assert.NotNull(created);
            Assert.True(File.Exists(file));
        }
        finally
        {
            store.Remove(cert);
        }
    }

    [Fact]
    public void CertificatePublicKeyValidator_AcceptsListedKeyOnly()
    {
        using var listed = CertificateHelp.CreateSelfSignedCertificate("CN=listed", 1);
        using var other = CertificateHelp.CreateSelfSignedCertificate("CN=other", 1);
        // The validator is built from public-key strings, so only the key decides, not the subject
        // or chain.
        var validator = new CertificatePublicKeyValidator([listed.GetPublicKeyString()]);

        // The listed key passes despite chain errors, and another key fails even with no policy
        // errors: the SslPolicyErrors value doesn't change the result.
        Assert.True(validator.Validator(this, listed, null, SslPolicyErrors.RemoteCertificateChainErrors));
        Assert.False(validator.Validator(this, other, null, SslPolicyErrors.None));
        // HttpValidator applies the same rule with the HttpRequestMessage sender that an HTTP
        // handler callback supplies.
        Assert.True(validator.HttpValidator(new HttpRequestMessage(), listed, null, SslPolicyErrors.None));
        Assert.False(validator.HttpValidator(new HttpRequestMessage(), other, null, SslPolicyErrors.None));
    }

    [Fact]
    public void ValidateAssembly_ChecksThumbprintAndTrust()
    {
        using var cert = CertificateHelp.CreateSelfSignedCertificate("CN=signer", 1);
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "signed.cer");
        File.WriteAllBytes(file, cert.Export(X509ContentType.Cert));
        // Offset 100 makes each error code 100 plus the enum value, which gives the "101", "102"
        // and "103" below.
        var provider = new ErrorCodeProvider<CodeSignException.ErrorCodes>(100);

        // A lower-case thumbprint is accepted, so the thumbprint comparison ignores case.
        SignHelp.ValidateAssembly(file, cert.Thumbprint.ToLowerInvariant());

        // A wrong thumbprint gives 101, and AssemblyName holds the file name without its folder.
        var mismatch = Assert.Throws<CodeSignException>(() => SignHelp.ValidateAssembly(file, "00", provider));
        Assert.Equal("101", mismatch.ErrorCode);
        Assert.Equal("signed.cer", mismatch.AssemblyName);

        // The last argument is a trust check. Returning 7 fails validation with code 103 and puts
        // "103:7" in the message.
        var untrusted = Assert.Throws<CodeSignException>(() => SignHelp.ValidateAssembly(file, cert.Thumbprint, provider, _ => 7));
        Assert.Equal("103", untrusted.ErrorCode);
        Assert.Contains("103:7", untrusted.Message);

        // A plain text file has no certificate to read, which gives 102.
        var unreadable = Path.Combine(Path.GetDirectoryName(file)!, "plain.txt");
        File.WriteAllText(unreadable, "not signed");
        Assert.Equal("102", Assert.Throws<CodeSignException>(() => SignHelp.ValidateAssembly(unreadable, cert.Thumbprint, provider)).ErrorCode);
    }

    /// <summary>
    /// Takes what an async void method throws.
    /// </summary>
    class CatchingContext : SynchronizationContext
    {
        public Exception? Caught;
        public override void Post(SendOrPostCallback d, object? state)
        {
            // The callback runs inline and its exception is stored. This lets the test read the
            // failure on the same thread once Validate has returned.
            try { d(state); } catch (Exception e) { Caught = e; }
        }
    }

    [Fact]
    public void CodeSignValidateAgent_LogsTheFailureThroughItsBizLogger()
    {
        var logger = new RecordingBizLogger();
        // The CodeSign event's token "{0}: {1}" is filled with the app name and the exception
        // message, as the last assertion expects.
        var enabler = RecordingBizLogger.Enabler(logger, (Events.CodeSign, "{0}: {1}"));
        // The trust check returns 9, a nonzero result, so validation fails.
        var agent = new CodeSignValidateAgent(_ => 9u, null, null, enabler);
        var context = new CatchingContext();
        // The previous context is restored in finally so later code on this thread isn't affected.
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            // Validate returns normally. Its failure shows up only through the context and the
            // logger.
            agent.Validate();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }

        Assert.IsType<CodeSignException>(context.Caught);
        Assert.NotEmpty(logger.Entries);
        // Every recorded entry carries the CodeSign id, so no other event is logged.
        Assert.All(logger.Entries, e => Assert.Equal(Events.CodeSign, e.EventId));
        Assert.Equal($"{LoggingContext.AppName}: {context.Caught!.Message}", logger.Entries[0].Message);
    }
}
