/*
 * Implements the cash register workflow on top of a storage object and a certificate service
 * chosen from settings. DruckeBeleg is the central path: it loads the register, first signs any
 * receipts queued while signing was unavailable, builds the receipt text with the encrypted
 * turnover and a hash chain to the previous receipt, has it signed, renders the QR code, appends
 * the receipt to the current data log, saves and raises an event. Start, month and zero-value
 * receipts all go through it. Most public methods call speicher.Load before reading and
 * speicher.Save after writing.
 */
using log4net;
#region Imports

using Microsoft.VisualBasic;
using Registrierkassa.DemoCashBox;
using Registrierkassa.Forms;
using Registrierkassa.Model;
using Registrierkassa.Signatur;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

#endregion

namespace Registrierkassa
{
    [System.Runtime.InteropServices.GuidAttribute("4B8E8B1A-E464-4CB9-B99A-39A0667D8D5E"), System.Runtime.InteropServices.ComVisibleAttribute(true), System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class Registrierkassa : RegistrierkassaInterface, IDisposable
    {
        /// <summary>
        /// Separator between the fields of the receipt text; GeneriereBarcodeParagraph10 splits on
        /// the same character to count tokens.
        /// </summary>
        private const string TRENNZEICHEN = "_";
        /// <summary>
        /// Prefix of every receipt text; its leading separator makes the first token empty when the
        /// text is split on "_".
        /// </summary>
        private const string START = "_R1-AT1_";
        private static ILog logger = LogManager.GetLogger("Registrierkassa");

        internal SpeicherInterface speicher;
        /// <summary>
        /// Assigned once in the constructor from the Zertifikatdienst setting; all signing, serial
        /// lookups and verification go through it.
        /// </summary>
        private readonly ZertifikatdienstInterface zertifikatdienst;

        /// <summary>
        /// Native entry point used only by EncryptAES256_causes_application_crash; the encrypted
        /// result comes back through the ref string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"RegKPWrapper.dll",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi,
            SetLastError = true)]
        public static extern int encryptTurnOverCounter(string sKassen_ID, string sBeleg_NR, string sBASE64_AES_KEY, int iKassenStand, ref string turnoverEncrypted);

        /// <summary>
        /// Overwritten by every constructor call, so getInstance returns the most recently created
        /// register, or null before the first one.
        /// </summary>
        private static Registrierkassa _instance;
        internal static Registrierkassa getInstance() { return _instance; }

        #region publiceventhandler
        /// <summary>
        /// Static, so subscribers hear about receipts from every instance; DruckeBeleg raises it
        /// once per stored receipt, signed or queued.
        /// </summary>
        public static event EventHandler BelegErstellt;

        protected virtual void OnBelegErstellt(EventArgs e)
        {
            if (BelegErstellt != null)
                BelegErstellt(this, e);
        }
        #endregion

        #region constructors

        public Registrierkassa()
        {
            logger.Debug("Init");
            try
            {
                _instance = this;
                // Settings must be loaded first because the service choice below reads
                // Properties.Settings.Default.
                Forms.Konfiguration.LoadSettings();
                this.speicher = new SpeicherDB();          

                // The setting is matched by substring in this order, and a null or unmatched value
                // falls through to ZertifikatdienstSecureCard; for example
                // "ZertifikatdienstSecureCardRegKP" matches none of the first three checks and
                // gets the RegKP service.
                if (Properties.Settings.Default.Zertifikatdienst != null &&
                    Properties.Settings.Default.Zertifikatdienst.Contains("ZertifikatdienstTestOnly"))
                {
                    this.zertifikatdienst = new ZertifikatdienstTestOnly();
                }
                else if (Properties.Settings.Default.Zertifikatdienst != null &&
                    Properties.Settings.Default.Zertifikatdienst.Contains("ZertifikatdienstServer"))
                {
                    this.zertifikatdienst = new ZertifikatdienstServer();
                }
                else if (Properties.Settings.Default.Zertifikatdienst != null &&
                    Properties.Settings.Default.Zertifikatdienst.Contains("ZertifikatdienstOnline"))
                {
                    this.zertifikatdienst = new ZertifikatdienstOnline();
                }
                else if (Properties.Settings.Default.Zertifikatdienst != null &&
                    Properties.Settings.Default.Zertifikatdienst.Contains("ZertifikatdienstSecureCardRegKP"))
                {
                    this.zertifikatdienst = new ZertifikatdienstSecureCardRegKP();
                }
                else
                {
                    this.zertifikatdienst = new ZertifikatdienstSecureCard();
                }
            }
            catch (Exception ex)
            {
                // Logged and passed on: a register without its storage or certificate service
                // could do nothing.
                logger.Error("Init", ex);
                logger.Error(ex);
                throw;
            }
        }
        #endregion

