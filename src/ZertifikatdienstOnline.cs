/*
 * Signs receipt text through the HTTPS signing service named by the setting ZertifikatAnbieterUrl.
 * Signiere Base64-encodes the text, posts it with a password as a JSON body and returns the whole
 * response body unparsed as the signature value. Every failure along the way is logged and rethrown
 * as VerbindungsFehler, which the register treats as a failed signing device and answers by queuing
 * the receipt for later signing.
 */
using Registrierkassa.Model;
using Registrierkassa.Signatur;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using log4net;

namespace Registrierkassa
{
    public class ZertifikatdienstOnline : ZertifikatdienstInterface
    {

        static ILog logger = LogManager.GetLogger("Zertifikatdienst");

        private static string passwort = "<PASSWORT>";

        Beleg beleg;

        public void SetBeleg(Beleg beleg)
        {
            this.beleg = beleg;
        }

        public string Signiere(string TextZuSignieren)
        {
            logger.Debug($"Signiere {TextZuSignieren}");
            string URL = Properties.Settings.Default.ZertifikatAnbieterUrl;

            // The text to sign is Base64-encoded before it goes into the JSON string, so its own
            // characters never reach the JSON unescaped.
            string json = "{\"password\":\"" + passwort + "\",\r\n                                " +
                                "\"to_be_signed\":\"" + Base64Util.Base64Encode(TextZuSignieren, true) + "\"}";

            byte[] postData = Encoding.UTF8.GetBytes(json); // set encoding of POST data 
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URL);
                req.Method = "POST";
                req.ContentType = "application/json";
                req.ContentLength = postData.Length;
                using (Stream stream = req.GetRequestStream())
                    stream.Write(postData, 0, postData.Length);

                string retString;
                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    retString = sr.ReadToEnd();
                logger.Debug($"Erfolgreich signiert {retString}");

                // When this environment variable exists, a call that succeeded is turned into a
                // failure, so the queuing path can be exercised with a reachable service.
                if (Environment.GetEnvironmentVariable("ThrowVerbindungsfehler") != null)
                    throw new Exception("Test verlangt Verbindungsfehler");

                return retString;
            }
            catch (Exception ex)
            {
                logger.Error("Ein Fehler ist beim Signieren aufgetreten." + ex.Message);
                logger.Error(ex.StackTrace);
                // GetResponse also throws a WebException for non-success HTTP status codes, so
                // rejected requests, network errors and the test hook all reach the caller as
                // VerbindungsFehler.
                throw new VerbindungsFehler(ex);
            }
        }

        public string GetSignaturzertifikatSeriennummer()
        {
            logger.Error("GetSignaturzertifikatSeriennummer ist nicht imlpementiert.");
            return "Ungültiger SignaturzertifikatSeriennummer";
        }

        public bool Verifiziere(string signaturWert, string signaturWertUnsigniert)
        {
            throw new NotImplementedException();
        }
    }
}
