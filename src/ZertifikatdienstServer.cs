/*
 * Client of the signing server (SynchronousSocketServer) on the host named by the setting
 * ZertifikatdienstServerName. The server has no verify command.
 */
using System;
using log4net;
using Registrierkassa.ClientServer;
using Registrierkassa.Model;

namespace Registrierkassa
{
    public class ZertifikatdienstServer : ZertifikatdienstInterface
    {
        private static readonly ILog logger = LogManager.GetLogger("Zertifikatdienst");

        private Beleg beleg;

        /// <summary>
        /// A null or empty answer becomes VerbindungsFehler. Any non-empty answer is returned
        /// unchanged.
        /// </summary>
        private static string Aufruf(string befehl)
        {
            // The server name is read from the shared settings on every call, so a change made in
            // Konfiguration applies to the next call.
            string antwort = SynchronousSocketClient.CallServer(Properties.Settings.Default.ZertifikatdienstServerName, befehl);
            if (String.IsNullOrEmpty(antwort))
                throw new VerbindungsFehler(new RegistrierKasseFehler("Der Signierserver " + Properties.Settings.Default.ZertifikatdienstServerName + " antwortet nicht."));
            return antwort;
        }

        public void SetBeleg(Beleg beleg)
        {
            this.beleg = beleg;
        }

        public string Signiere(string TextZuSignieren)
        {
            logger.Debug($"Signiere {TextZuSignieren}");
            // The text is appended directly to the command prefix, with no separator added here.
            return Aufruf(SynchronousSocketServer.cmd_ZertifikatdienstSecureCard_Signiere + TextZuSignieren);
        }

        public string GetSignaturzertifikatSeriennummer()
        {
            return Aufruf(SynchronousSocketServer.cmd_ZertifikatdienstSecureCard_GetSignaturzertifikatSeriennummer);
        }

        public bool Verifiziere(string signaturWert, string signaturWertUnsigniert)
        {
            throw new NotImplementedException();
        }
    }
}
