/*
 * Signs with the smart card: Windows shows the card's certificate and key in the user's
 * certificate store, so the first certificate in CurrentUser/My that has a private key is used.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using log4net;
using Registrierkassa.Model;

namespace Registrierkassa
{
    public class ZertifikatdienstSecureCard : ZertifikatdienstInterface
    {
        private static readonly ILog logger = LogManager.GetLogger("Zertifikatdienst");

        private Beleg beleg;

        /// <summary>
        /// Opens the store on every call and takes the first certificate with a private key in the
        /// store's order.
        /// </summary>
        private static X509Certificate2 Zertifikat()
        {
            try
            {
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2 zertifikat = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(z => z.HasPrivateKey);
                store.Close();
                if (zertifikat == null)
                    throw new RegistrierKasseFehler("Keine Signaturkarte gefunden: kein Zertifikat mit privatem Schlüssel.");
                return zertifikat;
            }
            catch (Exception ex)
            {
                // Every failure, including the "no card" error above, is wrapped in
                // VerbindungsFehler, so callers see a missing card as an unreachable security
                // device.
                logger.Error("Signaturkarte nicht verfügbar", ex);
                throw new VerbindungsFehler(ex);
            }
        }

        public void SetBeleg(Beleg beleg)
        {
            this.beleg = beleg;
        }

        public string Signiere(string TextZuSignieren)
        {
            logger.Debug($"Signiere {TextZuSignieren}");
            // Signs the UTF-8 bytes with RSA, SHA-256 and PKCS#1 v1.5 padding, and returns the
            // signature in standard Base64, not the URL alphabet.
            using (RSA rsa = Zertifikat().GetRSAPrivateKey())
                return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(TextZuSignieren), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>Die Seriennummer des Zertifikats als Dezimalzahl.</summary>
        public string GetSignaturzertifikatSeriennummer()
        {
            // SerialNumber is a big-endian hex string. The leading "0" stops BigInteger from
            // reading a high first digit as a sign: "FF" alone parses to -1, "0FF" to 255.
            return BigInteger.Parse("0" + Zertifikat().SerialNumber, NumberStyles.HexNumber).ToString();
        }

        public bool Verifiziere(string signaturWert, string signaturWertUnsigniert)
        {
            // Checks with the public key of the same certificate. signaturWert must be standard
            // Base64, or FromBase64String throws. A mismatch returns false.
            using (RSA rsa = Zertifikat().GetRSAPublicKey())
                return rsa.VerifyData(Encoding.UTF8.GetBytes(signaturWertUnsigniert), Convert.FromBase64String(signaturWert), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
    }
}
