using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.SupportFramework.ServiceManager.Utilities
{
    /// <summary>
    /// For its lifetime, the server certificates of the given request are validated by the
    /// framework's rule: only a certificate without policy errors is accepted. Disposing restores
    /// the request's validation that was in place. Without a request it only offers the rule.
    /// </summary>
    public sealed class ServerCertificateValidationScope : IDisposable
    {
        readonly HttpWebRequest request;
        readonly RemoteCertificateValidationCallback previous;

        public ServerCertificateValidationScope(HttpWebRequest request = null)
        {
            this.request = request;
            if (request != null)
            {
                previous = request.ServerCertificateValidationCallback;
                request.ServerCertificateValidationCallback = ValidateSSLCertificate;
            }
        }

        public bool ValidateSSLCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public void Dispose()
        {
            if (request != null)
                request.ServerCertificateValidationCallback = previous;
        }
    }
}
