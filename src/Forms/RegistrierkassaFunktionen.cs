/*
 * Runs the operator screen for a registering cash desk. Loading the form builds the kassa object,
 * which every handler then uses, and fills the fields from it and from the application settings.
 * ControlsAktivieren is run after each change to recompute which buttons and fields are usable.
 * Receipt buttons show the receipt text in the output box and its signature value as a QR image.
 * Other buttons run export, backup, restore, certificate-service changes and socket-server starts
 * through kassa, and any failure goes to ShowException.
 */
using IntraSell_DLL;
using QRCoder;
using Registrierkassa.ClientServer;
using Registrierkassa.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Registrierkassa.Forms
{
    /// <summary>
    /// Setup is ordered: identification number, AES key and certificate serial must all be set
    /// before any receipt or export button is enabled.
    /// </summary>
    public class RegistrierkassaFunktionen : Form
    {
        /// <summary>
        /// Shared by every instance; ControlsAktivieren logs its exceptions here without showing
        /// them, while ShowException both logs and shows.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("RegistrierkassaFunktionen(Form)");

        /// <summary>
        /// Null until LoadSettings assigns it, and replaced by a new object on every LoadSettings
        /// call, for example after the certificate service changes.
        /// </summary>
        RegistrierkassaInterface kassa = null;

        private System.Windows.Forms.Button btnDruckeStartbeleg;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxKassaIdentifikationsnummer;
        private System.Windows.Forms.Button btnDruckeMonatsbeleg;
        private System.Windows.Forms.Button btnIdentifikationsBestaetigen;
        private System.Windows.Forms.Panel panelKassaFunktionen;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBoxAESPasswort;
        private System.Windows.Forms.Button btnAES256PasswortFestlegen;
        private System.Windows.Forms.TextBox textBoxAusgabe;
        private System.Windows.Forms.Button btnDruckeProtokoll;
        private System.Windows.Forms.Button buttonQRTest;
        private System.Windows.Forms.PictureBox pictureBoxQRCode;
        private System.Windows.Forms.Button buttonStartFortlaufendeNummerFestlegen;
        private System.Windows.Forms.TextBox textBoxStartFortlaufendeNummer;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button buttonExportDEP;
        private System.Windows.Forms.Button buttonSignatureMelden;
        private System.Windows.Forms.TextBox textBoxSignaturzertifikatSeriennummer;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btnPruefungDEP;
        private System.Windows.Forms.Button btnSicherung;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem registrierkassaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem konfigurationToolStripMenuItem;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox comboBoxZertifikatdienst;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button buttonKonfiguration;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.ToolStripMenuItem starteServerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem starteDummyServerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem logFileToolStripMenuItem;
        private System.Windows.Forms.LinkLabel linkLabelAESKey;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button buttonGenAES;
        private System.Windows.Forms.ToolStripMenuItem regKPInfoToolStripMenuItem;
        private System.Windows.Forms.Button buttonWiederherstellen;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.TextBox textBoxSignaturzertifikatSeriennummerHEX;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.ToolStripMenuItem sicherungToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sicherungErstellenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem wiederherstellenToolStripMenuItem;
        private System.Windows.Forms.Label label3;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only builds the controls; kassa is created later, when the Load event reaches
        /// Registrierkassa_Load.
        /// </summary>
        public RegistrierkassaFunktionen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Recomputes control states from kassa, so it must run after each change to kassa or to
        /// the id and key text boxes.
        /// </summary>
        private void ControlsAktivieren()
        {
            try
            {
                string testAESPasswort = kassa.GetAES256Passwort();
                // All three values must be non-null; one missing value blocks every receipt, check
                // and export button below.
                bool kassaIdentOk = kassa.GetKassenidentifikationsnummer() != null && testAESPasswort != null && kassa.GetSignaturzertifikatSeriennummer() != null;
                btnDruckeStartbeleg.Enabled = kassaIdentOk;
                btnDruckeProtokoll.Enabled = kassaIdentOk;
                btnPruefungDEP.Enabled = kassaIdentOk;
                btnDruckeMonatsbeleg.Enabled = kassaIdentOk;
                buttonExportDEP.Enabled = kassaIdentOk;
                
                // The id and key boxes stay editable only while kassa has no value for them, so a
                // stored value cannot be changed here; the confirm buttons also need at least one
                // typed character.
                textBoxKassaIdentifikationsnummer.Enabled = kassa.GetKassenidentifikationsnummer() == null;
                btnIdentifikationsBestaetigen.Enabled = kassa.GetKassenidentifikationsnummer() == null && textBoxKassaIdentifikationsnummer.Text.Length >= 1;
                textBoxAESPasswort.Enabled = testAESPasswort == null;
                btnAES256PasswortFestlegen.Enabled = testAESPasswort == null && textBoxAESPasswort.Text.Length >= 1;

                if (kassa != null && kassa.GetKassenidentifikationsnummer() != null)
                {
                    labelStatus.BackColor = Color.Green;
                    labelStatus.Text = "READY";
                }
                else
                {
                    labelStatus.BackColor = Color.Red;
                    labelStatus.Text = "OFFLINE";
                }

                // These lines override the first assignments using the turnover counter: with a
                // counter of 0 only the start receipt and the monthly receipt are enabled, and
                // once the counter is above 0 the start receipt turns off while export and
                // protocol turn on.
                btnDruckeStartbeleg.Enabled = kassaIdentOk && kassa.LeseUmsatzzaehler() == 0;
                btnDruckeMonatsbeleg.Enabled = kassaIdentOk && kassa.LeseUmsatzzaehler() >= 0;
                buttonExportDEP.Enabled = kassaIdentOk && kassa.LeseUmsatzzaehler() > 0;
                btnDruckeProtokoll.Enabled = buttonExportDEP.Enabled;
                // Restore stays enabled even when setup is incomplete, so data can be brought back
                // before identification.
                buttonWiederherstellen.Enabled = true;

            }
            catch (Exception ex)
            {
                // Failures, for example while kassa is still null, are only logged, leaving
                // controls as they were.
                logger.Error("ControlsAktivieren", ex);
            }
        }

        /// <summary>
        /// Entry point for the form: the designer wires the Load event here.
        /// </summary>
        private void Registrierkassa_Load(object sender, EventArgs e)
        {
            LoadSettings();
        }

        /// <summary>
        /// Builds kassa, fills every field and finally recomputes control states; it also runs
        /// again after the certificate service changes.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                try
                {
                    kassa = new Registrierkassa();
                    if (kassa.GetKassenidentifikationsnummer() != null)
                    {
                        // Setting the text fires its TextChanged handler, which already calls
                        // ControlsAktivieren before the explicit call.
                        textBoxKassaIdentifikationsnummer.Text = kassa.GetKassenidentifikationsnummer();
                        ControlsAktivieren();
                    }
                }
                catch (SpeicherExistiertNichtFehler ex)
                {
                    // A missing store means first use: the id entry is opened, and the prompt text
                    // put into the box stays until the user overwrites it.
                    btnIdentifikationsBestaetigen.Enabled = true;
                    textBoxKassaIdentifikationsnummer.Enabled = true;
                    textBoxKassaIdentifikationsnummer.Text = "Bitte eine Eindeutige Nummer festlegen!"; 
                    // The success message appears only when InitForFirstTime returns true; a false
                    // result is silent.
                    if (kassa.InitForFirstTime()) System.Windows.Forms.MessageBox.Show("Die Kassa konnte erfolgreich Initialisiert werden. Eine Initialisierung für Finanzamt muss noch durchgeführt werden.", "Erfolg", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    
                }
                // A null value from kassa leaves the box empty. Setting the serial-number box
                // fires its TextChanged handler, which fills the hex box.
                textBoxAESPasswort.Text = kassa.GetAES256Passwort();
                textBoxStartFortlaufendeNummer.Text = kassa.GetSetting("ErsteFortlaufendeNummer");
                textBoxSignaturzertifikatSeriennummer.Text = kassa.GetSignaturzertifikatSeriennummer();
                comboBoxZertifikatdienst.Text = Properties.Settings.Default.Zertifikatdienst;
                // May start a socket server as a side effect of loading, depending on a stored
                // setting.
                CheckAutostart();

                var linkData = new LinkLabel.Link();
                linkData.LinkData = "http://www.digitalsanctuary.com/aes-key-generator.php";
                linkLabelAESKey.Links.Add(linkData);

            }
            catch(Exception ex)
            {
                // Errors from any step above end the filling early, but the finally block still
                // recomputes control states.
                ShowException(ex);
            }
            finally
            {
                ControlsAktivieren();
            }
        }

        /// <summary>
        /// Shows message and stack trace to the user and writes them to the log as two separate
        /// entries.
        /// </summary>
        private void ShowException(Exception ex)
        {
            MessageBox.Show(ex.Message + "\n" + ex.StackTrace, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            logger.Error("Exception: " + ex.Message);
            logger.Error("Stacktrace: " + ex.StackTrace);
        }

        /// <summary>
        /// Returns false only when the stored serial equals this one fixed value and the user
        /// answers No; any other serial, including null, returns true without asking.
        /// </summary>
        private bool checkIfTestAndWarning()
        {
            String Sig = kassa.GetSignaturzertifikatSeriennummer();
            if (Sig == "01234567")
            {
                DialogResult dr = MessageBox.Show("Sie signieren mit einem TEST Zertifikat! Weitermachen?", "Warnung!", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.No)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Aborts before signing if the user declines the warning; otherwise shows the receipt text
        /// and its signature as a QR code.
        /// </summary>
        private void btnDruckeStartbeleg_Click(object sender, EventArgs e)
        {
            try
            {
                if (!checkIfTestAndWarning()) return;
                Beleg b = kassa.DruckeStartBeleg();
                textBoxAusgabe.Text = b.ToString();
                // A null signature leaves the previous QR image in place, because drawQRCode
                // returns early.
                drawQRCode(b.Signaturwert);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        // Bestätigung des Finanzamts.
        private void btnIdentifikationsBestaetigen_Click(object sender, EventArgs e)
        {
            // Kassa stores the number only after the user answers Yes; controls are then
            // recomputed, which locks the id box.
            try
            {
                if (MessageBox.Show("Der  Kasse  muss  eine  unternehmensweit  eindeutige  Kassenidentifikationsnummer, \r\ndie über FinanzOnline gemeldet werden muss, zugeordnet werden können.", "Finanzamt gemeldet?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    kassa.KassaIdentifikationFestlegen(textBoxKassaIdentifikationsnummer.Text);
                    ControlsAktivieren();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void btnDruckeMonatsbeleg_Click(object sender, EventArgs e)
        {
            try
            {
                // Same flow as the start receipt: warning check, signing through kassa, text
                // output, QR image.
                if (!checkIfTestAndWarning()) return;
                Beleg b = kassa.DruckeMonatsbeleg();
                textBoxAusgabe.Text = b.ToString();
                drawQRCode(b.Signaturwert);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void buttonAES256PasswortFestlegen_Click(object sender, EventArgs e)
        {
            try
            {
                // A 256-bit key is 32 bytes, and Base64 turns each 3 bytes into 4 characters: 32
                // bytes give 11 groups of four, or 44 characters with one padding sign. Any other
                // length is refused before kassa sees it.
                if (textBoxAESPasswort.Text.Length != 44)
                {
                    MessageBox.Show("Das Paswort muss 44 Zeichen lang sein!", "44 Zeichen?");
                    return;
                }
                if (MessageBox.Show("Das Paswort muss beim Finanzamt gemeldet werden.", "Finanzamt gemeldet?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // After storing, ControlsAktivieren disables the key box and its button, so
                    // the key cannot be changed from this screen.
                    kassa.AES256PasswortFestlegen(textBoxAESPasswort.Text);
                    ControlsAktivieren();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Draws a QR code from fixed text without involving kassa, so the image output can be
        /// checked on its own.
        /// </summary>
        private void buttonQRTest_Click(object sender, EventArgs e)
        {
            string text = "123456789";
            drawQRCode(text);
        }

        /// <summary>
        /// Renders the text with the highest error-correction level (H), 64 pixels per module and
        /// no quiet zone, and sets the picture box to stretch the image.
        /// </summary>
        private void drawQRCode(string codeToPrint)
        {
            if (codeToPrint == null) return;
            // Generator, data and QRCode are disposed after use; the bitmap from GetGraphic is
            // kept as the background image.
            using (QRCoder.QRCodeGenerator qrGenerator = new QRCodeGenerator())
            {
                using (QRCodeData qrCodeData = qrGenerator.CreateQrCode(codeToPrint, QRCodeGenerator.ECCLevel.H, false, false))
                {
                    using (QRCode qrCode = new QRCode(qrCodeData))
                    {
                        pictureBoxQRCode.BackgroundImage = qrCode.GetGraphic(64, Color.Black, Color.White, false);
                        pictureBoxQRCode.Size = new Size(pictureBoxQRCode.Width, pictureBoxQRCode.Height);
                        pictureBoxQRCode.SizeMode = PictureBoxSizeMode.CenterImage;
                        pictureBoxQRCode.SizeMode = PictureBoxSizeMode.StretchImage;
                    }
                }
            }
        }

        private void buttonStartFortlaufendeNummerFestlegen_Click(object sender, EventArgs e)
        {
            try
            {
                if (MessageBox.Show("Wollen Sie eine neue Fortlaufende Nummer festlegen? Diese muss synchron mit der Verrechnungslösung sein und die Registrierkassa muss abgeschlossen sein.", "Fortlaufende nummer", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // The text is passed on as entered; checking it is left to kassa. Controls are
                    // recomputed whether or not the user confirmed.
                    kassa.FortlaufendeNummerFestlegen(textBoxStartFortlaufendeNummer.Text);
                }
                ControlsAktivieren();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void btnDruckeProtokoll_Click(object sender, EventArgs e)
        {
            try
            {
                // The DEP text from kassa replaces whatever the output box held before.
                string dep = kassa.ErstelleDEP();
                textBoxAusgabe.Text = dep;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        // Export
        private void buttonExportDEP_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog leaves SelectedPath empty, so nothing is exported.
            try
            {
                FolderBrowserDialog fd = new FolderBrowserDialog();
                fd.ShowDialog();
                if (!String.IsNullOrWhiteSpace(fd.SelectedPath))
                {
                    // Colons and dots from the culture's date and time text become underscores so
                    // they do not break the file name; the name joins a prefix, the cash id, the
                    // time and the .dep extension.
                    string dep_path = Path.Combine(fd.SelectedPath, "DEP_" + kassa.GetKassenidentifikationsnummer() + "_" + DateTime.Now.ToString().Replace(":", "_").Replace(".", "_") + ".dep");
                    kassa.ExportiereDEP(dep_path);
                    MessageBox.Show(String.Format("DEP wurde erfolgreich exportiert. Pfad {0}.", dep_path), "DEP wurde exportiert");
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void btnPruefungDEP_Click(object sender, EventArgs e)
        {
            try
            {
                // The check result from kassa is shown as text in the output box, replacing its
                // contents.
                string dep = kassa.PruefungDEP();
                textBoxAusgabe.Text = dep;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Does no reporting of its own; it only recomputes control states.
        /// </summary>
        private void buttonSignatureMelden_Click(object sender, EventArgs e)
        {
            ControlsAktivieren();
        }

        /// <summary>
        /// Recomputing here enables the confirm button once the box holds at least one character.
        /// </summary>
        private void textBoxKassaIdentifikationsnummer_TextChanged(object sender, EventArgs e)
        {
            ControlsAktivieren();

        }

        /// <summary>
        /// Same as for the id box: typing enables or disables the key confirm button.
        /// </summary>
        private void textBoxAESPasswort_TextChanged(object sender, EventArgs e)
        {
            ControlsAktivieren();

        }

        // Sicherung Start
        private void btnSicherung_Click(object sender, EventArgs e)
        {
            // Same folder flow as the DEP export; the backup file gets the .sql extension and is
            // written by kassa.
            try
            {
                FolderBrowserDialog fd = new FolderBrowserDialog();
                fd.ShowDialog();
                if (!String.IsNullOrWhiteSpace(fd.SelectedPath))
                {
                    string sicherung_path = Path.Combine(fd.SelectedPath, "REGKASSA_" + kassa.GetKassenidentifikationsnummer() + "_" + DateTime.Now.ToString().Replace(":", "_").Replace(".", "_") + ".sql");
                    kassa.QuartalSicherung(sicherung_path);
                    MessageBox.Show(String.Format("Sicherung wurde erfolgreich exportiert. Pfad {0}.", sicherung_path), "Sicherung exportiert");
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        /// <summary>
        /// Shows three settings in the output box, saves settings and opens the configuration form
        /// as a child of the same MDI parent.
        /// </summary>
        private void konfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string cfg = "RegKassaConnectionString = " + Properties.Settings.Default.RegKassaConnectionString + Environment.NewLine;
                cfg += "SichernOptionen = " + Properties.Settings.Default.SichernOptionen + Environment.NewLine;
                cfg += "Zertifikatdienst = " + Properties.Settings.Default.Zertifikatdienst;
                textBoxAusgabe.Text = cfg;
                Properties.Settings.Default.Save();
                Konfiguration k = new Konfiguration();
                k.MdiParent = this.MdiParent;
                k.Show();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        private void comboBoxZertifikatsdienst_SelectedIndexChanged(object sender, EventArgs e)
        {
            // LoadSettings shows the current service here, which is no change.
            if (comboBoxZertifikatdienst.Text == Properties.Settings.Default.Zertifikatdienst)
                return;
            try
            {
                // The choice is written to both the application settings and the Konfiguration
                // store, then LoadSettings rebuilds kassa and refreshes every field.
                Properties.Settings.Default.Zertifikatdienst = comboBoxZertifikatdienst.Text;
                Konfiguration.SetSetting("Zertifikatdienst", comboBoxZertifikatdienst.Text);
                Properties.Settings.Default.Save();
                LoadSettings();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void label8_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Passes null sender and arguments; the menu handler does not read either.
        /// </summary>
        private void buttonKonfiguration_Click(object sender, EventArgs e)
        {
            konfigurationToolStripMenuItem_Click(null, null);
        }

        /// <summary>
        /// Runs during LoadSettings; a stored value other than true or false makes Boolean.Parse
        /// throw, which reaches LoadSettings' error dialog.
        /// </summary>
        private void CheckAutostart()
        {
            ClassSettings cfg = new ClassSettings();
            Properties.Settings.Default.ZertifikatdienstServerAutoStart = Boolean.Parse(cfg.Read("ZertifikatdienstServerAutoStart"));

            if (Properties.Settings.Default.ZertifikatdienstServerAutoStart)
            {
                // This server gets no ServerCall handler, so unlike the menu-started server its
                // calls are not shown in the output box.
                SynchronousSocketServer server = new SynchronousSocketServer();
                server.Start();
            }
        }

        /// <summary>
        /// Subscribes before starting so that calls received after the start are appended to the
        /// output box.
        /// </summary>
        private void starteServerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                SynchronousSocketServer server = new SynchronousSocketServer();
                server.ServerCall += OnServerCall;
                server.Start();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        private void OnServerCall(object sender, EventArgs e)
        {
            // Any EventArgs of another type makes the cast throw InvalidCastException.
            ServerCallEventArgs ev = (ServerCallEventArgs)e;
            // Raised on the server's thread: the text box is changed on the window's thread.
            textBoxAusgabe.BeginInvoke((Action)(() => textBoxAusgabe.Text += ev.GetCall() + "\n"));
        }

        /// <summary>
        /// Same wiring as the real server, but StartDummyServer is called instead of Start.
        /// </summary>
        private void starteDummyServerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                SynchronousSocketServer server = new SynchronousSocketServer();
                server.ServerCall += OnServerCall;
                server.StartDummyServer();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// The relative name is resolved against the process's current directory.
        /// </summary>
        private void logFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String name = "log.txt";
            try
            {
                // FileShare.ReadWrite lets the file be read while the logger still holds it open
                // for writing.
                using (FileStream fileStream = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader streamReader = new StreamReader(fileStream))
                    {
                        string result = streamReader.ReadToEnd();
                        textBoxAusgabe.Text = result;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Fills the key box only while it is editable and empty, so an entered or stored key is
        /// never overwritten.
        /// </summary>
        private void buttonGenAES_Click(object sender, EventArgs e)
        {
            if(textBoxAESPasswort.Enabled)
            {
                if(textBoxAESPasswort.Text.Length == 0)
                    textBoxAESPasswort.Text = "<AES256-KEY-BASE64-PLACEHOLDER>";
            }
        }

        private void linkLabelAESKey_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Process.Start with an address opens it through the system's default handler.
            System.Diagnostics.Process.Start("http://www.digitalsanctuary.com/aes-key-generator.php");
        }

        private void linkLabelAESKey_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.digitalsanctuary.com/aes-key-generator.php");
        }

        /// <summary>
        /// Calls the static info command and shows its text output.
        /// </summary>
        private void regKPInfoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                textBoxAusgabe.Text = ZertifikatdienstSecureCardRegKP.executeCMD_Info();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Unpacks the chosen archive into a folder beside the data path, then, after a Yes, loads
        /// the files into the database through kassa.
        /// </summary>
        private void buttonWiederherstellen_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog fn = new OpenFileDialog();
                fn.ShowDialog();
                // Cancelling the dialog leaves FileName empty, so nothing is unpacked.
                if (!String.IsNullOrWhiteSpace(fn.FileName))
                {
                    string wiederherstellungs_path = fn.FileName;
                    // The suffix is appended to the path string, for example a data path C:\Daten
                    // gives C:\Daten_restore.
                    string wiederherstellungs_path_decomp = ClassSettings.GetDataPath() + "_restore";

                    Zip.DecompressToDirectory(wiederherstellungs_path, wiederherstellungs_path_decomp, handler);

                    DialogResult selectMessage = MessageBox.Show(String.Format("Wiederherstellung der Dateien wurde erfolgreich durchgeführt. Pfad {0}. Jetzt die Daten in die Datenbank einspielen?", wiederherstellungs_path_decomp), "Wiederherstellung erfolgreich", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (selectMessage == DialogResult.Yes)
                    {
                        // The restore runs on the window thread, so the cursor change is the only
                        // sign of progress; the finally block resets it even if Wiederherstellung
                        // throws.
                        Cursor = Cursors.Help;
                        kassa.Wiederherstellung(wiederherstellungs_path_decomp);
                        Cursor = Cursors.Default;
                        MessageBox.Show("Fertig! Sie sollten IntraSell neu starten.", "Erfolg", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Progress callback for DecompressToDirectory; messages go to the console, not to the
        /// window.
        /// </summary>
        private static void handler(string sMessage)
        {
            Console.Write(sMessage);
        }

        private void label6_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reads the serial from kassa, not from the box, parses it as decimal and shows it as
        /// lowercase hex: 255 becomes "ff". A null or non-numeric serial throws and is shown
        /// through ShowException.
        /// </summary>
        private void textBoxSignaturzertifikatSeriennummer_TextChanged(object sender, EventArgs e)
        {
            try
            {
                var seriennummerDEC = int.Parse(kassa.GetSignaturzertifikatSeriennummer());
                var seriennummerHEX = seriennummerDEC.ToString("x");

                textBoxSignaturzertifikatSeriennummerHEX.Text = seriennummerHEX;

            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// The menu entry reuses the button handler, so both paths behave the same.
        /// </summary>
        private void wiederherstellenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            buttonWiederherstellen_Click(sender, e);
        }

        /// <summary>
        /// The menu entry reuses the backup button handler with the same folder dialog and file
        /// naming.
        /// </summary>
        private void sicherungErstellenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            btnSicherung_Click(sender, e);
        }

        /// <summary>
        /// Disposes the designer's component container only when called through Dispose, not from
        /// the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out every control and wires each event handler, including the Load
        /// handler that creates kassa; the id, key and serial boxes start disabled until
        /// ControlsAktivieren runs.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegistrierkassaFunktionen));
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxKassaIdentifikationsnummer = new System.Windows.Forms.TextBox();
            this.btnDruckeMonatsbeleg = new System.Windows.Forms.Button();
            this.btnIdentifikationsBestaetigen = new System.Windows.Forms.Button();
            this.panelKassaFunktionen = new System.Windows.Forms.Panel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBoxQRCode = new System.Windows.Forms.PictureBox();
            this.buttonQRTest = new System.Windows.Forms.Button();
            this.btnDruckeStartbeleg = new System.Windows.Forms.Button();
            this.btnDruckeProtokoll = new System.Windows.Forms.Button();
            this.btnPruefungDEP = new System.Windows.Forms.Button();
            this.btnSicherung = new System.Windows.Forms.Button();
            this.buttonExportDEP = new System.Windows.Forms.Button();
            this.buttonWiederherstellen = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.linkLabelAESKey = new System.Windows.Forms.LinkLabel();
            this.label2 = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxAESPasswort = new System.Windows.Forms.TextBox();
            this.btnAES256PasswortFestlegen = new System.Windows.Forms.Button();
            this.textBoxAusgabe = new System.Windows.Forms.TextBox();
            this.buttonStartFortlaufendeNummerFestlegen = new System.Windows.Forms.Button();
            this.textBoxStartFortlaufendeNummer = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.buttonSignatureMelden = new System.Windows.Forms.Button();
            this.textBoxSignaturzertifikatSeriennummer = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.registrierkassaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.konfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.starteServerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.starteDummyServerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.logFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.regKPInfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sicherungToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sicherungErstellenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.wiederherstellenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label8 = new System.Windows.Forms.Label();
            this.comboBoxZertifikatdienst = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonKonfiguration = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonGenAES = new System.Windows.Forms.Button();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxSignaturzertifikatSeriennummerHEX = new System.Windows.Forms.TextBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.panelKassaFunktionen.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxQRCode)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(252, 33);
            this.label1.TabIndex = 1;
            this.label1.Text = "Kassa Identifikationsnummer:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxKassaIdentifikationsnummer
            // 
            this.textBoxKassaIdentifikationsnummer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxKassaIdentifikationsnummer.Enabled = false;
            this.textBoxKassaIdentifikationsnummer.Location = new System.Drawing.Point(261, 6);
            this.textBoxKassaIdentifikationsnummer.Margin = new System.Windows.Forms.Padding(3, 6, 3, 2);
            this.textBoxKassaIdentifikationsnummer.Name = "textBoxKassaIdentifikationsnummer";
            this.textBoxKassaIdentifikationsnummer.Size = new System.Drawing.Size(252, 22);
            this.textBoxKassaIdentifikationsnummer.TabIndex = 2;
            this.textBoxKassaIdentifikationsnummer.TextChanged += new System.EventHandler(this.textBoxKassaIdentifikationsnummer_TextChanged);
            // 
            // btnDruckeMonatsbeleg
            // 
            this.btnDruckeMonatsbeleg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnDruckeMonatsbeleg.Image = global::Registrierkassa.Properties.Resources.print_48x48;
            this.btnDruckeMonatsbeleg.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDruckeMonatsbeleg.Location = new System.Drawing.Point(261, 2);
            this.btnDruckeMonatsbeleg.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnDruckeMonatsbeleg.Name = "btnDruckeMonatsbeleg";
            this.btnDruckeMonatsbeleg.Size = new System.Drawing.Size(252, 53);
            this.btnDruckeMonatsbeleg.TabIndex = 3;
            this.btnDruckeMonatsbeleg.Text = "Drucke &Monatsbeleg";
            this.btnDruckeMonatsbeleg.UseVisualStyleBackColor = true;
            this.btnDruckeMonatsbeleg.Click += new System.EventHandler(this.btnDruckeMonatsbeleg_Click);
            // 
            // btnIdentifikationsBestaetigen
            // 
            this.btnIdentifikationsBestaetigen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnIdentifikationsBestaetigen.Enabled = false;
            this.btnIdentifikationsBestaetigen.Location = new System.Drawing.Point(519, 2);
            this.btnIdentifikationsBestaetigen.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnIdentifikationsBestaetigen.Name = "btnIdentifikationsBestaetigen";
            this.btnIdentifikationsBestaetigen.Size = new System.Drawing.Size(254, 29);
            this.btnIdentifikationsBestaetigen.TabIndex = 4;
            this.btnIdentifikationsBestaetigen.Text = "Identifikation bestätigen";
            this.btnIdentifikationsBestaetigen.UseVisualStyleBackColor = true;
            this.btnIdentifikationsBestaetigen.Click += new System.EventHandler(this.btnIdentifikationsBestaetigen_Click);
            // 
            // panelKassaFunktionen
            // 
            this.panelKassaFunktionen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelKassaFunktionen.Controls.Add(this.tableLayoutPanel2);
            this.panelKassaFunktionen.Location = new System.Drawing.Point(8, 204);
            this.panelKassaFunktionen.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panelKassaFunktionen.Name = "panelKassaFunktionen";
            this.panelKassaFunktionen.Size = new System.Drawing.Size(776, 230);
            this.panelKassaFunktionen.TabIndex = 6;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.BackColor = System.Drawing.Color.LightSkyBlue;
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel2.Controls.Add(this.pictureBoxQRCode, 2, 1);
            this.tableLayoutPanel2.Controls.Add(this.buttonQRTest, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnDruckeStartbeleg, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnDruckeProtokoll, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.btnDruckeMonatsbeleg, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnPruefungDEP, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.btnSicherung, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.buttonExportDEP, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.buttonWiederherstellen, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.label3, 0, 3);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(4);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 4;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(776, 230);
            this.tableLayoutPanel2.TabIndex = 28;
            // 
            // pictureBoxQRCode
            // 
            this.pictureBoxQRCode.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pictureBoxQRCode.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pictureBoxQRCode.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxQRCode.Location = new System.Drawing.Point(571, 61);
            this.pictureBoxQRCode.Margin = new System.Windows.Forms.Padding(4);
            this.pictureBoxQRCode.Name = "pictureBoxQRCode";
            this.tableLayoutPanel2.SetRowSpan(this.pictureBoxQRCode, 2);
            this.pictureBoxQRCode.Size = new System.Drawing.Size(149, 105);
            this.pictureBoxQRCode.TabIndex = 15;
            this.pictureBoxQRCode.TabStop = false;
            // 
            // buttonQRTest
            // 
            this.buttonQRTest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonQRTest.Location = new System.Drawing.Point(520, 4);
            this.buttonQRTest.Margin = new System.Windows.Forms.Padding(4);
            this.buttonQRTest.Name = "buttonQRTest";
            this.buttonQRTest.Size = new System.Drawing.Size(252, 49);
            this.buttonQRTest.TabIndex = 14;
            this.buttonQRTest.Text = "QR";
            this.buttonQRTest.UseVisualStyleBackColor = true;
            this.buttonQRTest.Click += new System.EventHandler(this.buttonQRTest_Click);
            // 
            // btnDruckeStartbeleg
            // 
            this.btnDruckeStartbeleg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnDruckeStartbeleg.Image = global::Registrierkassa.Properties.Resources.print_48x48;
            this.btnDruckeStartbeleg.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDruckeStartbeleg.Location = new System.Drawing.Point(3, 2);
            this.btnDruckeStartbeleg.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnDruckeStartbeleg.Name = "btnDruckeStartbeleg";
            this.btnDruckeStartbeleg.Size = new System.Drawing.Size(252, 53);
            this.btnDruckeStartbeleg.TabIndex = 0;
            this.btnDruckeStartbeleg.Text = "Drucke Startbeleg";
            this.btnDruckeStartbeleg.UseVisualStyleBackColor = true;
            this.btnDruckeStartbeleg.Click += new System.EventHandler(this.btnDruckeStartbeleg_Click);
            // 
            // btnDruckeProtokoll
            // 
            this.btnDruckeProtokoll.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnDruckeProtokoll.Location = new System.Drawing.Point(3, 59);
            this.btnDruckeProtokoll.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnDruckeProtokoll.Name = "btnDruckeProtokoll";
            this.btnDruckeProtokoll.Size = new System.Drawing.Size(252, 53);
            this.btnDruckeProtokoll.TabIndex = 13;
            this.btnDruckeProtokoll.Text = "Erstelle DEP (Protokoll)";
            this.btnDruckeProtokoll.UseVisualStyleBackColor = true;
            this.btnDruckeProtokoll.Click += new System.EventHandler(this.btnDruckeProtokoll_Click);
            // 
            // btnPruefungDEP
            // 
            this.btnPruefungDEP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnPruefungDEP.Image = global::Registrierkassa.Properties.Resources.Check48x48;
            this.btnPruefungDEP.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPruefungDEP.Location = new System.Drawing.Point(3, 116);
            this.btnPruefungDEP.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnPruefungDEP.Name = "btnPruefungDEP";
            this.btnPruefungDEP.Size = new System.Drawing.Size(252, 53);
            this.btnPruefungDEP.TabIndex = 15;
            this.btnPruefungDEP.Text = "Prüfung DEP";
            this.btnPruefungDEP.UseVisualStyleBackColor = true;
            this.btnPruefungDEP.Click += new System.EventHandler(this.btnPruefungDEP_Click);
            // 
            // btnSicherung
            // 
            this.btnSicherung.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnSicherung.Location = new System.Drawing.Point(261, 116);
            this.btnSicherung.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnSicherung.Name = "btnSicherung";
            this.btnSicherung.Size = new System.Drawing.Size(252, 53);
            this.btnSicherung.TabIndex = 16;
            this.btnSicherung.Text = "&Sicherung erstellen";
            this.btnSicherung.UseVisualStyleBackColor = true;
            this.btnSicherung.Click += new System.EventHandler(this.btnSicherung_Click);
            // 
            // buttonExportDEP
            // 
            this.buttonExportDEP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonExportDEP.Image = global::Registrierkassa.Properties.Resources.stock_export_48x48;
            this.buttonExportDEP.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonExportDEP.Location = new System.Drawing.Point(261, 59);
            this.buttonExportDEP.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonExportDEP.Name = "buttonExportDEP";
            this.buttonExportDEP.Size = new System.Drawing.Size(252, 53);
            this.buttonExportDEP.TabIndex = 14;
            this.buttonExportDEP.Text = "Export &DEP";
            this.buttonExportDEP.UseVisualStyleBackColor = true;
            this.buttonExportDEP.Click += new System.EventHandler(this.buttonExportDEP_Click);
            // 
            // buttonWiederherstellen
            // 
            this.buttonWiederherstellen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonWiederherstellen.Location = new System.Drawing.Point(262, 175);
            this.buttonWiederherstellen.Margin = new System.Windows.Forms.Padding(4);
            this.buttonWiederherstellen.Name = "buttonWiederherstellen";
            this.buttonWiederherstellen.Size = new System.Drawing.Size(250, 51);
            this.buttonWiederherstellen.TabIndex = 17;
            this.buttonWiederherstellen.Text = "&Wiederherstellen";
            this.buttonWiederherstellen.UseVisualStyleBackColor = true;
            this.buttonWiederherstellen.Click += new System.EventHandler(this.buttonWiederherstellen_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point(3, 171);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(252, 59);
            this.label3.TabIndex = 18;
            this.label3.Text = "Unterstütze Karten: A-Trust CardOS, A-Trust ACOS";
            // 
            // linkLabelAESKey
            // 
            this.linkLabelAESKey.AutoSize = true;
            this.linkLabelAESKey.Cursor = System.Windows.Forms.Cursors.Hand;
            this.linkLabelAESKey.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabelAESKey.ForeColor = System.Drawing.Color.Blue;
            this.linkLabelAESKey.Location = new System.Drawing.Point(137, 0);
            this.linkLabelAESKey.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.linkLabelAESKey.Name = "linkLabelAESKey";
            this.linkLabelAESKey.Size = new System.Drawing.Size(70, 16);
            this.linkLabelAESKey.TabIndex = 17;
            this.linkLabelAESKey.TabStop = true;
            this.linkLabelAESKey.Text = "Key Tool";
            this.linkLabelAESKey.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelAESKey_LinkClicked);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 16);
            this.label2.TabIndex = 7;
            this.label2.Text = "Status:";
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelStatus.AutoSize = true;
            this.labelStatus.BackColor = System.Drawing.Color.Red;
            this.labelStatus.Location = new System.Drawing.Point(57, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(63, 16);
            this.labelStatus.TabIndex = 8;
            this.labelStatus.Text = "OFFLINE";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(127, 16);
            this.label4.TabIndex = 9;
            this.label4.Text = "AES 256 Key (44 Z.):";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxAESPasswort
            // 
            this.textBoxAESPasswort.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxAESPasswort.Enabled = false;
            this.textBoxAESPasswort.Location = new System.Drawing.Point(261, 39);
            this.textBoxAESPasswort.Margin = new System.Windows.Forms.Padding(3, 6, 3, 2);
            this.textBoxAESPasswort.Name = "textBoxAESPasswort";
            this.textBoxAESPasswort.Size = new System.Drawing.Size(252, 22);
            this.textBoxAESPasswort.TabIndex = 10;
            this.textBoxAESPasswort.TextChanged += new System.EventHandler(this.textBoxAESPasswort_TextChanged);
            // 
            // btnAES256PasswortFestlegen
            // 
            this.btnAES256PasswortFestlegen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnAES256PasswortFestlegen.Enabled = false;
            this.btnAES256PasswortFestlegen.Location = new System.Drawing.Point(519, 35);
            this.btnAES256PasswortFestlegen.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnAES256PasswortFestlegen.Name = "btnAES256PasswortFestlegen";
            this.btnAES256PasswortFestlegen.Size = new System.Drawing.Size(254, 29);
            this.btnAES256PasswortFestlegen.TabIndex = 11;
            this.btnAES256PasswortFestlegen.Text = "Passwort bestätigen";
            this.btnAES256PasswortFestlegen.UseVisualStyleBackColor = true;
            this.btnAES256PasswortFestlegen.Click += new System.EventHandler(this.buttonAES256PasswortFestlegen_Click);
            // 
            // textBoxAusgabe
            // 
            this.textBoxAusgabe.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxAusgabe.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxAusgabe.Location = new System.Drawing.Point(0, 439);
            this.textBoxAusgabe.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.textBoxAusgabe.Multiline = true;
            this.textBoxAusgabe.Name = "textBoxAusgabe";
            this.textBoxAusgabe.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxAusgabe.Size = new System.Drawing.Size(783, 321);
            this.textBoxAusgabe.TabIndex = 12;
            // 
            // buttonStartFortlaufendeNummerFestlegen
            // 
            this.buttonStartFortlaufendeNummerFestlegen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonStartFortlaufendeNummerFestlegen.Location = new System.Drawing.Point(519, 68);
            this.buttonStartFortlaufendeNummerFestlegen.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonStartFortlaufendeNummerFestlegen.Name = "buttonStartFortlaufendeNummerFestlegen";
            this.buttonStartFortlaufendeNummerFestlegen.Size = new System.Drawing.Size(254, 29);
            this.buttonStartFortlaufendeNummerFestlegen.TabIndex = 18;
            this.buttonStartFortlaufendeNummerFestlegen.Text = "Fortlaufende Nr festlegen";
            this.buttonStartFortlaufendeNummerFestlegen.UseVisualStyleBackColor = true;
            this.buttonStartFortlaufendeNummerFestlegen.Click += new System.EventHandler(this.buttonStartFortlaufendeNummerFestlegen_Click);
            // 
            // textBoxStartFortlaufendeNummer
            // 
            this.textBoxStartFortlaufendeNummer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxStartFortlaufendeNummer.Location = new System.Drawing.Point(261, 72);
            this.textBoxStartFortlaufendeNummer.Margin = new System.Windows.Forms.Padding(3, 6, 3, 2);
            this.textBoxStartFortlaufendeNummer.Name = "textBoxStartFortlaufendeNummer";
            this.textBoxStartFortlaufendeNummer.Size = new System.Drawing.Size(252, 22);
            this.textBoxStartFortlaufendeNummer.TabIndex = 17;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label5.Location = new System.Drawing.Point(3, 66);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(252, 33);
            this.label5.TabIndex = 16;
            this.label5.Text = "Belegnummer:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonSignatureMelden
            // 
            this.buttonSignatureMelden.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonSignatureMelden.Enabled = false;
            this.buttonSignatureMelden.Location = new System.Drawing.Point(519, 101);
            this.buttonSignatureMelden.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonSignatureMelden.Name = "buttonSignatureMelden";
            this.buttonSignatureMelden.Size = new System.Drawing.Size(254, 29);
            this.buttonSignatureMelden.TabIndex = 21;
            this.buttonSignatureMelden.Text = "Signatur FA melden";
            this.buttonSignatureMelden.UseVisualStyleBackColor = true;
            this.buttonSignatureMelden.Click += new System.EventHandler(this.buttonSignatureMelden_Click);
            // 
            // textBoxSignaturzertifikatSeriennummer
            // 
            this.textBoxSignaturzertifikatSeriennummer.Enabled = false;
            this.textBoxSignaturzertifikatSeriennummer.Location = new System.Drawing.Point(3, 6);
            this.textBoxSignaturzertifikatSeriennummer.Margin = new System.Windows.Forms.Padding(3, 6, 3, 2);
            this.textBoxSignaturzertifikatSeriennummer.Name = "textBoxSignaturzertifikatSeriennummer";
            this.textBoxSignaturzertifikatSeriennummer.Size = new System.Drawing.Size(123, 22);
            this.textBoxSignaturzertifikatSeriennummer.TabIndex = 20;
            this.textBoxSignaturzertifikatSeriennummer.TextChanged += new System.EventHandler(this.textBoxSignaturzertifikatSeriennummer_TextChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label6.Location = new System.Drawing.Point(3, 99);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(252, 33);
            this.label6.TabIndex = 19;
            this.label6.Text = "Signatur # (DEC/HEX):";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label6.Click += new System.EventHandler(this.label6_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.registrierkassaToolStripMenuItem,
            this.sicherungToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new System.Windows.Forms.Padding(8, 2, 0, 2);
            this.menuStrip1.Size = new System.Drawing.Size(784, 24);
            this.menuStrip1.TabIndex = 25;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // registrierkassaToolStripMenuItem
            // 
            this.registrierkassaToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.konfigurationToolStripMenuItem,
            this.starteServerToolStripMenuItem,
            this.starteDummyServerToolStripMenuItem,
            this.logFileToolStripMenuItem,
            this.regKPInfoToolStripMenuItem});
            this.registrierkassaToolStripMenuItem.Name = "registrierkassaToolStripMenuItem";
            this.registrierkassaToolStripMenuItem.Size = new System.Drawing.Size(96, 20);
            this.registrierkassaToolStripMenuItem.Text = "&Registrierkasse";
            // 
            // konfigurationToolStripMenuItem
            // 
            this.konfigurationToolStripMenuItem.Name = "konfigurationToolStripMenuItem";
            this.konfigurationToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.konfigurationToolStripMenuItem.Text = "&Konfiguration";
            this.konfigurationToolStripMenuItem.Click += new System.EventHandler(this.konfigurationToolStripMenuItem_Click);
            // 
            // starteServerToolStripMenuItem
            // 
            this.starteServerToolStripMenuItem.Name = "starteServerToolStripMenuItem";
            this.starteServerToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.starteServerToolStripMenuItem.Text = "&Starte Server";
            this.starteServerToolStripMenuItem.Click += new System.EventHandler(this.starteServerToolStripMenuItem_Click);
            // 
            // starteDummyServerToolStripMenuItem
            // 
            this.starteDummyServerToolStripMenuItem.Name = "starteDummyServerToolStripMenuItem";
            this.starteDummyServerToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.starteDummyServerToolStripMenuItem.Text = "Starte &Dummy Server";
            this.starteDummyServerToolStripMenuItem.Click += new System.EventHandler(this.starteDummyServerToolStripMenuItem_Click);
            // 
            // logFileToolStripMenuItem
            // 
            this.logFileToolStripMenuItem.Name = "logFileToolStripMenuItem";
            this.logFileToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.logFileToolStripMenuItem.Text = "&Log File";
            this.logFileToolStripMenuItem.Click += new System.EventHandler(this.logFileToolStripMenuItem_Click);
            // 
            // regKPInfoToolStripMenuItem
            // 
            this.regKPInfoToolStripMenuItem.Name = "regKPInfoToolStripMenuItem";
            this.regKPInfoToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.regKPInfoToolStripMenuItem.Text = "RegKP Info";
            this.regKPInfoToolStripMenuItem.Click += new System.EventHandler(this.regKPInfoToolStripMenuItem_Click);
            // 
            // sicherungToolStripMenuItem
            // 
            this.sicherungToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sicherungErstellenToolStripMenuItem,
            this.wiederherstellenToolStripMenuItem});
            this.sicherungToolStripMenuItem.Name = "sicherungToolStripMenuItem";
            this.sicherungToolStripMenuItem.Size = new System.Drawing.Size(72, 20);
            this.sicherungToolStripMenuItem.Text = "Sicherung";
            // 
            // sicherungErstellenToolStripMenuItem
            // 
            this.sicherungErstellenToolStripMenuItem.Name = "sicherungErstellenToolStripMenuItem";
            this.sicherungErstellenToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.sicherungErstellenToolStripMenuItem.Text = "Sicherung erstellen";
            this.sicherungErstellenToolStripMenuItem.Click += new System.EventHandler(this.sicherungErstellenToolStripMenuItem_Click);
            // 
            // wiederherstellenToolStripMenuItem
            // 
            this.wiederherstellenToolStripMenuItem.Name = "wiederherstellenToolStripMenuItem";
            this.wiederherstellenToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.wiederherstellenToolStripMenuItem.Text = "Wiederherstellen";
            this.wiederherstellenToolStripMenuItem.Click += new System.EventHandler(this.wiederherstellenToolStripMenuItem_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label8.Location = new System.Drawing.Point(3, 132);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(252, 33);
            this.label8.TabIndex = 26;
            this.label8.Text = "Zertifikatdienst:";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label8.Click += new System.EventHandler(this.label8_Click);
            // 
            // comboBoxZertifikatdienst
            // 
            this.comboBoxZertifikatdienst.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxZertifikatdienst.FormattingEnabled = true;
            this.comboBoxZertifikatdienst.Items.AddRange(new object[] {
            "ZertifikatdienstSecureCardRegKP",
            "ZertifikatdienstSecureCard",
            "ZertifikatdienstServer",
            "ZertifikatdienstOnline",
            "ZertifikatdienstTestOnly"});
            this.comboBoxZertifikatdienst.Location = new System.Drawing.Point(262, 136);
            this.comboBoxZertifikatdienst.Margin = new System.Windows.Forms.Padding(4);
            this.comboBoxZertifikatdienst.Name = "comboBoxZertifikatdienst";
            this.comboBoxZertifikatdienst.Size = new System.Drawing.Size(250, 24);
            this.comboBoxZertifikatdienst.TabIndex = 21;
            this.comboBoxZertifikatdienst.SelectedIndexChanged += new System.EventHandler(this.comboBoxZertifikatsdienst_SelectedIndexChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.LightSkyBlue;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.Controls.Add(this.btnIdentifikationsBestaetigen, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxZertifikatdienst, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.textBoxKassaIdentifikationsnummer, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label8, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBoxAESPasswort, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnAES256PasswortFestlegen, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.buttonSignatureMelden, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.label5, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.textBoxStartFortlaufendeNummer, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.label6, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.buttonStartFortlaufendeNummerFestlegen, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.buttonKonfiguration, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 1, 3);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(8, 33);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(776, 165);
            this.tableLayoutPanel1.TabIndex = 27;
            // 
            // buttonKonfiguration
            // 
            this.buttonKonfiguration.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonKonfiguration.Location = new System.Drawing.Point(520, 136);
            this.buttonKonfiguration.Margin = new System.Windows.Forms.Padding(4);
            this.buttonKonfiguration.Name = "buttonKonfiguration";
            this.buttonKonfiguration.Size = new System.Drawing.Size(252, 25);
            this.buttonKonfiguration.TabIndex = 27;
            this.buttonKonfiguration.Text = "Konfiguration";
            this.buttonKonfiguration.UseVisualStyleBackColor = true;
            this.buttonKonfiguration.Click += new System.EventHandler(this.buttonKonfiguration_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.label4);
            this.flowLayoutPanel1.Controls.Add(this.linkLabelAESKey);
            this.flowLayoutPanel1.Controls.Add(this.buttonGenAES);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 39);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(258, 27);
            this.flowLayoutPanel1.TabIndex = 28;
            // 
            // buttonGenAES
            // 
            this.buttonGenAES.Location = new System.Drawing.Point(211, 0);
            this.buttonGenAES.Margin = new System.Windows.Forms.Padding(0);
            this.buttonGenAES.Name = "buttonGenAES";
            this.buttonGenAES.Size = new System.Drawing.Size(47, 25);
            this.buttonGenAES.TabIndex = 18;
            this.buttonGenAES.Text = "->";
            this.buttonGenAES.UseVisualStyleBackColor = true;
            this.buttonGenAES.Click += new System.EventHandler(this.buttonGenAES_Click);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel3.Controls.Add(this.textBoxSignaturzertifikatSeriennummerHEX, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.textBoxSignaturzertifikatSeriennummer, 0, 0);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(258, 99);
            this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(258, 33);
            this.tableLayoutPanel3.TabIndex = 29;
            // 
            // textBoxSignaturzertifikatSeriennummerHEX
            // 
            this.textBoxSignaturzertifikatSeriennummerHEX.Enabled = false;
            this.textBoxSignaturzertifikatSeriennummerHEX.Location = new System.Drawing.Point(132, 6);
            this.textBoxSignaturzertifikatSeriennummerHEX.Margin = new System.Windows.Forms.Padding(3, 6, 3, 2);
            this.textBoxSignaturzertifikatSeriennummerHEX.Name = "textBoxSignaturzertifikatSeriennummerHEX";
            this.textBoxSignaturzertifikatSeriennummerHEX.Size = new System.Drawing.Size(123, 22);
            this.textBoxSignaturzertifikatSeriennummerHEX.TabIndex = 21;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel2.Controls.Add(this.label2);
            this.flowLayoutPanel2.Controls.Add(this.labelStatus);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(615, 7);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(4);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(163, 26);
            this.flowLayoutPanel2.TabIndex = 28;
            // 
            // RegistrierkassaFunktionen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 761);
            this.Controls.Add(this.flowLayoutPanel2);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.textBoxAusgabe);
            this.Controls.Add(this.panelKassaFunktionen);
            this.Controls.Add(this.menuStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "RegistrierkassaFunktionen";
            this.Text = "Registrierkassa, www.kassenhersteller.example 2016-2024, Alle Rechte Vorbehalten.";
            this.Load += new System.EventHandler(this.Registrierkassa_Load);
            this.panelKassaFunktionen.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxQRCode)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
