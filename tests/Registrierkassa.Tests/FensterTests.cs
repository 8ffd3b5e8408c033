/*
 * Opens the main window RegistrierkassaFunktionen and drives it through its private click handlers
 * via the Dialoge helper, which also answers its message boxes and records their text. Each test
 * first prepares the settings and database through Umgebung, then checks labels, buttons and
 * stored state.
 */
using Registrierkassa.Forms;
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Registrierkassa.Tests
{
    /// <summary>Das Hauptfenster unter Xvfb, wie es Program.Main öffnet.</summary>
    public class FensterTests
    {
        /// <summary>
        /// Show plus DoEvents lets the window's load logic run before fields are read, including
        /// message boxes, which the Dialoge timer answers.
        /// </summary>
        private static RegistrierkassaFunktionen Oeffne()
        {
            var fenster = new RegistrierkassaFunktionen();
            fenster.Show();
            Application.DoEvents();
            return fenster;
        }

        private static string Text(RegistrierkassaFunktionen fenster, string feld)
        {
            // Reads a private control field of the window by reflection.
            return ((Control)Dialoge.Feld(fenster, feld)).Text;
        }

        [Fact]
        public void ErsterStartLegtDieDatenbankAnUndWirdNachDerIdentifikationREADY()
        {
            // With SecureCard chosen and the database emptied, the window has to perform the
            // first-time initialization itself.
            Umgebung.Einstellung("Zertifikatdienst", "ZertifikatdienstSecureCard");
            Umgebung.LeereDatenbank(new Registrierkassa());
            using (var dialoge = new Dialoge())
            using (var fenster = Oeffne())
            {
                Assert.Contains(dialoge.Texte, t => t.Contains("Die Kassa konnte erfolgreich Initialisiert werden"));
                // Before an ID is entered the status is OFFLINE and both print buttons stay
                // disabled.
                Assert.Equal("OFFLINE", Text(fenster, "labelStatus"));
                Assert.False(((Button)Dialoge.Feld(fenster, "btnDruckeStartbeleg")).Enabled);
                Assert.False(((Button)Dialoge.Feld(fenster, "btnDruckeMonatsbeleg")).Enabled);

                ((TextBox)Dialoge.Feld(fenster, "textBoxKassaIdentifikationsnummer")).Text = "FENSTER-1";
                // Calls the handler directly with a null sender. It saves the ID, which a new
                // Registrierkassa instance reads back.
                Dialoge.Klick(fenster, "btnIdentifikationsBestaetigen_Click");

                Assert.Equal("READY", Text(fenster, "labelStatus"));
                Assert.Equal("FENSTER-1", new Registrierkassa().GetKassenidentifikationsnummer());
                // Both boxes show the same serial: 123456789 is 75bcd15 in hex.
                Assert.Equal("123456789", Text(fenster, "textBoxSignaturzertifikatSeriennummer"));
                Assert.Equal("75bcd15", Text(fenster, "textBoxSignaturzertifikatSeriennummerHEX"));
                Assert.DoesNotContain(dialoge.Texte, t => t.StartsWith("Fehler"));
            }
        }

        [Fact]
        public void AESSchluesselStartbelegQRUndDoppelterStartbeleg()
        {
            Umgebung.NeueKassa("ZertifikatdienstSecureCard", false);
            using (var dialoge = new Dialoge())
            using (var fenster = Oeffne())
            {
                // The window's private kassa field is the instance that its handlers use.
                var kassa = (RegistrierkassaInterface)Dialoge.Feld(fenster, "kassa");
                var aes = (TextBox)Dialoge.Feld(fenster, "textBoxAESPasswort");
                aes.Text = "zu kurz";
                Dialoge.Klick(fenster, "buttonAES256PasswortFestlegen_Click");
                // A key that is not 44 characters long is refused with a dialog, and no key is
                // stored.
                Assert.Contains(dialoge.Texte, t => t.Contains("Das Paswort muss 44 Zeichen lang sein!"));
                Assert.Null(kassa.GetAES256Passwort());

                aes.Text = Umgebung.AESKEY;
                Dialoge.Klick(fenster, "buttonAES256PasswortFestlegen_Click");
                Assert.Equal(Umgebung.AESKEY, kassa.GetAES256Passwort());

                Dialoge.Klick(fenster, "btnDruckeStartbeleg_Click");
                Assert.Contains("_R1-AT1_TEST-1_0_", Text(fenster, "textBoxAusgabe"));
                Assert.NotNull(((PictureBox)Dialoge.Feld(fenster, "pictureBoxQRCode")).BackgroundImage);

                // Clearing the list leaves only dialogs from the second click. The window shows
                // the database error as a "Fehler" dialog instead of throwing.
                dialoge.Texte.Clear();
                Dialoge.Klick(fenster, "btnDruckeStartbeleg_Click");
                Assert.Contains(dialoge.Texte, t => t.StartsWith("Fehler: Duplicate entry"));
            }
        }

        [Fact]
        public void QRTestZeichnetEinenCode()
        {
            Umgebung.NeueKassa("ZertifikatdienstSecureCard");
            using (var dialoge = new Dialoge())
            using (var fenster = Oeffne())
            {
                // The QR test button draws a code without any receipt being printed.
                Dialoge.Klick(fenster, "buttonQRTest_Click");
                Assert.NotNull(((PictureBox)Dialoge.Feld(fenster, "pictureBoxQRCode")).BackgroundImage);
            }
        }
    }
}