        #region RegistrierkassaInterface Members

        /// <summary>
        /// Gibt die Kassenidentifikationsnummer zurück.
        /// </summary>
        /// <returns></returns>
        public string GetKassenidentifikationsnummer()
        {
            logger.Debug("GetKassenidentifikationsnummer");
            speicher.Load();

            Kassa Kasse = speicher.LadeKassa(false);
            // Returns null while storage holds no register yet.
            if (Kasse == null)
                return null;
            else
                return Kasse.Identifikation;
        }

        /// <summary>
        /// Setzt die Kassa in Betrieb, bzw. initialisiert sie. Es wird auch der Startbeleg gedruckt.
        /// </summary>
        /// <returns></returns>
        public bool InitForFirstTime()
        {
            logger.Info("InitForFirstTime");
            return speicher.InitForFirstTime();
        }

        /// <summary>
        /// Setzt das Speichermedium auf Produktion, bzw. legt die Datenbank an.
        /// Bei einem JSON-Speicher werden die Datendateien gelöscht
        /// </summary>
        public void SpeicherFuerTestsVorbereiten()
        {
            logger.Info("SpeicherFuerTestsVorbereiten");
            speicher.SpeicherFuerTestsVorbereiten();
        }

        /// <summary>
        /// Setzt den Identifikator der Kassa.
        /// </summary>
        /// <param name="kassaIdentifikation"></param>
        public void KassaIdentifikationFestlegen(string kassaIdentifikation)
        {
            logger.InfoFormat("KassaIdentifikationFestlegen auf {0}", kassaIdentifikation);
            speicher.Load();
            speicher.KassaIdentifikationFestlegen(kassaIdentifikation);
            speicher.Save();
        }

