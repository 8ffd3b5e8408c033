/*
 * Implements a cash register that signs every receipt, on top of a storage object and a
 * certificate service chosen from settings. A printed receipt goes through DruckeBeleg. Receipts
 * still queued unsigned are signed first. The new receipt's text is then built from the register
 * ID, number, date, amounts, an AES-encrypted running total and a hash chained to the previous
 * receipt. That text is signed, turned into a QR image, written to the protocol and saved. If the
 * signing service reports a connection error, the receipt is marked and queued for later signing
 * instead. Many methods call speicher.Load before reading and speicher.Save after changing state,
 * and the DEP methods export or re-check the stored receipts.
 */
using System;
using System.Data;
using Registrierkassa.Model;
using System.Linq;
using IntraSell_DLL;
using System.IO;
using log4net;
using Registrierkassa.Forms;
using Registrierkassa.DemoCashBox;
using System.Text;
using Registrierkassa.Signatur;
using Registrierkassa.BelegPrinter;
using System.Runtime.InteropServices;

namespace Registrierkassa
{
    public class Registrierkassa : RegistrierkassaInterface, IDisposable
    {
        const string TRENNZEICHEN = "_";

        /// <summary>
        /// Native export that fills turnoverEncrypted through a ref string, with strings marshalled
        /// as ANSI; its only caller passes the turnover as whole cents in iKassenStand.
        /// </summary>
        [DllImport("RegKPWrapper.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int encryptTurnOverCounter(string sKassen_ID, string sBeleg_NR, string sBASE64_AES_KEY, int iKassenStand, ref String turnoverEncrypted);

        /// <summary>
        /// Prefix of every text built by SigniereUmsatz; it already ends with the separator, so the
        /// register ID follows directly.
        /// </summary>
        const string START = "_R1-AT1_";

        internal SpeicherInterface speicher;
        /// <summary>
        /// Chosen once in the constructor from the Zertifikatdienst setting; signing, verification
        /// and the certificate serial number all go through it.
        /// </summary>
        public ZertifikatdienstInterface zertifikatdienst;
        /// <summary>
        /// Set by the constructor, so each new Registrierkassa replaces the object that getInstance
        /// returns.
        /// </summary>
        private static Registrierkassa _instance;
        private static readonly ILog logger = LogManager.GetLogger("Registrierkassa");

        /// <summary>
        /// Static, so subscribers hear about receipts from any instance; DruckeBeleg raises it
        /// through OnBelegErstellt after the receipt has been saved, passing a BelegEventArgs.
        /// </summary>
        public static event EventHandler BelegErstellt;

        internal static Registrierkassa getInstance()
        {
            return _instance;
        }

        protected virtual void OnBelegErstellt(EventArgs e)
        {
            if (BelegErstellt != null)
                BelegErstellt(this, e);
        }

        public Registrierkassa()
        {
            logger.Debug("Init");

            try
            {
                // Assigned before anything here can throw, so getInstance returns this object even
                // when the rest of construction fails.
                _instance = this;
                Forms.Konfiguration.LoadSettings();
                this.speicher = new SpeicherDB();

                // Matching uses Contains, so a setting that holds a qualified type name still
                // selects the class; a null or unmatched setting falls through to
                // ZertifikatdienstSecureCard.
                if (Properties.Settings.Default.Zertifikatdienst != null && Properties.Settings.Default.Zertifikatdienst.Contains("ZertifikatdienstTestOnly"))
                {
                    zertifikatdienst = new ZertifikatdienstTestOnly();
                }
                else if (Properties.Settings.Default.Zertifikatdienst != null && Properties.Settings.Default.Zertifikatdienst.Contains("ZertifikatdienstServer"))
                {
                    zertifikatdienst = new ZertifikatdienstServer();
                }
                else if (Properties.Settings.Default.Zertifikatdienst != null && Properties.Settings.Default.Zertifikatdienst.Contains("ZertifikatdienstOnline"))
                {
                    zertifikatdienst = new ZertifikatdienstOnline();
                }
                else if (Properties.Settings.Default.Zertifikatdienst != null && Properties.Settings.Default.Zertifikatdienst.Contains("ZertifikatdienstSecureCardRegKP"))
                {
                    zertifikatdienst = new ZertifikatdienstSecureCardRegKP();
                }
                else
                    //Default
                    zertifikatdienst = new ZertifikatdienstSecureCard();
            }
            catch (Exception e)
            {
                // The failure is logged twice, once with context and once as the bare exception,
                // and then rethrown unchanged so callers still see the original exception.
                logger.Error("Init", e);
                logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Liefert die zugewiesen Kassenidentifikationsnummer
        /// </summary>
        /// <returns></returns>
        public string GetKassenidentifikationsnummer()
        {
            logger.Debug("GetKassenidentifikationsnummer");
            // Storage is reloaded on every call; if it yields no register, the method returns null
            // instead of throwing.
            speicher.Load();
            var kassa = speicher.LadeKassa(false);
            return kassa != null ? kassa.Identifikation : null;
        }

        /// <summary>
        /// Diese Methode darf nur ein einziges Mal vor der Verwendung aufgerufen werden
        /// </summary>
        /// <returns></returns>
        public bool InitForFirstTime()
        {
            logger.Info("InitForFirstTime");
            return speicher.InitForFirstTime();
        }

        /// <summary>
        /// Die Werte der Tabelle KASSE werden für Tests auf 0 gesetzt
        /// </summary>
        public void SpeicherFuerTestsVorbereiten()
        {
            logger.Info("SpeicherFuerTestsVorbereiten");
            speicher.SpeicherFuerTestsVorbereiten();
        }

        /// <summary>
        /// Eine neue Kassenidentifikation wird festgelegt
        /// </summary>
        /// <param name="kassaIdentifikation"></param>
        public void KassaIdentifikationFestlegen(string kassaIdentifikation)
        {
            logger.Info("KassaIdentifikationFestlegen auf " + kassaIdentifikation);
            speicher.Load();
            speicher.KassaIdentifikationFestlegen(kassaIdentifikation);
            // Save follows the change directly, so the new identification reaches storage within
            // the same call.
            speicher.Save();
        }

        /// <summary>
        /// Es wird ein Barcode im QR-Format erzeugt
        /// </summary>
        /// <param name="beleg"></param>
        /// <returns></returns>
        public string GeneriereBarcodeParagraph10(Beleg beleg)
        {
            logger.Info("GeneriereBarcodeParagraph10");

            // Both signing results must already be on the receipt: SigniereUmsatz sets
            // SignaturwertUnsigniert and its caller stores the returned Signaturwert, so this
            // method can only run after signing.
            if (beleg.SignaturwertUnsigniert == null)
            {
                throw new Exception("Beleg SignaturwertUnsigniert ist null!");
            }

            // A signature shorter than 50 characters is rejected in the same way as a missing one,
            // and the value is included in the message.
            if (beleg.Signaturwert == null || beleg.Signaturwert.Length < 50)
            {
                throw new Exception("Beleg wurde noch nicht signiert, bzw Signaturlänge unter 50 Zeichen ist ein Fehler! Wert: " + beleg.Signaturwert);
            }

            try
            {
                // Datenmenge
                int InputSize = 4;
                // Size is QRCoder's pixels per module: 2 when QRSize is "1x", otherwise 4, so the
                // default image is twice as wide.
                int OutputSize = 2;
                int Size = InputSize;
                if (Properties.Settings.Default.QRSize.Equals("1x"))
                    Size = OutputSize;
                else
                    Size = InputSize;

                // ECCLevel is fixed at "L", so the chained conditional always selects the lowest
                // error-correction level; the other branches only matter if this string is
                // changed.
                String ECCLevel = "L";
                QRCoder.QRCodeGenerator.ECCLevel Level = ECCLevel.Equals("L") ? QRCoder.QRCodeGenerator.ECCLevel.L : ECCLevel.Equals("M") ? QRCoder.QRCodeGenerator.ECCLevel.M : ECCLevel.Equals("Q") ? QRCoder.QRCodeGenerator.ECCLevel.Q : QRCoder.QRCodeGenerator.ECCLevel.H;

                // The QR payload is the unsigned text and the signature joined by one underscore.
                string BelegnummerAES = beleg.SignaturwertUnsigniert + "_" + beleg.Signaturwert;

                using (QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator())
                {
                    using (QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(BelegnummerAES, Level))
                    {
                        using (QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData))
                        {
                            string base64code;
                            // Only the Base64 string from BitmapToString.ConvertToString is kept;
                            // the bitmap is disposed right after conversion.
                            using (System.Drawing.Bitmap qrCodeImage = qrCode.GetGraphic(Size))
                                base64code = BitmapToString.ConvertToString(qrCodeImage);

                            // The image file is expected as qrcode.png in the working directory
                            // and renamed by receipt number, so receipt 42 gives qrcode_AR_42.png.
                            // An existing file of that name is deleted first because File.Move
                            // does not overwrite.
                            string targetFileName = "qrcode_AR_" + beleg.FortlaufendeNummer + ".png";

                            if (File.Exists(targetFileName))
                                File.Delete(targetFileName);

                            // If qrcode.png is absent, File.Move throws. That exception is
                            // rethrown below and, because DruckeBeleg only catches
                            // VerbindungsFehler, it leaves DruckeBeleg before the receipt is
                            // saved.
                            File.Move("qrcode.png", targetFileName);

                            return base64code;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, not the stack trace, before the same exception is
                // rethrown.
                logger.Error("GeneriereBarcodeParagraph10 has an error");
                logger.Error(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Erstellt den signierten Umsatzwert
        /// </summary>
        /// <param name="Kassenidentifikationsnummer"></param>
        /// <param name="FortlaufendeNummer"></param>
        /// <param name="beleg"></param>
        /// <param name="Umsatzzaehler"></param>
        /// <param name="SignaturzertifikatSeriennummer"></param>
        /// <param name="SignaturwertVorherigenUmsatz"></param>
        /// <returns></returns>
        public string SigniereUmsatz(string Kassenidentifikationsnummer, long FortlaufendeNummer, Beleg beleg, decimal Umsatzzaehler, string SignaturzertifikatSeriennummer, string SignaturwertVorherigenUmsatz)
        {
            // "_R1-AT1_{Kassen_ID}_{Beleg-ID}_{Datum_Uhrzeit}_{Betrag_...}_
            // {Betrag_...}_{AES256-ICM.....}_{Signatur..._letzter_Beleg}"
            string TextZuSignieren = START + Kassenidentifikationsnummer
                + "_" + FortlaufendeNummer
                + "_" + FormatDatum(beleg.Datum)
                + "_" + beleg.UmsaetzeAuflisten()
                + "_" + EncryptAES256(Umsatzzaehler, Kassenidentifikationsnummer, FortlaufendeNummer)
                + "_" + Base64Util.ToHex(SignaturzertifikatSeriennummer)
                + "_" + SignaturwertVorherigenUmsatz;

            // The field order matters later: PruefungDEP takes the first underscore-separated
            // field ending in "=" as the encrypted turnover, and
            // CalculateSignatureValuePreviousReceipt hashes this text for the next receipt.
            try
            {
                //NICHT Base64-Kodieren
                beleg.SignaturwertUnsigniert = TextZuSignieren;
                // SetBeleg must come before Signiere so that the service holds the receipt this
                // text belongs to, with its unsigned text already set.
                zertifikatdienst.SetBeleg(beleg);
                return zertifikatdienst.Signiere(TextZuSignieren);
            }
            catch (VerbindungsFehler )
            {
                // Connection errors pass through unchanged so that DruckeBeleg can queue the
                // receipt for later signing; any other exception also escapes to the caller.
                throw;
            }
        }

        /// <summary>
        /// Berechnung des Signaturwerts des vorherigen Belegs.
        /// Aus dem unsignierten und dem signierten Signaturwert des vorherigen Belegs
        /// (beim ersten Beleg aus der Kassenidentifikationsnummer) wird ein SHA-256-Hash gebildet.
        /// Die ersten acht Bytes (64 Bit) des Hashwerts werden im Base 64-Format zurückgegeben.
        /// </summary>
        /// <param name="beleg"></param>
        /// <param name="vorherigerBeleg"></param>
        /// <returns></returns>
        protected string CalculateSignatureValuePreviousReceipt(Beleg beleg, Beleg vorherigerBeleg)
        {
            string SignedTurnoverBeforeBase64;
            // With no previous receipt, the chain starts from the register identification, so the
            // first receipt hashes that ID; this call reloads storage.
            if (vorherigerBeleg == null)
            {
                SignedTurnoverBeforeBase64 = GetKassenidentifikationsnummer();
            }
            else
            {
                // The unsigned text and the signature are concatenated without a separator, unlike
                // the underscore used in the QR payload.
                SignedTurnoverBeforeBase64 = vorherigerBeleg.SignaturwertUnsigniert + vorherigerBeleg.Signaturwert;
            }
            byte[] FingerPrint = Signatur.SHA256.ComputeHash(SignedTurnoverBeforeBase64);
            // Eight bytes are kept, so the result is always the Base64 form of exactly the first
            // 64 bits of the SHA-256 fingerprint.
            int NrOfBytes = 8;
            byte[] signaturwertUmsatz = new byte[NrOfBytes];
            for (int i = 0; i < NrOfBytes; i++)
            {
                signaturwertUmsatz[i] = FingerPrint[i];
            }
            return Base64Util.Base64Encode(signaturwertUmsatz);
        }

        /// <summary>
        /// YYYY-MM-DDThh:mm:ss
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string FormatDatum(DateTime dateTime)
        {
            // HH gives 24-hour time and seconds are kept, which fills the date-and-time field of
            // the signed text.
            return dateTime.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// Wird aufgerufen, wenn die Verbindung zum Webservice abgebrochen wurde
        /// </summary>
        /// <param name="Beleg"></param>
        public void VerbindungAusgefallen(Beleg Beleg)
        {
            // Only the remark changes here; DruckeBeleg queues the receipt for later signing right
            // after calling this.
            Beleg.Bemerkung = "Sicherheitseinrichtung ausgefallen";
        }

        /// <summary>
        /// Erstellt ein Datenerfassungsprotokoll
        /// </summary>
        /// <returns></returns>
        public string ErstelleDEP()
        {
            logger.Info("Erstelle DEP");
            string DEP = ErstelleDEPIntern().ToString();
            logger.Info("Erstelle DEP fertig");
            return DEP;
        }

        private StringBuilder ErstelleDEPIntern()
        {
            StringBuilder DEP;

            // With the RegKP certificate service, the export is left entirely to that service's
            // static export command, and storage is neither loaded nor saved.
            if (Properties.Settings.Default.Zertifikatdienst != null && Properties.Settings.Default.Zertifikatdienst.Contains("ZertifikatdienstSecureCardRegKP"))
            {
                DEP = new StringBuilder();
                DEP.Append(ZertifikatdienstSecureCardRegKP.executeCMD_DEP_Export());
            }
            else
            {
                // Otherwise the protocol is built from storage: a header, the current time, the
                // register's running total, one ToString line per receipt, and an end marker.
                DEP = new StringBuilder("DEP-Datenerfassungsprotokoll" + Environment.NewLine);

                speicher.Load();

                // kassa and protokoll are used without a null check, so storage must already hold
                // a register and a protocol.
                Kassa kassa = speicher.LadeKassa(false);
                Protokoll protokoll = speicher.LadeProtokoll(true);
                DEP.Append("Datum " + DateTime.Now + Environment.NewLine);
                DEP.Append("Umsatzzaehler " + kassa.Umsatzzaehler + Environment.NewLine);

                protokoll.GetBelege().ForEach(b => DEP.Append(b.ToString() + Environment.NewLine));

                DEP.Append("Datenerfassungsprotokoll Ende" + Environment.NewLine);

                speicher.Save();
            }
            return DEP;
        }

        /// <summary>
        /// Exportiert ein Datenerfassungsprotokoll
        /// </summary>
        /// <param name="dateiname"></param>
        public void ExportiereDEP(string dateiname)
        {
            logger.Info("Export DEP");
            StringBuilder DEP = ErstelleDEPIntern();

            // A StreamWriter opened on a path creates or overwrites the file, and WriteLine adds
            // one more line break after the protocol's own last one.
            StreamWriter writer = new StreamWriter(dateiname);
            writer.WriteLine(DEP.ToString());
            writer.Close();
            logger.Info("Export DEP fertig");
        }

        /// <summary>
        /// Pruefen des Datenerfassungsprotokoll
        /// </summary>
        public string PruefungDEP()
        {
            logger.Info("Prüfung DEP");

            // The password is checked before storage is loaded; if it is missing, the check stops
            // with an exception instead of producing a report.
            string aes256PassKey = speicher.GetAES256Passwort();
            if (aes256PassKey == null)
                throw new Exception("Ein Passwort muss festgelegt werden. Das AES256 Passwort muss auch dem Finanzamt gemeldet werden.");

            StringBuilder DEP;
            DEP = new StringBuilder("Prüfung Datenerfassungsprotokoll" + Environment.NewLine);

            speicher.Load();

            Kassa kassa = speicher.LadeKassa(false);
            Protokoll protokoll = speicher.LadeProtokoll(true);
            DEP.Append("Datum " + DateTime.Now + Environment.NewLine);
            DEP.Append("Umsatzzaehler " + kassa.Umsatzzaehler + Environment.NewLine);

            var belegs = protokoll.GetBelege();
            // Receipts are checked from last to first, so the report lists the newest problems
            // first.
            for (int i = belegs.Count - 1; i >= 0; i--)
            {
                Beleg beleg = belegs[i];
                // Any failure on one receipt, including a missing field or an exception from
                // Verifiziere, is caught and written as a report line, so the loop goes on with
                // the next receipt.
                try
                {
                    var signaturwert = beleg.Signaturwert;
                    var signaturwertUnsigniert = beleg.SignaturwertUnsigniert;
                    if (signaturwertUnsigniert != null)
                    {
                        // First throws when no field ends in "=", and the catch turns that into a
                        // report line; otherwise the first such field is compared as the encrypted
                        // turnover written by SigniereUmsatz.
                        var b64Turnover = signaturwertUnsigniert.Split('_').Where(p => p.EndsWith("=")).First();

                        // Umsatz pruefen: nur 8 Bytes stehen im Beleg, daher wird der Umsatzzaehler wie beim Drucken verschluesselt und verglichen
                        string encryptedTurnover = EncryptAES256(beleg.Umsatzzaehler, kassa.Identifikation, beleg.FortlaufendeNummer);
                        // The rounded value only appears in the mismatch message; the comparison
                        // itself is between the two Base64 strings.
                        decimal valueTurnover = Math.Round(beleg.Umsatzzaehler, 2);

                        // A turnover mismatch is reported but does not skip the signature check
                        // that follows.
                        if (encryptedTurnover != b64Turnover)
                        {
                            DEP.Append(string.Format("Beleg {0} : Umsatzzaehler nicht korrekt {1} <> {2}.", beleg.FortlaufendeNummer, b64Turnover, valueTurnover) + Environment.NewLine);
                        }
                    }

                    //Signatur verifizieren
                    bool result = zertifikatdienst.Verifiziere(signaturwert, signaturwertUnsigniert);
                    // Receipts without an unsigned text skip the turnover check but are still
                    // passed to Verifiziere.
                    if (!result)
                        DEP.Append("Beleg  " + beleg.FortlaufendeNummer + " kann nicht verifiziert werden." + Environment.NewLine);
                }
                catch (Exception e)
                {
                    DEP.Append("Beleg  " + beleg.FortlaufendeNummer + " kann nicht verifiziert werden, wegen " + e.Message + Environment.NewLine);
                }
            }

            DEP.Append("Datenerfassungsprotokoll Ende" + Environment.NewLine);
            speicher.Save();

            string DepAsString = DEP.ToString();


            return DepAsString;
        }

        /// <summary>
        /// Startbeleg durchführen
        /// </summary>
        /// <returns></returns>
        public Beleg DruckeStartBeleg()
        {
            logger.Info("DruckeStartbeleg");

            speicher.Load();
            const string belegBemerkung = "Startbeleg";
            // The start receipt takes its number from the ErsteFortlaufendeNummer setting written
            // by FortlaufendeNummerFestlegen, or 0 when none is set; a non-numeric setting makes
            // long.Parse throw FormatException.
            string belegnummer = speicher.GetSetting("ErsteFortlaufendeNummer");
            long belegnummerLong = 0;
            if (belegnummer != null)
            {
                belegnummerLong = long.Parse(belegnummer);
            }

            return DruckeBeleg0(belegnummerLong, belegBemerkung, belegBemerkung);
        }

        /// <summary>
        /// Builds a zero-turnover receipt for the start, month and closing receipts and sends it
        /// through DruckeBeleg, so it is signed, chained and saved like a sale.
        /// </summary>
        private Beleg DruckeBeleg0(long belegnummer, string positionKommentar, string belegBemerkung)
        {
            Beleg beleg = new Beleg();
            beleg.FortlaufendeNummer = belegnummer;
            beleg.Datum = DateTime.Now;
            beleg.Bemerkung = belegBemerkung;
            beleg.Umsatz = 0;
            Position position = new Position(1, positionKommentar, 0, 1, 20);
            beleg.AddPosition(position);
            return DruckeBeleg(beleg);
        }

        /// <summary>
        /// When the register has no protocol, the first one is created with Id 1 and stored; the
        /// receipt is then added to the register and inserted into storage, and DruckeBeleg saves
        /// afterwards.
        /// </summary>
        private void BelegProtokollieren(Kassa kassa, Beleg beleg)
        {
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
        /// Nicht abgearbeitete Belege behandeln
        /// </summary>
        /// <param name="kassa"></param>
        private void NichtSignierteBelegeAbarbeiten(Kassa kassa)
        {
            // Queued receipts are signed one by one, starting with the one
            // GetErsterNichtSignierterBeleg returns, each with its own stored turnover and
            // previous receipt. A connection error here leaves the rest queued and reaches
            // DruckeBeleg's catch, which then queues the new receipt too.
            while (kassa.HatNichtSigniertenBeleg())
            {
                Beleg ersterNichtSignierterDatensatz = kassa.GetErsterNichtSignierterBeleg();
                ersterNichtSignierterDatensatz.Signaturwert = SigniereUmsatz(kassa.Identifikation, ersterNichtSignierterDatensatz.FortlaufendeNummer,
                    ersterNichtSignierterDatensatz, ersterNichtSignierterDatensatz.Umsatzzaehler,
                    GetSignaturzertifikatSeriennummer(), CalculateSignatureValuePreviousReceipt(ersterNichtSignierterDatensatz, ersterNichtSignierterDatensatz.VorherigerBeleg));
                ersterNichtSignierterDatensatz.MaschinenlesbarenCodeParagraph10 =
                    GeneriereBarcodeParagraph10(ersterNichtSignierterDatensatz);
                // A receipt leaves the in-memory queue and the stored queue only after its
                // signature and QR code have both succeeded; without this removal the loop would
                // not end.
                kassa.EntferneErsterNichtSignierterBeleg(ersterNichtSignierterDatensatz);
                speicher.BelegFuerNachsignierungEntfernen(ersterNichtSignierterDatensatz);
            }
        }

        private void BelegFuerNachsignierung(Kassa kassa, Beleg beleg, string fehlermeldung)
        {
            logger.Info("BelegFuerNachsignierung");
            logger.Info("kassa" + kassa);
            logger.Info("beleg" + beleg);
            logger.Info("fehlermeldung" + fehlermeldung);
            // The receipt goes into the stored queue with the error text first and then into the
            // register's queue, where NichtSignierteBelegeAbarbeiten picks it up on the next
            // print.
            speicher.BelegFuerNachsignierungEinfuegen(beleg, fehlermeldung);
            kassa.BelegFuerNachsignierung(beleg);
        }

        public string GetSignaturzertifikatSeriennummer() {
            logger.Info("GetSignaturzertifikatSeriennummer");
            return zertifikatdienst.GetSignaturzertifikatSeriennummer();
        }

        /// <summary>
        /// Monatsbeleg drucken
        /// </summary>
        /// <returns cref="Beleg"></returns>
        public Beleg DruckeMonatsbeleg()
        {
            logger.Info("DruckeMonatsbeleg");
            const string belegBemerkung = "Monatsbeleg";
            speicher.Load();
            // The month receipt continues the numbering after the register's last receipt, so a
            // last number of 41 gives 42; a last receipt must already exist.
            long belegnummer = speicher.LadeKassa(false).GetLetzterBeleg().FortlaufendeNummer + 1L;
            var b = DruckeBeleg0(belegnummer, belegBemerkung, belegBemerkung);
            speicher.Save();
            return b;
        }

        public string EncryptAES256_causes_application_crash(decimal umsatzzaehler, string Kassenidentifikationsnummer, long FortlaufendeNummer)
        {
            // Turnover is converted to whole cents as an int, so 12.52 becomes 1252. A value
            // beyond the int range makes the decimal conversion throw OverflowException, before
            // the sign check below runs.
            int iUmsatzzahler = (int)(umsatzzaehler * 100);

            string aes = speicher.GetAES256Passwort();
            string TurnOverCounterCryptoB64_string = "";

            logger.Debug(string.Format("EncryptAES256 Umsatzzähler {0}", umsatzzaehler));

            if (umsatzzaehler < 0)
                throw new Exception(string.Format("Der Umsatzzähler muss eine positive Zahl sein. Aktuell {0}", umsatzzaehler));

            if (string.IsNullOrWhiteSpace(aes))
                throw new Exception("Ein AES256 Passwort muss festgelegt werden. Das AES256 Passwort muss beim Finanzamt gemeldet werden.");

            // The returned string is whatever the native call wrote into the ref argument, which
            // starts out empty.
            encryptTurnOverCounter(Kassenidentifikationsnummer, FortlaufendeNummer.ToString(), aes, iUmsatzzahler, ref TurnOverCounterCryptoB64_string);
            return TurnOverCounterCryptoB64_string;
        }

        /// <summary>
        /// AES256 Verschlüsselung des Umsatzzählers zur Signierung
        /// </summary>
        /// <param name="umsatzzaehler"></param>
        /// <param name="Kassenidentifikationsnummer"></param>
        /// <param name="FortlaufendeNummer"></param>
        /// <returns></returns>
        public string EncryptAES256(decimal umsatzzaehler, string Kassenidentifikationsnummer, long FortlaufendeNummer)
        {
            logger.Debug(string.Format("EncryptAES256 Umsatzzähler {0}", umsatzzaehler));

            // Negative totals are rejected, while zero, as passed for the zero-amount special
            // receipts on top of a zero total, is allowed.
            if (umsatzzaehler < 0)
                throw new Exception(string.Format("Der Umsatzzähler muss eine positive Zahl sein. Aktuell {0}", umsatzzaehler)); 

            // Storage is reloaded on every call, so the password is read fresh each time.
            speicher.Load();
            AES256 aes256 = new AES256();

            string aes256PassKey = speicher.GetAES256Passwort();
            if (string.IsNullOrWhiteSpace(aes256PassKey))
                throw new Exception("Ein AES256 Passwort muss festgelegt werden. Das AES256 Passwort muss beim Finanzamt gemeldet werden.");

            // The stored password is Base64 and is decoded here into the raw key bytes.
            byte[] passKeyBytes = Base64Util.Base64DecodeToByteArray(aes256PassKey);

            // Cents are truncated toward zero. With a total of 100.00 and a receipt of 12.52,
            // DruckeBeleg passes 112.52, which becomes 11252 and then the ASCII text "11252";
            // 12.529 would give 1252.
            long intValueTurnover = (long)(umsatzzaehler * 100);

            // Turnover is an int value, so it is e.g. 1252 for 12.52 Euro

            byte[] turnOverBytes = Encoding.ASCII.GetBytes(intValueTurnover.ToString());

            // The salt is derived from the register ID and the receipt number as text, and
            // PruefungDEP repeats this call with the same inputs to reproduce the value.
            byte[] salt = DemoCashBox.DemoCashBox.makeSalt(Kassenidentifikationsnummer, FortlaufendeNummer.ToString());

            byte[] encryptedInput = aes256.AES_Encrypt_ECB(turnOverBytes, passKeyBytes, salt);

            // The ciphertext is decrypted again and compared with the plaintext, so a key or
            // cipher problem stops the receipt with an exception instead of producing a counter
            // that cannot be read back.
            byte[] decrypted = aes256.AES_Decrypt_ECB(encryptedInput, passKeyBytes, salt);

            if (!Encoding.ASCII.GetString(turnOverBytes).Equals(Encoding.ASCII.GetString(decrypted)))
                throw new Exception(string.Format("Decodieren ist nicht möglich. Bitte den Programmhersteller kontaktieren. I='{0}', O='{1}'",
                    Encoding.ASCII.GetString(turnOverBytes), Encoding.ASCII.GetString(decrypted)));

            // Only the first 8 bytes.

            byte[] outputText = new byte[8];
            // Only the first 8 bytes go onto the receipt, which is why PruefungDEP re-encrypts and
            // compares instead of decrypting.
            for (int i = 0; i < 8; i++)
            {
                outputText[i] = encryptedInput[i];
            }

            return Base64Util.Base64Encode(outputText);
        }

        /// <summary>
        /// SchlussBeleg drucken
        /// </summary>
        /// <returns cref="Beleg"></returns>
        public Beleg DruckBeleg0()
        {
            logger.Info("Schlussbeleg");
            speicher.Load();
            const string belegBemerkung = "Schlussbeleg";
            // Numbering continues after the last receipt, which must exist; the position comment
            // is "Schlussbeleg" while the receipt remark is "Testbeleg".
            Kassa kassa = speicher.LadeKassa(true);
            long belegnummer = kassa.GetLetzterBeleg().FortlaufendeNummer + 1L;
            // Storage is saved before printing, and DruckeBeleg then loads and saves it again.
            speicher.Save();
            return DruckeBeleg0(belegnummer, belegBemerkung, "Testbeleg");
        }

        /// <summary>
        /// Sicherung wird nach dem Filenamen erstellt, im gleichen Verzeichnis
        /// </summary>
        /// <param name="filename"></param>
        public void QuartalSicherung(string filename)
        {
            logger.Info("Starte Sicherung");

            // The storage backup must succeed before the data directory is packed; if it fails,
            // nothing is packed and an exception is raised.
            if (!speicher.Sichern(filename))
                throw new Exception("Die Sicherung ist fehlgeschlagen.");
            string sDataDir = ClassSettings.GetDataPath();

            // The archive sits next to filename with its extension replaced, so backup.sql becomes
            // backup.gzip.
            string outputFile = Path.ChangeExtension(filename, ".gzip");
            Zip.CreateFromDirectory(sDataDir, outputFile);
        }

        /// <summary>
        /// Wiederherstellung wird nur von der DB vorgenommen
        /// </summary>
        /// <param name="pfad"></param>
        public void Wiederherstellung(string pfad)
        {
            logger.Info("Starte Wiederherstellung");
            speicher.Wiederherstellen(pfad);
        }

        /// <summary>
        /// Selftest 
        /// </summary>
        public void Selftest()
        {
            logger.Info("Starte Selftest");
            throw new NotImplementedException();
        }

        public void AES256PasswortFestlegen(string pass)
        {
            logger.Info("AES256PasswortFestlegen");
            speicher.Load();
            speicher.AES256PasswortFestlegen(pass);
            speicher.Save();
        }

        public String GetAES256Passwort()
        {
            logger.Info("GetAES256Passwort");
            return speicher.GetAES256Passwort();
        }

        /// <summary>
        /// Lese den letzten Umsatzzähler aus
        /// </summary>
        /// <returns></returns>
        public decimal LeseUmsatzzaehler()
        {
            speicher.Load();
            var kassa = speicher.LadeKassa(false);
            // Returns zero instead of throwing when storage yields no register.
            return kassa != null ? kassa.Umsatzzaehler : decimal.Zero;
        }

        /// <summary>
        /// Drucke einen Beleg aus, der von der Kassensoftware erstellt wurde.
        /// </summary>
        /// <param name="beleg"></param>
        /// <returns cref="Beleg"></returns>
        public Beleg DruckeBeleg(Beleg beleg)
        {
            logger.Info("DruckeBeleg");
            logger.Info(beleg);
            speicher.Load();
            Kassa kassa = speicher.LadeKassa(false);
            Beleg letzterBelegInKasse = kassa.GetLetzterBeleg();
            // A number that does not follow the last receipt is only logged, and printing
            // continues. The check is skipped when there is no last receipt or its number is 0 or
            // 1, so a last of 41 with a new 43 is logged, but a last of 1 with a new 5 is not.
            if (letzterBelegInKasse != null && letzterBelegInKasse.FortlaufendeNummer > 1
                && letzterBelegInKasse.FortlaufendeNummer != beleg.FortlaufendeNummer - 1)
            {
                string fehler = string.Format("Der letzte Beleg in der Registrierkassa hat die Nummer {0}, Beleg mit der Fortlaufende Nummer {1} darf nicht gedruckt werden.",
                    letzterBelegInKasse.FortlaufendeNummer, beleg.FortlaufendeNummer);
                logger.Error(fehler);
            }
            
            try
            {
                // Queued receipts are signed before the new one.
                NichtSignierteBelegeAbarbeiten(kassa);
                // The receipt's turnover counter is the register total plus this receipt's amount.
                // Its chain value comes from the last receipt in the register, or from the
                // register ID when there is none.
                beleg.Signaturwert = SigniereUmsatz(kassa.Identifikation, beleg.FortlaufendeNummer, beleg, kassa.Umsatzzaehler + beleg.Umsatz, GetSignaturzertifikatSeriennummer(), CalculateSignatureValuePreviousReceipt(beleg, letzterBelegInKasse));
                beleg.MaschinenlesbarenCodeParagraph10 = GeneriereBarcodeParagraph10(beleg);
            }
            catch (VerbindungsFehler e)
            {
                logger.Error("Fehler in Methode DruckeBeleg: " + e.Message);
                logger.Error(e.StackTrace);
                // Only connection errors end up here: the receipt is marked and queued without a
                // Signaturwert or QR code but is still saved below. Any other exception leaves
                // this method before anything is saved.
                VerbindungAusgefallen(beleg);
                BelegFuerNachsignierung(kassa, beleg, e.ToString());
            }

            // Jeden Beleg abspeichern
            string belegString = beleg.ToString();
            // Every receipt is written to the protocol and saved, signed or not, before
            // subscribers are notified.
            BelegProtokollieren(kassa, beleg);
            speicher.Save();

            OnBelegErstellt(new BelegEventArgs(beleg));

            logger.Info("Signierter Beleg:");
            logger.Info(beleg);
            return beleg;
        }

        public void KassaVerwaltung(System.Windows.Forms.Form parent)
        {
            logger.Info("Starte KassaVerwaltung");

            RegistrierkassaFunktionen regKfunc = new RegistrierkassaFunktionen();
            // With a parent, the form opens as an MDI child; otherwise it opens as a separate
            // window.
            if (parent != null)
                regKfunc.MdiParent = parent;
            regKfunc.Show();
        }

        internal Beleg GetErsterNichtSignierterBeleg()
        {
            speicher.Load();
            Kassa kassa = speicher.LadeKassa(false);
            // Reloads storage and asks the register for the receipt that
            // NichtSignierteBelegeAbarbeiten would sign next.
            return kassa.GetErsterNichtSignierterBeleg();
        }

        /// <summary>
        /// Hier kann Die Fortlaufende Nummer festgelgt werden
        /// </summary>
        /// <param name="fortlaufendeNummer"></param>
        public void FortlaufendeNummerFestlegen(string fortlaufendeNummer)
        {
            speicher.Load();

            Kassa kassa = speicher.LadeKassa(true);
            // The last receipt must be a month receipt before numbering may restart, and with no
            // receipt at all the change is allowed; the loaded receipt is disposed after the
            // check.
            using (var letzterBestellungInDB = kassa.GetLetzterBeleg()) // Der letzte Beleg muss ein Monatsbeleg sein.
            {
                if (letzterBestellungInDB != null)
                {
                    if (letzterBestellungInDB.Bemerkung != "Monatsbeleg")
                        throw new Exception("Bitte zuerst die Kassa mit einem Monatsbeleg abschliessen!");
                }
            }

            // The new number is stored for DruckeStartBeleg, and a fresh protocol is opened with
            // the next Id, or 1 if the register has none.
            speicher.SetSetting("ErsteFortlaufendeNummer", fortlaufendeNummer);
            var protokoll = new Protokoll(kassa);
            protokoll.Id = kassa.Protokoll != null ? kassa.Protokoll.Id + 1 : 1;
            protokoll.KassaIdentifikation = kassa.Identifikation;
            speicher.ProtokollEinfuegen(kassa, protokoll);
        }

        public string GetSetting(string settingName)
        {
            logger.Info("GetSetting " + settingName);

            return speicher.GetSetting(settingName);
        }

        public void SetSetting(string settingName, string wert)
        {
            logger.Info("SetSetting " + settingName);
            // A null value removes the setting instead of storing null.
            if (wert == null)
                speicher.RemoveSetting(settingName);
            else
                speicher.SetSetting(settingName, wert);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool managed)
        {
            // Disposing only writes a log entry; speicher and zertifikatdienst are left as they
            // are.
            logger.Info("Dispose");
        }

        /// <summary>
        /// Ladet einen Beleg aus der Datenbank
        /// </summary>
        /// <param name="Fortlaufendenummer"></param>
        /// <returns></returns>
        public Beleg LadeBeleg(long Fortlaufendenummer)
        {
            logger.Info("LadeBeleg " + Fortlaufendenummer);
            speicher.Load();
            return speicher.LadeBelegOhneProtokoll(Fortlaufendenummer);
        }
    }
}
