using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.SupportFramework.ServiceManager.Utilities
{
    /// <summary>
    /// Server certificate check for the framework's HTTPS calls: a certificate passes only when the
    /// system finds no error in it. Made with a request, the scope sets the check on that request
    /// until it is disposed.
    /// </summary>
    public class ServerCertificateValidationScope : IDisposable
    {
        readonly HttpWebRequest request;

        public ServerCertificateValidationScope()
        {
        }

        public ServerCertificateValidationScope(HttpWebRequest request)
        {
            this.request = request;
            request.ServerCertificateValidationCallback = ValidateSSLCertificate;
        }

        public bool ValidateSSLCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public void Dispose()
        {
            if (request != null)
                request.ServerCertificateValidationCallback = null;
        }
    }
}