        /// <summary>
        /// Methode zur Generierung des Barcodes nach §10 (11) und §11 (3)
        /// </summary>
        /// <param name="Beleg"></param>
        public string GeneriereBarcodeParagraph10(Beleg Beleg)
        {
            logger.DebugFormat("GeneriereBarcodeParagraph10 für Beleg {0}", Beleg);
            // A missing unsigned text or a signature shorter than 50 characters reaches the caller
            // as an exception, like every failure below.
            if (Beleg.SignaturwertUnsigniert == null)
            {
                throw new RegistrierKasseFehler("Beleg SignaturwertUnsigniert ist null!");
            }
            if ((Beleg.Signaturwert == null) || (Beleg.Signaturwert.Length < 50))
                throw new RegistrierKasseFehler("Beleg wurde noch nicht signiert, bzw Signaturlänge unter 50 Zeichen deutet auf ein Fehler! Wert: " + Beleg.Signaturwert);
            try
            {
                // Pixels per QR module: 2 when the QRSize setting is "1x", otherwise 4, which
                // doubles the image width and height.
                int BarCodeSizeTestlauf = 4;
                int BarCodeSizeOriginal = 2;
                int pixelsPerModule;
                if (Properties.Settings.Default.QRSize.Equals("1x"))
                    pixelsPerModule = BarCodeSizeOriginal;
                else
                    pixelsPerModule = BarCodeSizeTestlauf;

                // eccQuality is fixed, so the nested choice below always yields ECCLevel.L, the
                // lowest error correction and the smallest symbol.
                string eccQuality = "L";
                QRCoder.QRCodeGenerator.ECCLevel errorCorrectionLevel =
                eccQuality == "L" ? QRCoder.QRCodeGenerator.ECCLevel.L : (eccQuality == "M" ? QRCoder.QRCodeGenerator.ECCLevel.M : (eccQuality == "Q" ? QRCoder.QRCodeGenerator.ECCLevel.Q : QRCoder.QRCodeGenerator.ECCLevel.H));
                string qrText = Beleg.SignaturwertUnsigniert;
                // Exactly one separator goes between the unsigned text and the signature; a
                // trailing "_" is not doubled, while texts from SigniereUmsatz end with the chain
                // value and get one appended here.
                if (Beleg.SignaturwertUnsigniert.Substring(Beleg.SignaturwertUnsigniert.Length - 1) != "_")
                    qrText = qrText + "_";
                qrText = qrText + Beleg.Signaturwert;
                // Split keeps empty entries, so the leading "_" counts as a token; with the empty
                // token, "R1-AT1", register id, number, date, encrypted turnover, certificate
                // serial, chain value and signature, 14 tokens leave exactly five for the turnover
                // list, and any extra "_" inside a field changes the count.
                int anzahlTokens = qrText.Split(new char[1] { '_' }).Length;
                if (anzahlTokens != 14)
                {
                    throw new RegistrierKasseFehler(String.Format("QR Code hat nicht das korrekte Format! Falsche Anzahl Tokens! Statt 14 wurden {0} Tokens erstellt. QR Code: {1}", anzahlTokens, qrText));
                }
                using (QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator())
                using (QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(qrText, errorCorrectionLevel, false, false)) // text == text-encoded as ISO-8859-1 {ISO/IEC 8859-1}
                using (QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData))
                {

                    // The last argument draws the quiet zone border around the symbol.
                    string BarcodeAsBase64;
                    using (Bitmap bitmap = qrCode.GetGraphic(pixelsPerModule,
                        System.Drawing.Color.Black,
                        System.Drawing.Color.White,
                        true))
                        BarcodeAsBase64 = BitmapToString.ConvertToString(bitmap);
                    // Each receipt gets its own image named by its running number, e.g. number 42
                    // gives qrcode_AR_42.png in the working directory; an existing file of that
                    // name is replaced.
                    var fileName = $"qrcode_AR_{Beleg.FortlaufendeNummer}.png";
                    if (File.Exists(fileName))
                        File.Delete(fileName);
                    // If no qrcode.png exists in the working directory, File.Move throws.
                    File.Move("qrcode.png", fileName);
                    // The QR payload text is returned, and callers store it in
                    // MaschinenlesbarenCodeParagraph10; the image stays on disk only.
                    return qrText;
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try is logged and passed on: a receipt must not get the
                // unsigned text as its code.
                logger.Error("GeneriereBarcodeParagraph10 has an error", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the receipt text from the fixed prefix and seven "_"-separated fields in fixed
        /// order, stores it on the receipt and returns whatever the certificate service returns for
        /// it. Umsatzzaehler must already include this receipt; EncryptAES256 turns it into the
        /// encrypted field and the certificate serial is written as hex.
        /// </summary>
        public string SigniereUmsatz(string Kassenidentifikationsnummer, long FortlaufendeNummer, Beleg Beleg, decimal Umsatzzaehler, string SignaturzertifikatSeriennummer, string SignaturwertVorherigenUmsatz)
        {
            string Belegtext;
            {
                Belegtext = START
                  + Kassenidentifikationsnummer
                  + TRENNZEICHEN + FortlaufendeNummer
                  + TRENNZEICHEN + FormatDatum(Beleg.Datum)
                  + TRENNZEICHEN + Beleg.UmsaetzeAuflisten()
                  + TRENNZEICHEN + EncryptAES256(Umsatzzaehler, Kassenidentifikationsnummer, FortlaufendeNummer)
                  + TRENNZEICHEN + Base64Util.ToHex(SignaturzertifikatSeriennummer)
                  + TRENNZEICHEN + SignaturwertVorherigenUmsatz;
            }
            // Stored before signing so the text survives a failed signing call; the QR code and
            // the next receipt's chain value read it.
            Beleg.SignaturwertUnsigniert = Belegtext;
            // SetBeleg always precedes Signiere, so a service sees the receipt whose text it is
            // signing.
            zertifikatdienst.SetBeleg(Beleg);
            return zertifikatdienst.Signiere(Belegtext);
        }

        /// <param name="beleg">der aktuelle Beleg, der signiert wird</param>
        /// <param name="vorherigerBeleg">der vorherige Beleg mit der selben Anzahl aus negativen durch positiven Ummsätzen</param>
        /// <returns></returns>
        public string CalculateSignatureValuePreviousReceipt(Model.Beleg beleg, Model.Beleg vorherigerBeleg)
        {
            // Chain input is the register id when there is no previous receipt, otherwise the
            // previous unsigned text followed directly by its signature, with no separator; a
            // previous receipt still waiting for signing has a null signature, which concatenation
            // treats as empty.
            string s;
            if (vorherigerBeleg == null)
            {
                s = GetKassenidentifikationsnummer();
            }
            else
            {
                s = vorherigerBeleg.SignaturwertUnsigniert + vorherigerBeleg.Signaturwert;
            }
            // Only the first 8 of the 32 SHA-256 bytes are kept and Base64-encoded, which keeps
            // the chain field short.
            byte[] sha256Hash = SHA256.ComputeHash(s);
            int length64 = 8;
            byte[] sha64 = new byte[length64];
            for (int i = 0; i < length64; i++)
            {
                sha64[i] = sha256Hash[i];
            }
            return Base64Util.Base64Encode(sha64, false);
        }

        /// <summary>
        /// Formatiert das Datum wie in der &sect; 131 gefordert.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string FormatDatum(DateTime dateTime)
        {
            // Gives local time to whole seconds with no time zone, 19 characters with a literal
            // "T" between date and time.
            return dateTime.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// vermerkt am Beleg, dass die Sicherheitseinrichtung ausgefallen ist.
        /// </summary>
        /// <param name="Beleg"></param>
        public void VerbindungAusgefallen(Model.Beleg Beleg)
        {
            // Overwrites any earlier remark, so a Startbeleg or Monatsbeleg printed during an
            // outage loses that remark, which FortlaufendeNummerFestlegen checks.
            Beleg.Bemerkung = "Sicherheitseinrichtung ausgefallen";
        }

        public string ErstelleDEP()
        {
            logger.Info("Erstelle DEP");
            string Result = ErstelleDEPIntern().ToString();
            logger.Info("Erstelle DEP fertig");
            return Result;
        }

        /// <summary>
        /// Shared by ErstelleDEP and ExportiereDEP. With the RegKP service the whole export comes
        /// from that service; otherwise it is built from storage as a header, the current time, the
        /// current turnover counter, one ToString line per logged receipt and a closing line.
        /// </summary>
        private StringBuilder ErstelleDEPIntern()
        {
            StringBuilder DEP;
            if (Properties.Settings.Default.Zertifikatdienst != null &&
                Properties.Settings.Default.Zertifikatdienst.Contains("ZertifikatdienstSecureCardRegKP"))
            {
                DEP = new StringBuilder();
                DEP.Append(ZertifikatdienstSecureCardRegKP.executeCMD_DEP_Export());
            }
            else
            {
                DEP = new StringBuilder("DEP-Datenerfassungsprotokoll" + Environment.NewLine);

                speicher.Load();
                Kassa Kassa = speicher.LadeKassa(false);
                Protokoll Protokoll = speicher.LadeProtokoll(true);
                DEP.Append("Datum " + DateTime.Now.ToString() + Environment.NewLine);
                DEP.Append("Umsatzzaehler " + Kassa.Umsatzzaehler.ToString() + Environment.NewLine);
                Protokoll.GetBelege().ForEach(b => DEP.Append(b.ToString() + Environment.NewLine));
                DEP.Append("Datenerfassungsprotokoll Ende" + Environment.NewLine);
                speicher.Save();
            }
            return DEP;
        }

        public void ExportiereDEP(string dateiname)
        {
            logger.Info("Export DEP");
            StringBuilder DEP = ErstelleDEPIntern();
            // StreamWriter creates or overwrites the file in UTF-8; WriteLine adds one more line
            // break after the closing line.
            var sw = new StreamWriter(dateiname);
            sw.WriteLine(DEP.ToString());
            sw.Close();
            logger.Info("Export DEP fertig");
        }

        /// <summary>
        /// Walks all logged receipts from newest to oldest and returns a report that lists only
        /// problems. For receipts with an unsigned text it encrypts the stored counter again and
        /// compares it with the turnover field, then asks the certificate service to verify the
        /// signature; a failure on one receipt becomes a report line and the loop continues.
        /// </summary>
        public string PruefungDEP()
        {
            logger.Info("Prüfung DEP");
            string PasswortAES256 = speicher.GetAES256Passwort();
            if (PasswortAES256 == null)
                throw new Exception("Ein Passwort muss festgelegt werden. Das AES256 Passwort muss auch dem Finanzamt gemeldet werden.");

            StringBuilder DEP = new StringBuilder("Prüfung Datenerfassungsprotokoll" + Environment.NewLine);
            speicher.Load();
            Kassa Kassa = speicher.LadeKassa(false);
            Protokoll Protokoll = speicher.LadeProtokoll(true);
            DEP.Append("Datum " + DateTime.Now.ToString() + Environment.NewLine);
            DEP.Append("Umsatzzaehler " + Kassa.Umsatzzaehler.ToString() + Environment.NewLine);
            List<Beleg> Belege = Protokoll.GetBelege();
            for (int i = Belege.Count - 1; i >= 0; i--)  // each backwards, from max index to 0
            {
                Beleg Beleg = Belege[i];
                try
                {
                    string Signaturwert = Beleg.Signaturwert;
                    string verifyText = Beleg.SignaturwertUnsigniert;
                    if (verifyText != null)
                    {
                        // The turnover field is the first token ending in "=" (Base64 of 8 bytes,
                        // ahead of the chain value); First throws when none does, and the catch
                        // reports that receipt.
                        string AES256verschluesselterText = verifyText.Split(new char[1] { '_' })
                                                                .Where(p => p.EndsWith("="))
                                                                .First();
                        // The field keeps only 8 of the 16 cipher bytes, so it cannot be decrypted:
                        // the stored counter is encrypted again as on printing and compared.
                        var CheckValueString = EncryptAES256(Beleg.Umsatzzaehler, Kassa.Identifikation, Beleg.FortlaufendeNummer);
                        var Betrag = Math.Round(Beleg.Umsatzzaehler, 2);
                        if (CheckValueString != AES256verschluesselterText)
                        {
                            DEP.Append(String.Format("Beleg {0} : Umsatzzaehler nicht korrekt {1} <> {2}.", Beleg.FortlaufendeNummer, AES256verschluesselterText, Betrag) + Environment.NewLine);
                        }
                    }
                    // Runs even when the receipt has no unsigned text, in which case verifyText is
                    // null.
                    var result = zertifikatdienst.Verifiziere(Signaturwert, verifyText);
                    if (!result)
                        DEP.Append("Beleg  " + Beleg.FortlaufendeNummer.ToString() + " kann nicht verifiziert werden." + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    DEP.Append("Beleg  " + Beleg.FortlaufendeNummer.ToString() + " kann nicht verifiziert werden, wegen " + ex.Message + Environment.NewLine);
                }
            }
            DEP.Append("Datenerfassungsprotokoll Ende" + Environment.NewLine);
            speicher.Save();
            return DEP.ToString();
        }

        /// <summary>
        /// §6 Startbeleg
        /// Ist der erste Beleg, der nur ein einer Kasse ausgestellt wird, um die Starttransaktion zu registrieren. 
        /// Dieser Beleg muss auch bei Beginn eines neuen Jahres erstellt werden.
        /// </summary>
        /// <returns></returns>
        public Beleg DruckeStartBeleg()
        {
            logger.Info("DruckeStartbeleg");
            speicher.Load();
            string Startbeleg = "Startbeleg";

            // The start number comes from the setting written by FortlaufendeNummerFestlegen and
            // defaults to 0; a non-numeric value makes Int64.Parse throw.
            string ersteFortlaufendeNummerString = speicher.GetSetting("ErsteFortlaufendeNummer");
            long ersteFortlaufendeNummer = 0;
            if (ersteFortlaufendeNummerString != null)
            {
                ersteFortlaufendeNummer = Int64.Parse(ersteFortlaufendeNummerString);
            }
            // "Startbeleg" serves as both position text and remark.
            Beleg beleg = DruckeBeleg0(ersteFortlaufendeNummer, Startbeleg, Startbeleg);
            return beleg;
        }


        /// <summary>
        /// Builds a zero-value receipt with one position and the given number, so the encrypted
        /// turnover equals the current counter, then signs, logs and stores it through DruckeBeleg.
        /// </summary>
        private Beleg DruckeBeleg0(long belegnummer, string positionKommentar, string belegBemerkung)
        {
            Beleg Beleg = new Beleg();
            Beleg.FortlaufendeNummer = belegnummer;
            Beleg.Datum = DateTime.Now;
            Beleg.Bemerkung = belegBemerkung;
            Beleg.Umsatz = 0;
            Position zeile1 = new Position(1, positionKommentar, 0m, 1m, 20m);
            Beleg.AddPosition(zeile1);
            Beleg = DruckeBeleg(Beleg);

            return Beleg;
        }


        /// <summary>
        /// The register's first receipt creates a data log with Id 1, and that log is stored before
        /// the receipt because BelegEinfuegen is given the log the receipt belongs to.
        /// </summary>
        private void BelegProtokollieren(Kassa kassa, Beleg beleg)
        {
            logger.DebugFormat("BelegProtokollieren {0}", beleg);
            if (kassa.Protokoll == null)
            {
                kassa.Protokoll = new Protokoll(kassa);
                kassa.Protokoll.Id = 1;
                speicher.ProtokollEinfuegen(kassa, kassa.Protokoll);
            }
            kassa.BelegProtokollieren(beleg);
            speicher.BelegEinfuegen(kassa, kassa.Protokoll, beleg);
        }

        /// <summary>
        /// Signs queued receipts oldest first, each with its own stored turnover counter and its
        /// own previous receipt, so the chain follows print order. A receipt leaves the in-memory
        /// and stored queues only after it was signed; a repeated VerbindungsFehler leaves the loop
        /// with it and later ones still queued.
        /// </summary>
        private void NichtSignierteBelegeAbarbeiten(Kassa kassa)
        {
            logger.Info("NichtSignierteBelegeAbarbeiten");
            while (kassa.HatNichtSigniertenBeleg())
            {
                Beleg beleg = kassa.GetErsterNichtSignierterBeleg();
                // Uses the certificate serial current now, not the one at print time.
                beleg.Signaturwert = SigniereUmsatz(kassa.Identifikation, beleg.FortlaufendeNummer, beleg, beleg.Umsatzzaehler, GetSignaturzertifikatSeriennummer(), CalculateSignatureValuePreviousReceipt(beleg, beleg.VorherigerBeleg));
                beleg.MaschinenlesbarenCodeParagraph10 = GeneriereBarcodeParagraph10(beleg);
                kassa.EntferneErsterNichtSignierterBeleg(beleg);
                speicher.BelegFuerNachsignierungEntfernen(beleg);
            }
        }

        /// <summary>
        /// Persists the queue entry with its error text, then adds it to the in-memory queue that
        /// NichtSignierteBelegeAbarbeiten drains on the next print.
        /// </summary>
        private void BelegFuerNachsignierung(Kassa kassa, Beleg beleg, string fehlermeldung)
        {
            logger.Debug("BelegFuerNachsignierung");
            logger.DebugFormat("kassa={0}", kassa);
            logger.DebugFormat("beleg={0}", beleg);
            logger.DebugFormat("fehlermeldung={0}", fehlermeldung);
            speicher.BelegFuerNachsignierungEinfuegen(beleg, fehlermeldung);
            kassa.BelegFuerNachsignierung(beleg);
        }

        public string GetSignaturzertifikatSeriennummer()
        {
            logger.Debug("GetSignaturzertifikatSeriennummer");
            return zertifikatdienst.GetSignaturzertifikatSeriennummer();
        }

        public Beleg DruckeMonatsbeleg()
        {
            logger.Info("DruckeMonatsbeleg");
            string Monatsbeleg = "Monatsbeleg";
            speicher.Load();
            Kassa Kasse = speicher.LadeKassa(false);
            // Next number is the last logged number plus one, e.g. 41 gives 42, so DruckeBeleg's
            // gap check passes.
            long FortlaufendeNummer = Kasse.GetLetzterBeleg().FortlaufendeNummer + 1;

            Beleg beleg = DruckeBeleg0(FortlaufendeNummer, Monatsbeleg, Monatsbeleg);
            speicher.Save();
            return beleg;
        }

        /// <summary>describes with original RegKP with an AccessViolationException all problems, when initializing AES ECB complety wrong
        /// </summary>
        /// <param name="umsatzzaehler"></param>
        /// <param name="Kassenidentifikationsnummer"></param>
        /// <param name="FortlaufendeNummer"></param>
        /// <returns></returns>
        public string EncryptAES256_causes_application_crash(decimal umsatzzaehler, string Kassenidentifikationsnummer, long FortlaufendeNummer)
        {
            // Converts the counter to whole cents, dropping the remainder (12.345 gives 1234); a
            // counter above 21,474,836.47 makes the decimal-to-Int32 conversion throw
            // OverflowException before the checks below.
            Int32 iKassenStand = (Int32)(umsatzzaehler * 100);
            string sBASE64_AES_KEY = speicher.GetAES256Passwort();
            string turnoverEncrypted = "";
            if (umsatzzaehler < 0)
                throw new RegistrierKasseFehler(String.Format("Der Umsatzzähler muss eine positive Zahl sein. Aktuell {0}", umsatzzaehler));
            if (String.IsNullOrWhiteSpace(sBASE64_AES_KEY))
                throw new RegistrierKasseFehler("Ein AES256 Passwort muss festgelegt werden. Das AES256 Passwort muss beim Finanzamt gemeldet werden.");
            encryptTurnOverCounter(Kassenidentifikationsnummer, FortlaufendeNummer.ToString(), sBASE64_AES_KEY, iKassenStand, ref turnoverEncrypted);
            return turnoverEncrypted;
        }

        /// <summary>encrypt the past total turnover in Euro with AES 256
        /// Achtung dreckige Rundung, kann zu kleinen Ungenauigkeiten führen.
        /// </summary>
        /// <param name="umsatzzaehler"></param>
        /// <param name="Kassenidentifikationsnummer"></param>
        /// <param name="FortlaufendeNummer"></param>
        /// <returns></returns>
        public string EncryptAES256(decimal umsatzzaehler, string Kassenidentifikationsnummer, long FortlaufendeNummer)
        {
            logger.DebugFormat("EncryptAES256 Umsatzzähler {0}", umsatzzaehler);

            // Only negative counters are rejected; zero, as on start and month receipts, is
            // encrypted normally.
            if (umsatzzaehler < 0) throw new RegistrierKasseFehler(String.Format("Der Umsatzzähler muss eine positive Zahl sein. Aktuell {0}", umsatzzaehler));
            speicher.Load();
            AES256 AES256 = new AES256();
            string PasswortAES256 = speicher.GetAES256Passwort();
            if (String.IsNullOrWhiteSpace(PasswortAES256))
                throw new RegistrierKasseFehler("Ein AES256 Passwort muss festgelegt werden. Das AES256 Passwort muss beim Finanzamt gemeldet werden.");
            // The stored password is Base64-decoded into the key bytes, so the setting must hold
            // Base64 text.
            byte[] KeyAES256 = Base64Util.Base64DecodeToByteArray(PasswortAES256);
            // Cents as a long with the remainder dropped: 1234.567 gives 123456, which is
            // encrypted as the ASCII digits "123456".
            var wert = (long)(umsatzzaehler * 100);
            byte[] OriginalText = Encoding.ASCII.GetBytes(wert.ToString());
            byte[] ID = DemoCashBox.DemoCashBox.makeSalt(Kassenidentifikationsnummer, FortlaufendeNummer.ToString());
            byte[] EncryptedText = AES256.AES_Encrypt_ECB(OriginalText, KeyAES256, ID);
            // Decrypting right away and comparing makes a key or cipher problem throw here instead
            // of producing a field that cannot be read back.
            byte[] EntschluesselterText = AES256.AES_Decrypt_ECB(EncryptedText, KeyAES256, ID);
            if (!Encoding.ASCII.GetString(OriginalText).Equals(Encoding.ASCII.GetString(EntschluesselterText)))
                throw new RegistrierKasseFehler(String.Format("Decodieren ist nicht möglich. Bitte den Programmhersteller kontaktieren. I='{0}', O='{1}'", Encoding.ASCII.GetString(OriginalText), Encoding.ASCII.GetString(EntschluesselterText)));
            // Only the first 8 cipher bytes are kept and Base64-encoded as the receipt's turnover
            // field.
            byte[] EncryptedTextCut = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                EncryptedTextCut[i] = EncryptedText[i];
            }
            return Base64Util.Base64Encode(EncryptedTextCut, false);
        }

        public Beleg DruckBeleg0()
        {
            logger.Info("DruckBeleg0");
            speicher.Load();
            // The position text is "Schlussbeleg" but the remark is "Testbeleg", so
            // FortlaufendeNummerFestlegen does not accept this receipt as a closing month receipt.
            string Schlussbeleg = "Schlussbeleg";
            Kassa Kasse = speicher.LadeKassa(true);
            long FortlaufendeNummer = Kasse.GetLetzterBeleg().FortlaufendeNummer + 1;
            // Saved before printing; DruckeBeleg reloads storage itself.
            speicher.Save();
            Beleg beleg = DruckeBeleg0(FortlaufendeNummer, Schlussbeleg, "Testbeleg");

            return beleg;
        }

        public void QuartalSicherung(string dateiname)
        {

            logger.InfoFormat("Starte Sicherung mit Dateiname {0}", dateiname);
            if (!speicher.Sichern(dateiname))
                throw new RegistrierKasseFehler(String.Format("Die Sicherung mit {0} ist fehlgeschlagen.", Properties.Settings.Default.SichernExe));
            string SourceFolderPath = IntraSell_DLL.ClassSettings.GetDataPath();
            // The archive is written next to the backup with the extension ".gzip", e.g. q1.sql
            // gives q1.gzip.
            string ZipFilePath = Path.ChangeExtension(dateiname, ".gzip");
            Zip.CreateFromDirectory(SourceFolderPath, ZipFilePath);

        }

        public void Wiederherstellung(string pfad)
        {
            logger.InfoFormat("Starte Wiederherstellung mit Pfad {0}", pfad);
            speicher.Wiederherstellen(pfad);
        }


        public void Selftest()
        {
            logger.Info("Starte Selftest");
            throw new NotImplementedException();
        }

        public void AES256PasswortFestlegen(string pass)
        {
            logger.Info("AES256PasswortFestlegen");
            // Load before and Save after persist the key at once; EncryptAES256 expects Base64
            // text here.
            speicher.Load();
            speicher.AES256PasswortFestlegen(pass);
            speicher.Save();
        }

        public string GetAES256Passwort()
        {
            logger.Debug("GetAES256Passwort");
            return speicher.GetAES256Passwort();
        }

        public decimal LeseUmsatzzaehler()
        {
            speicher.Load();
            Kassa Kassa = speicher.LadeKassa(false);
            // A missing register reads as a counter of 0.
            if (Kassa == null)
                return 0;
            else
                return Kassa.Umsatzzaehler;
        }

        public Beleg DruckeBeleg(Beleg beleg)
        {
            logger.DebugFormat("DruckeBeleg {0}", beleg);
            speicher.Load();
            Kassa Kassa = speicher.LadeKassa(false);

            //do some checks
            Beleg letzterBeleg = Kassa.GetLetzterBeleg();
            // A numbering gap is only logged and printing continues; the check is skipped when
            // there is no last receipt or its number is 0 or 1, so last 7 and new 9 logs an error
            // while last 1 and new 5 does not.
            if (letzterBeleg != null && letzterBeleg.FortlaufendeNummer > 1 && letzterBeleg.FortlaufendeNummer != beleg.FortlaufendeNummer - 1)
            {
                var message = $"Der letzte Beleg in der Registrierkassa hat die Nummer {letzterBeleg.FortlaufendeNummer}, Beleg mit der Fortlaufende Nummer {beleg.FortlaufendeNummer} darf nicht gedruckt werden.";
                logger.Error(message);
            }

            try
            {
                // Queued receipts are signed before this one so signatures come out in print
                // order; if that fails, this receipt is queued behind them.
                NichtSignierteBelegeAbarbeiten(Kassa);
                // The encrypted counter includes this receipt, e.g. counter 100.00 plus Umsatz
                // 12.50 encrypts 112.50.
                beleg.Signaturwert = SigniereUmsatz(Kassa.Identifikation, beleg.FortlaufendeNummer, beleg, Kassa.Umsatzzaehler + beleg.Umsatz, GetSignaturzertifikatSeriennummer(), CalculateSignatureValuePreviousReceipt(beleg, letzterBeleg));
                beleg.MaschinenlesbarenCodeParagraph10 = GeneriereBarcodeParagraph10(beleg);
            }
            catch (VerbindungsFehler ex)
            {
                // Only VerbindungsFehler is caught: the receipt is marked as printed without the
                // signing device, queued with the error text and still logged and stored below;
                // any other exception leaves before anything is saved.
                logger.ErrorFormat("Fehler in Methode DruckeBeleg {0}", ex);
                this.VerbindungAusgefallen(beleg);
                this.BelegFuerNachsignierung(Kassa, beleg, ex.ToString());
            }

            beleg.ToString();

            // Logged whether signed or queued; the event fires only after Save.
            BelegProtokollieren(Kassa, beleg);
            speicher.Save();
            OnBelegErstellt(new BelegEventArgs(beleg));
            logger.DebugFormat("Signierter Beleg: {0}", beleg);
            return beleg;
        }

        public void KassaVerwaltung(System.Windows.Forms.Form parent)
        {
            logger.Info("Starte KassaVerwaltung");
            RegistrierkassaFunktionen aKassaFunktionen = new RegistrierkassaFunktionen();
            // With a parent the form opens as an MDI child; Show returns at once without waiting
            // for the form.
            if (parent != null)
                aKassaFunktionen.MdiParent = parent;
            aKassaFunktionen.Show();

        }


        internal Beleg GetErsterNichtSignierterBeleg()
        {
            speicher.Load();
            Kassa Kassa = speicher.LadeKassa(false);
            return Kassa.GetErsterNichtSignierterBeleg();
        }

        /// <summary>
        /// Für Validierungszwecke muss diese Methode aufgerufen werden, bevor getestet wird.
        /// </summary>
        /// <param name="fortlaufendeNummer"></param>
        public void FortlaufendeNummerFestlegen(string fortlaufendeNummer)
        {
            speicher.Load();
            Kassa kasse = speicher.LadeKassa(true);

            using (Beleg letzterBeleg = kasse.GetLetzterBeleg())
            {
                // Switching is allowed only with no receipts or when the last receipt's remark is
                // "Monatsbeleg", e.g. right after a successful DruckeMonatsbeleg.
                if (letzterBeleg != null && letzterBeleg.Bemerkung != "Monatsbeleg")
                    throw new RegistrierKasseFehler("Bitte zuerst die Kassa mit einem Monatsbeleg abschliessen!");
            }


            // Stored unchecked as text; DruckeStartBeleg parses it later.
            speicher.SetSetting("ErsteFortlaufendeNummer", fortlaufendeNummer);

            Protokoll protokoll = new Protokoll(kasse);
            // The new data log is numbered one above the current one, or 1 when there is none.
            protokoll.Id = kasse.Protokoll != null ? kasse.Protokoll.Id + 1 : 1;
            protokoll.KassaIdentifikation = kasse.Identifikation;

            speicher.ProtokollEinfuegen(kasse, protokoll);
        }

        public string GetSetting(string name)
        {
            logger.DebugFormat("GetSetting {0}", name);
            return speicher.GetSetting(name);
        }

        public void SetSetting(string name, string wert)
        {
            logger.InfoFormat("SetSetting {0} to {1} ", name, wert);
            // A null value deletes the setting instead of storing it.
            if (wert == null)
                speicher.RemoveSetting(name);
            else
                speicher.SetSetting(name, wert);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool managed)
        {
            logger.Debug("Dispose");

        }

        public Beleg LadeBeleg(long Fortlaufendenummer)
        {
            logger.DebugFormat("LadeBeleg {0}", Fortlaufendenummer);
            speicher.Load();
            // Loads one receipt by running number without its data log.
            return speicher.LadeBelegOhneProtokoll(Fortlaufendenummer);
        }

        #endregion RegistrierkassaInterface Members
    }
}
