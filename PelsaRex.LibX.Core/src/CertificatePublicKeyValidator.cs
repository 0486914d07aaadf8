/*
 * Accepts a server certificate only when its public key, as the hex string from
 * GetPublicKeyString, equals one of the keys given at construction.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// 憑證用自己的CA驗證
    /// </summary>
    public class CertificatePublicKeyValidator : CertificateValidator
    {
        private readonly List<string> PublicKeys = new();

        /// <summary>
        /// 憑證用自己的CA驗證
        /// </summary>
        public CertificatePublicKeyValidator(string[] publicKeys)
        {
            PublicKeys.AddRange(publicKeys);
        }

        /// <summary>
        /// 驗證
        /// </summary>
        protected override bool Validate(HttpRequestMessage message, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslpolicyerrors)
        {
            // The comparison is exact and case-sensitive; a null certificate is compared as an
            // empty string.
            return PublicKeys.Contains(certificate?.GetPublicKeyString() ?? string.Empty);
        }
    }
}
