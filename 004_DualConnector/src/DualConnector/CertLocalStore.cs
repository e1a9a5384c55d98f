/*
 * Keeps certificates loaded for a connection in two parallel lists, one of certificates and one of
 * their CertTypes tags, so that a certificate can be looked up by its role. ParsePKCS12 decodes
 * the encrypted bytes placed in cryptPKCS12cert with the given password and files every
 * certificate it yields under CERT_PK.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace DualConnector
{
    internal class CertLocalStore
    {
        public enum CertTypes { CERT_CA, CERT_CC, CERT_PK };
        public X509Certificate2Collection certCollection = new X509Certificate2Collection();
        /// <summary>
        /// Holds the tag for the certificate at the same index of certCollection, so Add and Clear
        /// must always change both lists together.
        /// </summary>
        readonly List<CertTypes> certTypes = new List<CertTypes>();
        public byte[] cryptPKCS12cert = null;
        public bool NeedPKCS12psw = false;

        public CertLocalStore()
        {
            cryptPKCS12cert = null;
            NeedPKCS12psw = false;
        }
        public void Clear()
        {
            certCollection.Clear();
            certTypes.Clear();
        }
        public void Add(X509Certificate2 cert, CertTypes type)
        {
            certCollection.Add(cert);
            certTypes.Add(type);
        }
        /// <summary>
        /// Returns the first certificate added with this tag, or null when none has it.
        /// </summary>
        public X509Certificate2 GetCertByType(CertTypes type)
        {
            X509Certificate2 result = null;
            int index = certTypes.FindIndex(crttype => crttype == type);
            if (index >= 0)
                result = certCollection[index];
            return result;
        }
        /// <summary>
        /// Returns 1 untouched when no bytes are set, otherwise the code from LoadPfx.
        /// </summary>
        public int ParsePKCS12(string password)
        {
            int resultCode = 1;
            if (cryptPKCS12cert != null)
            {
                PfxModule pfxMoodule = new PfxModule();
                resultCode = pfxMoodule.LoadPfx(cryptPKCS12cert, ref password);
                if (resultCode == 0)
                {
                    foreach (X509Certificate2 cert in pfxMoodule.SertCollects)
                        Add(cert, CertTypes.CERT_PK);
                }

                // Code 2 keeps the encrypted bytes and raises NeedPKCS12psw so a later call can
                // retry with another password, while any other result drops them.
                if (resultCode != 2)
                    cryptPKCS12cert = null;
                else
                    NeedPKCS12psw = true;
            }
            return resultCode;
        }
    }
}
