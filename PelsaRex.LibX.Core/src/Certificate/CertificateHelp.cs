/*
 * Supplies an X509 certificate for a service endpoint from configuration, the OS certificate
 * store, a PFX file or fresh self-signing. GetSelfCertificate drives the flow: it reads a URL and,
 * only for https, checks the store through IsCertificateExist, which like LoadCertificate runs its
 * callback on the result of _FindCertificates. Without a store match it reuses an unexpired PFX
 * file, or else creates a certificate with CreateSelfSignedCertificate and writes it back to that
 * file. Store lookups need a configuration section with a Subject key, while Store and Location
 * are optional.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.Configuration;

namespace PelsaRex.LibX.Core.Certificate;

public static class CertificateHelp
{
    /// <summary>
    /// Builds a 2048-bit RSA certificate signed with SHA-256 that is not a CA and is limited to
    /// signing and key encipherment. It carries two extended key usages and alternative names for
    /// this machine and both loopback addresses. With validYear 30 it is valid from one day before
    /// now until 30 years after now.
    /// </summary>
    public static X509Certificate2 CreateSelfSignedCertificate(string subjectName, int validYear)
    {
        using var rsa = RSA.Create(2048); // 2048, or 4096

        var request = new CertificateRequest(subjectName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

        // https://learn.microsoft.com/en-us/dotnet/api/system.security.cryptography.x509certificates.certificaterequest.certificateextensions
        request.CertificateExtensions.Add(
            new X509BasicConstraintsExtension(false, false, 0, false));

        request.CertificateExtensions.Add(
            new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));

        request.CertificateExtensions.Add(
           new X509EnhancedKeyUsageExtension(
               new OidCollection { new Oid("1.3.6.1.5.5.7.3.1"), new("1.3.6.1.5.5.7.3.2") }, false));

        request.CertificateExtensions.Add(
            new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

        var sanBuilder = new SubjectAlternativeNameBuilder();

        // The host name lookup can fail on machines without working DNS; the failure is dropped so
        // the machine name and loopback entries below are still added.
        try
        {
            var hostName = Dns.GetHostEntry(string.Empty).HostName;

            sanBuilder.AddDnsName(hostName);
        }
        catch
        {
            // Ignore exceptions
        }

        sanBuilder.AddDnsName(System.Environment.MachineName);
        sanBuilder.AddIpAddress(IPAddress.Loopback);
        sanBuilder.AddIpAddress(IPAddress.IPv6Loopback);
        request.CertificateExtensions.Add(sanBuilder.Build(critical: false));

        //Fail when Certificate expire (at least, Max bias 48Hours, for avoiding simple timezone change)
        return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(validYear)); 
    }

    /// <summary>
    /// Shared store search: a missing section or a missing Subject value passes null to doFunc
    /// instead of throwing. doFunc runs while the store is still open, and its result is what this
    /// method returns.
    /// </summary>
    static T _FindCertificates<T>(IConfigurationManager config, string section, bool validOnly, Func<X509Certificate2Collection?, T> doFunc)
    {
        var sc = config.GetSection(section);

        if (!sc.Exists())
        {
            return doFunc(default);
        }

        var subject = sc["Subject"];

        if (subject is null)
        {
            return doFunc(default);
        }

        // Store defaults to My and Location defaults to LocalMachine when the keys are absent;
        // configured values are read as enum names.
        var storeId = sc.GetValue("Store", StoreName.My);
        var location = sc.GetValue("Location", StoreLocation.LocalMachine);

        using var certStore = new X509Store(storeId, location);

        certStore.Open(OpenFlags.ReadOnly);
        // With validOnly true, Find returns only certificates that currently validate, so an
        // expired or untrusted match counts as absent.
        return doFunc(certStore.Certificates.Find(X509FindType.FindBySubjectName, subject, validOnly));
    }

    public static X509Certificate2? LoadCertificate(IConfigurationManager config, string section, bool validOnly = true)
    {
        // Returns the first match, or null when there is no section, no Subject value or no match.
        return _FindCertificates(config, section, validOnly, (certs) => certs != null ? (certs.Count > 0 ? certs[0] : null) : null);
    }

    public static bool IsCertificateExist(IConfigurationManager config, string section, bool validOnly = true)
    {
        return _FindCertificates(config, section, validOnly, (certs) => certs != null && certs.Count > 0);
    }

    /// <summary>
    /// Settings for GetSelfCertificate: UrlKey and CertificateKey are configuration keys,
    /// SelfSignFile and SelfSignPIN locate and protect the PFX copy, and SelfSignYear sets the
    /// lifetime of newly created certificates.
    /// </summary>
    public class CertConfigContext
    {
        public required IConfigurationManager Config;
        public required string UrlKey;
        public required string CertificateKey;
        public string? SelfSignFile;
        public string? SelfSignPIN;
        public required string SelfSignSubject;
        public bool ValidOnly = true;
        public int SelfSignYear = 30; //About 30y
    }

    /// <summary>
    /// Returns null with servicePoint null when the URL setting is empty. For http URLs, and for
    /// https when the store holds a match, it returns null with servicePoint set. A certificate is
    /// returned only when it comes from the PFX file or is newly created. A malformed URL throws
    /// from the Uri constructor.
    /// </summary>
    public static X509Certificate2? GetSelfCertificate(CertConfigContext context, out IPEndPoint? servicePoint)
    {
        var url = context.Config.GetValue<string?>(context.UrlKey);

        servicePoint = default;

        if (string.IsNullOrEmpty(url))
        {
            return default;
        }

        var uri = new Uri(url);
        servicePoint = uri.ToIPEndPoint();
        var requireCert = uri.Scheme == Uri.UriSchemeHttps;
        X509Certificate2? myCert = default;

        if (requireCert)
        {
            bool hasCert = false;

            // Store access errors count as no certificate, so the method falls back to the file or
            // to self-signing.
            try
            {
                hasCert = IsCertificateExist(context.Config, context.CertificateKey, context.ValidOnly);
            }
            catch
            {
                // ignore exceptions (storage issue)
            }

            if (!hasCert)
            {
                // Because no any trusted certificate, try user signiture
                if (!string.IsNullOrEmpty(context.SelfSignFile) && System.IO.File.Exists(context.SelfSignFile))
                {
                    // The PIN may be null for an unprotected file; a wrong PIN makes this
                    // constructor throw out of the method.
                    myCert = new X509Certificate2(context.SelfSignFile, context.SelfSignPIN);

                    // An expired certificate from the file is discarded, so a new one is created
                    // and, because reCreate becomes true, the file is overwritten below.
                    if (DateTime.Now > myCert.NotAfter)
                    {
                        myCert = default;
                    }
                }

                bool reCreate = false;

                if (myCert is null)
                {
                    myCert = CreateSelfSignedCertificate(context.SelfSignSubject, context.SelfSignYear);
                    reCreate = true;
                }

                //Storage new if required
                if (reCreate && !string.IsNullOrEmpty(context.SelfSignFile))
                {
                    var dir = System.IO.Path.GetDirectoryName(context.SelfSignFile);

                    if (!string.IsNullOrEmpty(dir))
                    {
                        System.IO.Directory.CreateDirectory(dir);
                    }

                    System.IO.File.WriteAllBytes(context.SelfSignFile,
                        myCert.Export(X509ContentType.Pfx, context.SelfSignPIN));
                }
            }
        }

        return myCert;
    }
}
