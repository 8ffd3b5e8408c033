/*
 * Software signer for tests: RSA/SHA-256 with a key that it makes once and keeps in a file in the
 * working directory. Its serial 01234567 marks it as a test certificate in the window.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using log4net;
using Registrierkassa.Model;

namespace Registrierkassa
{
    public class ZertifikatdienstTestOnly : ZertifikatdienstInterface
    {
        private static readonly ILog logger = LogManager.GetLogger("Zertifikatdienst");
        private const string SCHLUESSELDATEI = "ZertifikatdienstTestOnly.key";

        private Beleg beleg;

        /// <summary>
        /// A fresh 2048-bit key is made on every call. If the key file exists, its key replaces the
        /// fresh one. Otherwise the fresh key, private part included, is written, so every later
        /// call in the same working directory uses that key. Deleting the file makes earlier
        /// signatures fail Verifiziere.
        /// </summary>
        private static RSACryptoServiceProvider Schluessel()
        {
            var rsa = new RSACryptoServiceProvider(2048);
            if (File.Exists(SCHLUESSELDATEI))
                rsa.FromXmlString(File.ReadAllText(SCHLUESSELDATEI));
            else
                File.WriteAllText(SCHLUESSELDATEI, rsa.ToXmlString(true));
            return rsa;
        }

        public void SetBeleg(Beleg beleg)
        {
            this.beleg = beleg;
        }

        public string Signiere(string TextZuSignieren)
        {
            logger.Debug($"Signiere {TextZuSignieren}");
            // RSA with SHA-256 over the UTF-8 bytes, returned in standard Base64.
            using (var rsa = Schluessel())
                return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(TextZuSignieren), CryptoConfig.MapNameToOID("SHA256")));
        }

        public string GetSignaturzertifikatSeriennummer()
        {
            // The same fixed serial on every call, whatever key is in use.
            return "01234567";
        }

        public bool Verifiziere(string signaturWert, string signaturWertUnsigniert)
        {
            using (var rsa = Schluessel())
                return rsa.VerifyData(Encoding.UTF8.GetBytes(signaturWertUnsigniert), CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(signaturWert));
        }
    }
}
