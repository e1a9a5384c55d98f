/*
 * Wraps an outgoing TCP connection and, after CreateSslStream, an SSL client stream layered on it.
 * CreateSslStream runs the client handshake; during it the stream calls ValidateServerCertificate
 * to judge the server certificate and ValidateClientCertificate to choose a local certificate. The
 * certificate collection given to CreateSslStream is stored so the server check can use it to
 * build or trust the server chain. Write prefers the SSL stream, ReadSsl reads only through it,
 * and Read always uses the raw network stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using DualConnector.Helpers;
using System.Security.Authentication;
using DualConnector.Exceptions;

namespace DualConnector
{
    class OutputClient
    {
        public TcpClient Client;
        public SslStream SecurityStream;
        /// <summary>
        /// Certificates passed to CreateSslStream; ValidateServerCertificate uses them as an extra
        /// chain store and as the roots it will accept.
        /// </summary>
        private X509Certificate2Collection certCollect;
        private X509Chain certChain;
        
        private readonly OutputParameters paramOut;
        /// <summary>
        /// Starts true; only the three-argument CreateSslStream overload changes it, and the server
        /// check reads it during the handshake.
        /// </summary>
        private bool needCheckServerName;

        public OutputClient()
        {
            Client = null;
            SecurityStream = null;
            certCollect = null;
            needCheckServerName = true;
        }

        public OutputClient(TcpClient client, OutputParameters outParams)
            : this()
        {
            Client = client;
            paramOut = outParams;
        }

        /// <summary>
        /// The flag is set before delegating because the validation callback reads it while the
        /// handshake runs.
        /// </summary>
        public void CreateSslStream(string serverName,
            X509Certificate2Collection certCollection, bool checkName)
        {
            needCheckServerName = checkName;
            CreateSslStream(serverName, certCollection);
        }
        public void CreateSslStream(string serverName,
            X509Certificate2Collection certCollection)
        {
            // Create an SSL stream that will close the client's stream.
            this.SecurityStream = new SslStream(Client.GetStream(), false
                , new RemoteCertificateValidationCallback(ValidateServerCertificate)
                , new LocalCertificateSelectionCallback(ValidateClientCertificate)
            );
            try
            {
                certCollect = certCollection;
                certChain = new X509Chain();
                // paramOut is null after the parameterless constructor, so that path falls back to
                // SSL 3 plus TLS.
                SslProtocols proto = paramOut != null ? paramOut.SslType : SslProtocols.Ssl3 | SslProtocols.Tls;
                LogHelper.GetTrace.TraceWarning("ServerName: {0}", serverName);
                foreach (var v in certCollect)
                {
                    LogHelper.GetTrace.TraceWarning("Certificate information:");
                    LogHelper.GetTrace.TraceWarning("Subject: {0}", v.Subject);
                    LogHelper.GetTrace.TraceWarning("Issuer: {0}", v.Issuer);
                    LogHelper.GetTrace.TraceWarning("Valid from {0} to {1}", v.NotBefore, v.NotAfter);
                }

                LogHelper.GetTrace.TraceWarning("SSL authenticate start. SSL protocol: [{0}]", proto);

                // Both validation callbacks run inside this call; the final false turns off the
                // built-in revocation check.
                SecurityStream.AuthenticateAsClient(serverName, certCollection,
                    proto, false);
                LogHelper.GetTrace.TraceWarning("SSL authenticate succeeded!");
            }
            catch (Exception e)
            {
                LogHelper.GetTrace.TraceError("Auth Exception: {0}", e.Message);
                if (e.InnerException != null)
                {
                    LogHelper.GetTrace.TraceError("Inner exception: {0}", e.InnerException.Message);
                }
                LogHelper.GetTrace.TraceError("Authentication failed - closing the connection.");
                // Closing the client and clearing SecurityStream keeps Write and ReadSsl off the
                // failed stream before the exception is rethrown to the caller.
                Client.Close();
                SecurityStream = null;
                throw;
            }
        }

        /// <summary>
        /// Accepts a clean result at once, rejects a name mismatch only when needCheckServerName is
        /// set, then tries to clear a chain error by rebuilding the chain with the stored
        /// certificates. Example: name mismatch plus chain errors with the flag false and a chain
        /// that builds leaves no flags, so it returns true.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (certificate != null)
                LogHelper.GetTrace.TraceWarning("ValidateServerCertificate. Certificate: {0}",
                    certificate.Subject);

            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                LogHelper.GetTrace.TraceWarning("ValidateServerCertificate. SslPolicy OK!");
                return true;
            }

            LogHelper.GetTrace.TraceError("ValidateServerCertificate. SslPolicyErrors: {0}", sslPolicyErrors);
            if (needCheckServerName
                && (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                LogHelper.GetTrace.TraceError("ValidateServerCertificate. SslPolicyErrors: {0}. Validate failure.", sslPolicyErrors);
                return false;
            }

            // With name checks off, a mismatch is dropped so it cannot fail the final test.
            sslPolicyErrors &= ~(SslPolicyErrors.RemoteCertificateNameMismatch);
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                X509Certificate2 cert2 = new X509Certificate2(certificate);
                X509Chain x509Chain = new X509Chain();
                // Revocation is not checked here, so a chain whose only problems are
                // revocation-related can still build.
                x509Chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                x509Chain.ChainPolicy.ExtraStore.AddRange(this.certCollect);

                if(x509Chain.Build(cert2))
                    sslPolicyErrors &= ~(SslPolicyErrors.RemoteCertificateChainErrors);
                else
                {
                    // ExtraStore is not working. Let's eliminate UntrustedRoot error manualy,
                    // but only for a root that is one of the given certificates
                    bool onlyUntrustedRoot = x509Chain.ChainStatus.All(x => x.Status == X509ChainStatusFlags.UntrustedRoot);
                    // The last chain element is the root, so it is compared by thumbprint with the
                    // stored certificates; an empty chain or a null collection skips this.
                    int count = x509Chain.ChainElements.Count;
                    if (onlyUntrustedRoot && count > 0 && this.certCollect != null)
                    {
                        X509Certificate2 root = x509Chain.ChainElements[count - 1].Certificate;
                        if (this.certCollect.Cast<X509Certificate2>().Any(x => x.Thumbprint == root.Thumbprint))
                            return true;
                    }
                }
            }
            // Any flag still set, such as RemoteCertificateNotAvailable or an unresolved chain
            // error, rejects the certificate.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                LogHelper.GetTrace.TraceWarning("ValidateServerCertificate. SslPolicy OK!");
                return true;
            }
            
            LogHelper.GetTrace.TraceError("ValidateServerCertificate. Certificate error: {0}", sslPolicyErrors);
            return false;
        }

        /// <summary>
        /// Chooses the first local certificate whose issuer matches an acceptable issuer, otherwise
        /// the first local certificate, otherwise null so no client certificate is sent.
        /// </summary>
        public static X509Certificate ValidateClientCertificate(object sender, string targetHost,
            X509CertificateCollection localCertificates, X509Certificate remoteCertificate,
            string[] acceptableIssuers)
        {
            if(targetHost!=null)
                LogHelper.GetTrace.TraceWarning("ValidateClientCertificate. Target host: {0}", targetHost);
            if(acceptableIssuers!=null)
                LogHelper.GetTrace.TraceWarning("ValidateClientCertificate. Local Certificates count: {0}", localCertificates.Count);
            if (remoteCertificate != null)
                LogHelper.GetTrace.TraceWarning("ValidateClientCertificate. Remote Certificate: {0}", remoteCertificate.Subject);
            if (acceptableIssuers != null)
            {
                foreach (string certificationAuthority in acceptableIssuers)
                {
                    LogHelper.GetTrace.TraceWarning("ValidateClientCertificate. Acceptable issuer: {0}", certificationAuthority);
                }
            }

            if (acceptableIssuers != null &&
                acceptableIssuers.Length > 0 &&
                localCertificates != null &&
                localCertificates.Count > 0)
            {
                foreach (X509Certificate certificate in localCertificates) 
                {
                    string issuer = certificate.Issuer;
                    // Array.IndexOf compares the issuer strings exactly, so differently formatted
                    // names do not match.
                    if (Array.IndexOf(acceptableIssuers, issuer) != -1) {
                        LogHelper.GetTrace.TraceWarning("ValidateClientCertificate. Use cert: {0}", certificate.Issuer);
                        return certificate;
                    }
                }
                
            }
            // This fallback sends the first certificate even when the server listed issuers that
            // none of them matched.
            if(localCertificates!=null && localCertificates.Count > 0) {
                LogHelper.GetTrace.TraceWarning("ValidateClientCertificate. Use cert: {0}", localCertificates[0].Issuer);
                return localCertificates[0];
            }
            return null;
        }

        /// <summary>
        /// Reads the raw network stream even after the SSL stream exists, so it bypasses
        /// decryption.
        /// </summary>
        public int Read(Byte[] buf, int offset, int bytes)
        {
            return this.Client.GetStream().Read(buf, offset, bytes); 
        }
        public int ReadSsl(Byte[] buf, int offset, int bytes)
        {
            int lenRecv = 0;
            // With no SSL stream this returns 0, the same value a read gives at end of stream.
            if (SecurityStream != null)
                lenRecv = SecurityStream.Read(buf, offset, bytes);
            return lenRecv;
        }
        public void Write(Byte[] buf, int offset, int bytes)
        {
            // Without an SSL stream, data goes out unencrypted while the client is connected and
            // is dropped without error once it is not.
            if (SecurityStream != null)
                SecurityStream.Write(buf, offset, bytes);
            else
                if (Client.Connected)
                    Client.GetStream().Write(buf, offset, bytes);
        }
    }
}
