/*
 * Runs start and monthly receipts through each signing service: SecureCard, Server, RegKP and
 * Online. Each test builds a register with NeueKassa, prints through StartUndMonatsbeleg or its
 * own steps, and verifies signatures with the matching service or an RSA key. The Server and
 * Online tests start an external program and kill it in finally.
 */
using Registrierkassa.Model;
using Registrierkassa.Signatur;
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace Registrierkassa.Tests
{
    /// <summary>Jeder Zertifikatdienst signiert Start- und Monatsbeleg über seinen Stand-in.</summary>
    public class ZertifikatdienstTests
    {
        private static void StartUndMonatsbeleg(Registrierkassa kassa, Func<Beleg, bool> verifiziere)
        {
            // The array initializer runs left to right, so the start receipt is printed before the
            // monthly one.
            foreach (Beleg beleg in new[] { kassa.DruckeStartBeleg(), kassa.DruckeMonatsbeleg() })
            {
                Assert.Equal(14, Umgebung.Tokens(beleg.MaschinenlesbarenCodeParagraph10));
                // Token 11 of the unsigned data must be the service's serial in hex.
                Assert.Equal(Base64Util.ToHex(kassa.GetSignaturzertifikatSeriennummer()), beleg.SignaturwertUnsigniert.Split('_')[11]);
                Assert.True(verifiziere(beleg));
            }
        }

        [Fact]
        public void SecureCardSigniertMitDemZertifikatDerKarte()
        {
            var kassa = Umgebung.NeueKassa("ZertifikatdienstSecureCard");
            Assert.Equal("123456789", kassa.GetSignaturzertifikatSeriennummer());
            StartUndMonatsbeleg(kassa, b => new ZertifikatdienstSecureCard().Verifiziere(b.Signaturwert, b.SignaturwertUnsigniert));
            // Receipt 0's signature against receipt 1's data must fail, so verification really
            // depends on the signed text.
            Assert.False(new ZertifikatdienstSecureCard().Verifiziere(kassa.LadeBeleg(0).Signaturwert, kassa.LadeBeleg(1).SignaturwertUnsigniert));
        }

        [Fact]
        public void ServerSigniertMitDerKarteUndOhneServerGibtEsVerbindungsFehler()
        {
            var kassa = Umgebung.NeueKassa("ZertifikatdienstServer");
            // With no server listening on port 11000, asking for the serial throws
            // VerbindungsFehler.
            Assert.Throws<VerbindungsFehler>(() => kassa.GetSignaturzertifikatSeriennummer());

            var server = Umgebung.Starte("src/bin/Debug/net48/Signierserver.exe");
            try
            {
                Umgebung.WarteAufPort(11000);
                // Sends one byte and then resets the connection with linger 0. The server must
                // survive this and still answer the requests that follow.
                var abbruch = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                abbruch.Connect("127.0.0.1", 11000);
                abbruch.Send(new byte[] { 65 });
                Thread.Sleep(200);
                abbruch.LingerState = new LingerOption(true, 0);
                abbruch.Close(); // die Verbindung bricht ab (RST), während der Server liest
                Assert.Equal("123456789", kassa.GetSignaturzertifikatSeriennummer());
                StartUndMonatsbeleg(kassa, b => new ZertifikatdienstSecureCard().Verifiziere(b.Signaturwert, b.SignaturwertUnsigniert));
            }
            finally
            {
                Umgebung.Beende(server);
            }
        }

        [Fact]
        public void RegKPSigniertVerifiziertUndExportiertSeinDEP()
        {
            var kassa = Umgebung.NeueKassa("ZertifikatdienstSecureCardRegKP");
            var regKP = new ZertifikatdienstSecureCardRegKP();
            StartUndMonatsbeleg(kassa, b => regKP.Verifiziere(b.Signaturwert, b.SignaturwertUnsigniert));
            // The same cross-check as for SecureCard: mismatched signature and data must not
            // verify.
            Assert.False(regKP.Verifiziere(kassa.LadeBeleg(0).Signaturwert, kassa.LadeBeleg(1).SignaturwertUnsigniert));

            Beleg monat = kassa.LadeBeleg(1);
            // The DEP contains the monthly receipt's full code: unsigned data, '_' and the
            // signature.
            Assert.Contains(monat.SignaturwertUnsigniert + "_" + monat.Signaturwert, kassa.ErstelleDEP());
            // The static info command's output starts with the same serial that the register
            // reports.
            Assert.StartsWith("RegKP: Seriennummer " + kassa.GetSignaturzertifikatSeriennummer(), ZertifikatdienstSecureCardRegKP.executeCMD_Info());
        }

        [Fact]
        public void OnlineSigniertUeberDenDienstDerEinstellungUndOhneDienstWirdNachsigniert()
        {
            // The URL is set before NeueKassa, and the service on port 18089 is not running yet.
            Umgebung.Einstellung("ZertifikatAnbieterUrl", "http://127.0.0.1:18089/RegistrierkasseMobile/v1/test/Sign");
            var kassa = Umgebung.NeueKassa("ZertifikatdienstOnline");
            Beleg ausgefallen = kassa.DruckeStartBeleg();
            Assert.Equal("Sicherheitseinrichtung ausgefallen", ausgefallen.Bemerkung);

            var dienst = Umgebung.Starte("stubs/OnlineSignatur/bin/Debug/net48/OnlineSignatur.exe", "18089");
            try
            {
                Umgebung.WarteAufPort(18089);
                // Printing the monthly receipt also signs the queued start receipt, so receipt 0
                // is reloaded and checked as well.
                Beleg monat = kassa.DruckeMonatsbeleg();
                var rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(File.ReadAllText(Path.Combine(Umgebung.Repo, "stubs/OnlineSignatur/bin/Debug/net48/OnlineSignatur.key")));
                foreach (Beleg beleg in new[] { kassa.LadeBeleg(0), monat })
                {
                    Assert.Equal(14, Umgebung.Tokens(beleg.MaschinenlesbarenCodeParagraph10));
                    // Verifies an RSA SHA-256 signature over the UTF-8 bytes of the unsigned data.
                    // The key is the XML key file in the service's build folder, and the signature
                    // is decoded from Base64.
                    Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes(beleg.SignaturwertUnsigniert), "SHA256", Convert.FromBase64String(beleg.Signaturwert)));
                }
            }
            finally
            {
                Umgebung.Beende(dienst);
            }
        }
    }
}
