using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.SupportFramework.ServiceManager.Utilities
{
    /// <summary>
    /// For its lifetime, the server certificates of the request (of every request when none is
    /// given) are validated by the framework's rule: only a certificate without policy errors is
    /// accepted. Disposing restores the validation that was in place.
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
            else
            {
                previous = ServicePointManager.ServerCertificateValidationCallback;
                ServicePointManager.ServerCertificateValidationCallback = ValidateSSLCertificate;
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
            else
                ServicePointManager.ServerCertificateValidationCallback = previous;
        }
    }
}
