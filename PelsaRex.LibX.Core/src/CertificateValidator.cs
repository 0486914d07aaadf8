/*
 * Lets a subclass write one Validate method and exposes it in two delegate shapes: the
 * RemoteCertificateValidationCallback used by SslStream, and the four-argument function used by
 * HttpClientHandler.
 */
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace PelsaRex.LibX.Core
{
    public abstract class CertificateValidator
    {
        /// <summary>
        /// 驗證
        /// </summary>
        protected abstract bool Validate(HttpRequestMessage message, X509Certificate? certificate,
            X509Chain? chain, SslPolicyErrors sslpolicyerrors);

        /// <summary>
        /// Validator
        /// </summary>
        public RemoteCertificateValidationCallback Validator => Validate;

        /// <summary>
        /// HttpValidator
        /// </summary>
        public Func<HttpRequestMessage, X509Certificate2?, X509Chain?, SslPolicyErrors, bool> HttpValidator => HttpValidate;

        /// <summary>
        /// The socket-level callback has no HTTP request, so subclasses receive null for message
        /// here and must allow for it.
        /// </summary>
        private bool Validate(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslpolicyerrors)
        {
            return Validate(null, certificate, chain, sslpolicyerrors);
        }

        private bool HttpValidate(HttpRequestMessage message, X509Certificate2? certificate,
            X509Chain? chain, SslPolicyErrors sslpolicyerrors)
        {
            return Validate(message, certificate, chain, sslpolicyerrors);
        }
    }
}
