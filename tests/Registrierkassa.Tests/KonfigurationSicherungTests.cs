/*
 * Checks that settings changed in the Konfiguration window or the service combo box are saved to
 * the host settings and take effect in new instances. It also checks that the log and RegKP info
 * menus fill the output box, and that a quarterly backup restores the earlier database. Settings
 * persist in the shared data folder, so the QR size test resets its change in finally.
 */
using IntraSell_DLL;
using Registrierkassa.Forms;
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Registrierkassa.Tests
{
    /// <summary>Konfiguration, Dienstauswahl, Log-Datei, Sicherung und Wiederherstellung.</summary>
    public class KonfigurationSicherungTests
    {
        /// <summary>
        /// Opens the PNG printed for a receipt from the working directory. Disposing the bitmap
        /// releases the file again.
        /// </summary>
        private static int QRBreite(long nummer)
        {
            using (var bild = new Bitmap("qrcode_AR_" + nummer + ".png"))
                return bild.Width;
        }

        [Fact]
        public void KonfigurationSpeichertInDenHosteinstellungenUndWirktNachDemNeustart()
        {
            // Prints at the default size 1x and records the width as the baseline.
            Umgebung.NeueKassa("ZertifikatdienstSecureCard").DruckeStartBeleg();
            int breite1x = QRBreite(0);
            using (var dialoge = new Dialoge())
            using (var fenster = new RegistrierkassaFunktionen())
            {
                fenster.Show();
                Application.DoEvents();
                Dialoge.Klick(fenster, "konfigurationToolStripMenuItem_Click");
                Assert.StartsWith("RegKassaConnectionString = ", ((Control)Dialoge.Feld(fenster, "textBoxAusgabe")).Text);
                // The menu handler opens Konfiguration as a separate form, and exactly one such
                // form must be open.
                var konfiguration = Application.OpenForms.OfType<Konfiguration>().Single();
                object einstellungen = ((PropertyGrid)Dialoge.Feld(konfiguration, "propertyGridEinstellungen")).SelectedObject;
                // The grid's SelectedObject type is not known here, so reflection sets its QRSize
                // property to the string "2x".
                einstellungen.GetType().GetProperty("QRSize").SetValue(einstellungen, "2x");
                Dialoge.Klick(konfiguration, "buttonSpeichern_Click");
                konfiguration.Close();
            }
            try
            {
                Assert.Equal("2x", new ClassSettings().Read("QRSize"));
                new Registrierkassa().DruckeMonatsbeleg();
                // A new instance reads the saved size. The monthly receipt's code must be over 1.5
                // times as wide: with a 100-pixel baseline it must exceed 150.
                Assert.True(QRBreite(1) > breite1x * 3 / 2, QRBreite(1) + " " + breite1x);
            }
            finally
            {
                // Restores 1x, because the setting stays in the shared data folder for other
                // tests.
                Umgebung.Einstellung("QRSize", "1x");
            }
        }

        [Fact]
        public void DienstauswahlLogDateiUndRegKPInfoImFenster()
        {
            Umgebung.NeueKassa("ZertifikatdienstSecureCard").DruckeStartBeleg();
            using (var dialoge = new Dialoge())
            {
                using (var fenster = new RegistrierkassaFunktionen())
                {
                    fenster.Show();
                    Application.DoEvents();
                    ((ComboBox)Dialoge.Feld(fenster, "comboBoxZertifikatdienst")).Text = "ZertifikatdienstTestOnly";
                    Application.DoEvents();
                    Assert.Equal("ZertifikatdienstTestOnly", new ClassSettings().Read("Zertifikatdienst"));
                    Assert.Equal("01234567", ((Control)Dialoge.Feld(fenster, "textBoxSignaturzertifikatSeriennummer")).Text);

                    Dialoge.Klick(fenster, "logFileToolStripMenuItem_Click");
                    // The log already holds the entry from the start receipt printed above.
                    Assert.Contains("DruckeStartbeleg", ((Control)Dialoge.Feld(fenster, "textBoxAusgabe")).Text);

                    Dialoge.Klick(fenster, "regKPInfoToolStripMenuItem_Click");
                    Assert.StartsWith("RegKP: Seriennummer", ((Control)Dialoge.Feld(fenster, "textBoxAusgabe")).Text);
                }
                // A second window must read the saved service back into the combo box.
                using (var fenster = new RegistrierkassaFunktionen())
                {
                    fenster.Show();
                    Application.DoEvents();
                    Assert.Equal("ZertifikatdienstTestOnly", ((Control)Dialoge.Feld(fenster, "comboBoxZertifikatdienst")).Text);
                }
                Assert.DoesNotContain(dialoge.Texte, t => t.StartsWith("Fehler"));
            }
        }

        [Fact]
        public void SicherungUndWiederherstellung()
        {
            var kassa = Umgebung.NeueKassa("ZertifikatdienstTestOnly");
            kassa.DruckeStartBeleg();
            Umgebung.Setup(); // der Schritt des Hosts vor einer Sicherung (README): aktuelle Dumps
            string sicherung = Path.Combine(Path.GetDirectoryName(Umgebung.Daten), "REGKASSA_TEST-1_q1.sql");
            // Writes the SQL dump and, next to it, an archive with the same name ending in .gzip,
            // which opens as a zip.
            kassa.QuartalSicherung(sicherung);

            Assert.Contains("CREATE TABLE `beleg`", File.ReadAllText(sicherung));
            string archiv = sicherung.Replace(".sql", ".gzip");
            using (ZipArchive zip = ZipFile.OpenRead(archiv))
                Assert.Equal(new[] { "intrasell_daten_2.sql", "kassa.sql", "settings.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));

            // Receipt 1 is created after the backup, so its absence later shows that the restore
            // rolled the database back.
            kassa.DruckeMonatsbeleg();
            Assert.NotNull(kassa.LadeBeleg(1));

            string entpackt = ClassSettings.GetDataPath() + "_restore";
            // Unpacks the archive into a folder beside the data path with a _restore suffix.
            Zip.DecompressToDirectory(archiv, entpackt, s => { });
            kassa.Wiederherstellung(entpackt);

            // After the restore receipt 1 is gone and receipt 0 remains. The unpacked folder is
            // removed, kassa.sql lies in the data folder, and a folder named like the data folder
            // plus _Replaced exists.
            Assert.Null(kassa.LadeBeleg(1));
            Assert.NotNull(kassa.LadeBeleg(0));
            Assert.False(Directory.Exists(entpackt));
            Assert.True(File.Exists(Path.Combine(Umgebung.Daten, "kassa.sql")));
            Assert.True(Directory.Exists(Umgebung.Daten + "_Replaced"));
        }
    }
}
