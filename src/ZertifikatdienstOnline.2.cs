/*
 * Signs receipt text through an HTTPS web service. Signiere Base64-encodes the text, posts it with
 * a password as JSON, and returns the response body as the signature. Any failure, including a
 * test failure forced through an environment variable, is logged and rethrown as
 * VerbindungsFehler, which the register treats as a lost connection and answers by queuing the
 * receipt for later signing. SetBeleg only stores the receipt that is handed over before signing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using log4net;
using Registrierkassa.Model;
using Registrierkassa.Signatur;

namespace Registrierkassa
{
    public class ZertifikatdienstOnline : ZertifikatdienstInterface
    {
        private static readonly ILog logger = LogManager.GetLogger("Zertifikatdienst");

        // TEST
        private static string ZERTIFIKAT_ANBIETER_URL = "https://hs-abnahme.a-trust.at/RegistrierkasseMobile/v1/BENUTZER_PLATZHALTER/Sign";

        private static string passwort = "PASSWORT_PLATZHALTER";

        private Beleg beleg;

        public void SetBeleg(Beleg beleg)
        {
            this.beleg = beleg;
        }

        public string Signiere(string TextZuSignieren)
        {
            logger.Debug(string.Format("Signiere {0}", TextZuSignieren));

            String url_string = ZERTIFIKAT_ANBIETER_URL;

            // The text is sent Base64-encoded inside the JSON, so its underscores and other
            // characters need no escaping.
            String json = "{\"password\":\""+passwort+"\",\r\n" +
                                "                                \"to_be_signed\":\""+Base64Util.Base64Encode(TextZuSignieren)+"\"}";

            var encodedData = Encoding.UTF8.GetBytes(json);

            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url_string);
                req.Method = "POST";
                req.ContentType = "application/json";
                // ContentLength uses the UTF-8 byte count rather than the string length, so it
                // matches what is written to the request stream.
                req.ContentLength = encodedData.Length;

                using (var requestStream = req.GetRequestStream())
                    requestStream.Write(encodedData, 0, encodedData.Length);

                string wert;
                using (var response = (HttpWebResponse)req.GetResponse())
                using (var streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    wert = streamReader.ReadToEnd();
                logger.Debug("Erfolgreich signiert " + wert);

                // When ThrowVerbindungsfehler is set in the environment, the call fails even after
                // a successful response, which lets tests exercise the queuing path.
                if (Environment.GetEnvironmentVariable("ThrowVerbindungsfehler") != null)
                    throw new Exception("Test verlangt Verbindungsfehler");

                return wert;
            }
            catch (System.Exception e)
            {
                logger.Error("Ein Fehler ist beim Signieren aufgetreten."+e.Message);
                logger.Error(e.StackTrace);
                // Every exception, whether from the network or from the forced test failure,
                // becomes a VerbindungsFehler that wraps the original.
                throw new VerbindungsFehler(e);
            }
        }

        public string GetSignaturzertifikatSeriennummer()
        {
            // Returns a fixed text, which SigniereUmsatz hex-encodes into the signed text as it
            // would a real serial number.
            logger.Error("GetSignaturzertifikatSeriennummer ist nicht imlpementiert.");
            return "Ungültiger SignaturzertifikatSeriennummer";
        }

        public bool Verifiziere(string signaturWert, string signaturWertUnsigniert)
        {
            // Not implemented
            throw new NotImplementedException();
        }
    }
}
