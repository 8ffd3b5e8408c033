/*
 * Drives the card's signing program RegKP: runs RegKP.exe (found on PATH) with a command word and
 * its arguments and reads what it prints.
 */
using System;
using System.Diagnostics;
using log4net;
using Registrierkassa.Model;

namespace Registrierkassa
{
    public class ZertifikatdienstSecureCardRegKP : ZertifikatdienstInterface
    {
        private static readonly ILog logger = LogManager.GetLogger("Zertifikatdienst");
        private const string REGKP = "RegKP.exe";

        private Beleg beleg;

        private static string Ausfuehren(string befehl, params string[] argumente)
        {
            try
            {
                // The command word is followed by each argument in double quotes. For example,
                // ("Verifiziere", "abc", "x_y") gives: Verifiziere "abc" "x_y".
                var info = new ProcessStartInfo(REGKP, befehl + (argumente.Length > 0 ? " \"" + String.Join("\" \"", argumente) + "\"" : ""))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (Process prozess = Process.Start(info))
                {
                    // Output is read to its end before waiting, so the child cannot stall on a
                    // full output pipe while this process waits for it to exit.
                    string ausgabe = prozess.StandardOutput.ReadToEnd();
                    prozess.WaitForExit();
                    // This exception is thrown inside the try, so the catch below wraps it, like a
                    // failing Process.Start, into VerbindungsFehler.
                    if (prozess.ExitCode != 0)
                        throw new RegistrierKasseFehler(String.Format("{0} {1} endete mit {2}: {3}", REGKP, befehl, prozess.ExitCode, ausgabe));
                    // Trimming drops the line break the program prints after its answer.
                    return ausgabe.Trim();
                }
            }
            catch (Exception ex)
            {
                logger.Error("RegKP " + befehl, ex);
                throw new VerbindungsFehler(ex);
            }
        }

        /// <summary>
        /// Returns the export text whole, as RegKP printed it.
        /// </summary>
        public static string executeCMD_DEP_Export()
        {
            return Ausfuehren("DEP_Export");
        }

        public static string executeCMD_Info()
        {
            return Ausfuehren("Info");
        }

        public void SetBeleg(Beleg beleg)
        {
            this.beleg = beleg;
        }

        public string Signiere(string TextZuSignieren)
        {
            logger.Debug($"Signiere {TextZuSignieren}");
            return Ausfuehren("Signiere", TextZuSignieren);
        }

        public string GetSignaturzertifikatSeriennummer()
        {
            return Ausfuehren("Seriennummer");
        }

        public bool Verifiziere(string signaturWert, string signaturWertUnsigniert)
        {
            // Only the exact trimmed answer "OK" counts as valid. Any other text, such as
            // "FEHLER", gives false.
            return Ausfuehren("Verifiziere", signaturWert, signaturWertUnsigniert) == "OK";
        }
    }
}
