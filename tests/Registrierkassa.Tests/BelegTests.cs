/*
 * Drives Registrierkassa end to end with the TestOnly signing service against the database that
 * Umgebung prepares. Each test builds a fresh register through Umgebung.NeueKassa and prints
 * receipts, numbered from 0 with the start receipt first. It then checks the underscore-separated
 * machine-readable code, the chaining value, the stored receipts, the queue of receipts still
 * waiting for a signature, and the DEP. Later receipts chain to earlier ones, so each test prints
 * its receipts in a fixed order.
 */
using Registrierkassa.Model;
using Registrierkassa.Signatur;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Registrierkassa.Tests
{
    /// <summary>Belege, Verkettung, Warteschlange und DEP mit dem Dienst TestOnly und einer echten MariaDB.</summary>
    public class BelegTests
    {
        /// <summary>
        /// Recomputes the chaining value independently of the register. It takes the SHA-256 of the
        /// text, keeps the first 8 bytes and Base64-encodes them. For the start receipt the text is
        /// the register ID. For a later receipt it is the previous receipt's unsigned data followed
        /// directly by its signature.
        /// </summary>
        private static string Verkettung(string text)
        {
            return Base64Util.Base64Encode(SHA256.ComputeHash(text).Take(8).ToArray(), false);
        }

        [Fact]
        public void StartbelegUndMonatsbelegWerdenSigniertVerkettetUndGespeichert()
        {
            var kassa = Umgebung.NeueKassa("ZertifikatdienstTestOnly");
            Beleg start = kassa.DruckeStartBeleg();
            Beleg monat = kassa.DruckeMonatsbeleg();

            // The code starts with '_', so Split yields an empty first token and 14 in all. Index
            // 3 is the number, 4 the date, 5 to 9 the amount buckets, 11 the serial in hex, 12 the
            // chaining value and 13 the signature. Index 10 is not checked here.
            string[] tokens = start.MaschinenlesbarenCodeParagraph10.Split('_');
            Assert.Equal(14, tokens.Length);
            Assert.Equal(new[] { "", "R1-AT1", "TEST-1", "0" }, tokens.Take(4));
            Assert.Equal(Registrierkassa.FormatDatum(start.Datum), tokens[4]);
            Assert.Equal(new[] { "0,00", "0,00", "0,00", "0,00", "0,00" }, tokens.Skip(5).Take(5));
            // 1234567 in hex is 12d687, and 01234567 is the TestOnly serial that the window test
            // reads. ZertifikatdienstTests compares the same token with Base64Util.ToHex of the
            // serial.
            Assert.Equal("12d687", tokens[11]);
            Assert.Equal(Verkettung("TEST-1"), tokens[12]);
            Assert.Equal(start.Signaturwert, tokens[13]);
            // A separate service instance verifies the signature, so the check depends only on the
            // signature and the signed text.
            Assert.True(new ZertifikatdienstTestOnly().Verifiziere(start.Signaturwert, start.SignaturwertUnsigniert));
            // Each printed receipt leaves a PNG named after its number. The relative name resolves
            // against the working directory that Umgebung sets.
            Assert.True(File.Exists("qrcode_AR_0.png"));

            Assert.Equal(1, monat.FortlaufendeNummer);
            Assert.Equal(14, Umgebung.Tokens(monat.MaschinenlesbarenCodeParagraph10));
            // The chaining text joins the start receipt's unsigned data and its signature without
            // an underscore between them.
            Assert.Equal(Verkettung(start.SignaturwertUnsigniert + start.Signaturwert), monat.MaschinenlesbarenCodeParagraph10.Split('_')[12]);
            Assert.True(File.Exists("qrcode_AR_1.png"));

            // Reads receipt 1 back from the database, including its positions; a monthly receipt
            // has exactly one position.
            Beleg geladen = kassa.LadeBeleg(1);
            Assert.Equal("Monatsbeleg", geladen.Bemerkung);
            Assert.Equal(monat.MaschinenlesbarenCodeParagraph10, geladen.MaschinenlesbarenCodeParagraph10);
            Assert.Equal("Monatsbeleg", geladen.GetPositionen().Single().Bezeichnung);

            // A second start receipt on the same register throws. FensterTests shows this call
            // surfacing as a database duplicate-entry error.
            Assert.ThrowsAny<Exception>(() => kassa.DruckeStartBeleg());
        }

        [Fact]
        public void VerkaufMitMehrerenSteuersaetzen()
        {
            var kassa = Umgebung.NeueKassa("ZertifikatdienstTestOnly");
            kassa.DruckeStartBeleg();
            Beleg erstellt = null;
            // BelegErstellt is static, so the finally block detaches the handler; otherwise it
            // would stay attached for later tests.
            EventHandler handler = (s, e) => erstellt = ((BelegEventArgs)e).Beleg;
            Registrierkassa.BelegErstellt += handler;
            try
            {
                // Buckets by rate, with gross values rounded per position. At 20%: Kaffee 2 × 2.50
                // × 1.2 = 6.00, plus Rabatt −1.00 × 1.2 = −1.20, giving 4.80. At 10%: Buch gives
                // 11.00. At 13%: Blumen 3.333 × 3 × 1.13 = 11.29887, rounded to 11.30. The total
                // is 27.10.
                Beleg verkauf = Umgebung.Verkauf(1,
                    new Position(1, "Kaffee", 2.50m, 2m, 20m),
                    new Position(2, "Buch", 10.00m, 1m, 10m),
                    new Position(3, "Blumen", 3.333m, 3m, 13m),
                    new Position(4, "Rabatt", -1.00m, 1m, 20m));
                Beleg gedruckt = kassa.DruckeBeleg(verkauf);

                Assert.Same(gedruckt, erstellt);
                string[] tokens = gedruckt.MaschinenlesbarenCodeParagraph10.Split('_');
                Assert.Equal(14, tokens.Length);
                Assert.Equal(new[] { "4,80", "11,00", "11,30", "0,00", "0,00" }, tokens.Skip(5).Take(5));
                // The start receipt adds 0, so after the sale the counter equals the sale's 27.10.
                Assert.Equal(27.10m, kassa.LeseUmsatzzaehler());
                Assert.Equal(27.10m, gedruckt.Umsatzzaehler);

                Beleg geladen = kassa.LadeBeleg(1);
                Assert.Equal(new[] { "Kaffee", "Buch", "Blumen", "Rabatt" }, geladen.GetPositionen().Select(p => p.Bezeichnung));
                Assert.Equal(27.10m, geladen.Umsatz);
            }
            finally
            {
                Registrierkassa.BelegErstellt -= handler;
            }
        }

        [Fact]
        public void FalscherSteuersatzUndFehlenderAESSchluesselWerdenAbgewiesen()
        {
            var beleg = Umgebung.Verkauf(1, new Position(1, "Falsch", 1m, 1m, 7m));
            // A 7% rate is refused. UmsaetzeAuflisten throws on the receipt alone, without any
            // register.
            Assert.Throws<RegistrierKasseFehler>(() => beleg.UmsaetzeAuflisten());

            // With mitAES false no AES key is set, so both printing and EncryptAES256 throw.
            var kassa = Umgebung.NeueKassa("ZertifikatdienstTestOnly", false);
            var fehler = Assert.Throws<RegistrierKasseFehler>(() => kassa.DruckeStartBeleg());
            Assert.Contains("AES256 Passwort muss festgelegt werden", fehler.Message);
            Assert.Throws<RegistrierKasseFehler>(() => kassa.EncryptAES256(-1m, "TEST-1", 1));
        }

        [Fact]
        public void QRCodeNurMitSignaturUndVierzehnTokens()
        {
            // A bare instance with no database preparation is enough here, because only fields of
            // the receipt are checked.
            var kassa = new Registrierkassa();
            var beleg = new Beleg { FortlaufendeNummer = 77 };
            Assert.Throws<RegistrierKasseFehler>(() => kassa.GeneriereBarcodeParagraph10(beleg));
            beleg.SignaturwertUnsigniert = "_R1-AT1_TEST-1_77_2026-01-01T00:00:00_0,00_0,00_0,00_0,00_0,00_AAAAAAAAAAA=_12d687_BBBBBBBBBBB=";
            beleg.Signaturwert = "kurz";
            // A signature is present now but too short, so the code is still refused.
            Assert.Throws<RegistrierKasseFehler>(() => kassa.GeneriereBarcodeParagraph10(beleg));

            // A 344-character signature is accepted. The result is the unsigned data, '_' and the
            // signature.
            beleg.Signaturwert = new string('S', 344);
            Assert.Equal(beleg.SignaturwertUnsigniert + "_" + beleg.Signaturwert, kassa.GeneriereBarcodeParagraph10(beleg));
            // "TEST_1" adds an underscore, which makes 15 tokens, so the code is refused.
            beleg.SignaturwertUnsigniert = beleg.SignaturwertUnsigniert.Replace("TEST-1", "TEST_1");
            Assert.Throws<RegistrierKasseFehler>(() => kassa.GeneriereBarcodeParagraph10(beleg));
        }

        [Fact]
        public void UnsignierterBelegWirdMitDemNaechstenDruckNachsigniert()
        {
            var kassa = Umgebung.NeueKassa("ZertifikatdienstTestOnly");
            kassa.DruckeStartBeleg();
            // Switches to the server service while Signierserver is not running, then creates a
            // fresh instance.
            Umgebung.Einstellung("Zertifikatdienst", "ZertifikatdienstServer");
            kassa = new Registrierkassa();

            // Signing fails, yet the receipt is still stored, marked as failed and kept in the
            // queue without a signature.
            Beleg ausgefallen = kassa.DruckeBeleg(Umgebung.Verkauf(1, new Position(1, "Kaffee", 2.50m, 1m, 20m)));
            Assert.Equal("Sicherheitseinrichtung ausgefallen", ausgefallen.Bemerkung);
            Assert.Null(ausgefallen.Signaturwert);
            Assert.Null(kassa.LadeBeleg(1).Signaturwert);
            Assert.Equal(1, Umgebung.ErsterNichtSignierterBeleg(kassa).FortlaufendeNummer);

            var server = Umgebung.Starte("src/bin/Debug/net48/Signierserver.exe");
            try
            {
                Umgebung.WarteAufPort(11000);
                // The next print also signs the queued receipt 1, which leaves the queue empty.
                // The server's signature verifies with the SecureCard service.
                Beleg neu = kassa.DruckeBeleg(Umgebung.Verkauf(2, new Position(1, "Tee", 2.00m, 1m, 20m)));
                Assert.Equal(14, Umgebung.Tokens(neu.MaschinenlesbarenCodeParagraph10));
                Beleg nachsigniert = kassa.LadeBeleg(1);
                Assert.Equal(14, Umgebung.Tokens(nachsigniert.MaschinenlesbarenCodeParagraph10));
                Assert.True(new ZertifikatdienstSecureCard().Verifiziere(nachsigniert.Signaturwert, nachsigniert.SignaturwertUnsigniert));
                Assert.Null(Umgebung.ErsterNichtSignierterBeleg(kassa));
            }
            finally
            {
                Umgebung.Beende(server);
            }
        }

        [Fact]
        public void FortlaufendeNummerNurNachMonatsbelegUndSchlussbeleg()
        {
            var kassa = Umgebung.NeueKassa("ZertifikatdienstTestOnly");
            kassa.DruckeStartBeleg();
            // While the last receipt is a start receipt, setting the first number is refused with
            // this exact message.
            var fehler = Assert.Throws<RegistrierKasseFehler>(() => kassa.FortlaufendeNummerFestlegen("100"));
            Assert.Equal("Bitte zuerst die Kassa mit einem Monatsbeleg abschliessen!", fehler.Message);

            kassa.DruckeMonatsbeleg();
            kassa.FortlaufendeNummerFestlegen("100");
            Assert.Equal("100", kassa.GetSetting("ErsteFortlaufendeNummer"));
            // After the monthly receipt a new start receipt is accepted, and it takes the
            // configured number 100.
            Beleg start = kassa.DruckeStartBeleg();
            Assert.Equal(100, start.FortlaufendeNummer);
            // The DEP is split on '\n' here. It holds a single receipt line, so receipts 0 and 1
            // from before the renumbering do not appear in it.
            Assert.Single(kassa.ErstelleDEP().Split('\n').Where(z => z.StartsWith("Beleg ")));

            // DruckBeleg0 prints a closing receipt with the next number, 101.
            Beleg schluss = kassa.DruckBeleg0();
            Assert.Equal(101, schluss.FortlaufendeNummer);
            Assert.Equal("Schlussbeleg", schluss.GetPositionen().Single().Bezeichnung);
        }

        [Fact]
        public void DEPErstellenExportierenUndPruefen()
        {
            var kassa = Umgebung.NeueKassa("ZertifikatdienstTestOnly");
            kassa.DruckeStartBeleg();
            // The sale gives 2.50 × 1.2 = 3.00, which is the counter line checked below.
            kassa.DruckeBeleg(Umgebung.Verkauf(1, new Position(1, "Kaffee", 2.50m, 1m, 20m)));

            string dep = kassa.ErstelleDEP();
            // Lines are split on Environment.NewLine with empty ones dropped. Index 0 is the
            // header and index 2 the counter; index 1 is not checked.
            string[] zeilen = dep.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("DEP-Datenerfassungsprotokoll", zeilen[0]);
            Assert.Equal("Umsatzzaehler 3,00", zeilen[2]);
            Assert.Equal(2, zeilen.Count(z => z.StartsWith("Beleg ")));
            Assert.Equal("Datenerfassungsprotokoll Ende", zeilen.Last());

            string datei = Path.Combine(Umgebung.Daten, "..", "DEP_TEST-1.dep");
            kassa.ExportiereDEP(datei);
            string[] export = File.ReadAllLines(datei).Where(z => z.Length > 0).ToArray();
            // The exported file matches the DEP except at index 1. Dropping empty lines from the
            // file mirrors RemoveEmptyEntries above.
            Assert.Equal(zeilen.Where((z, i) => i != 1), export.Where((z, i) => i != 1));

            string pruefung = kassa.PruefungDEP();
            Assert.StartsWith("Prüfung Datenerfassungsprotokoll", pruefung);
            // An intact chain produces no lines for individual receipts.
            Assert.DoesNotContain("Beleg ", pruefung);

            // Changes the stored counter directly through the mariadb client, outside the
            // register, so PruefungDEP has to report receipt 1.
            using (var sql = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mariadb", "-e \"UPDATE kassa.beleg SET Umsatzzaehler = 4 WHERE Fortlaufendenummer = 1\"") { UseShellExecute = false }))
                sql.WaitForExit();
            Assert.Contains("Beleg 1 : Umsatzzaehler nicht korrekt", kassa.PruefungDEP());
        }
    }
}
