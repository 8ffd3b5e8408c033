/*
 * Lists what a Registrierkassa implementation must offer. Several methods return or take a Beleg
 * and others work with the DEP. Settings are read and written as name and value strings, and DEP
 * export, quarterly backup and restore use a file name or path. It also covers identification, the
 * AES256 password and setup steps such as InitForFirstTime, Selftest and preparing storage for
 * tests.
 */
using Registrierkassa.Model;
using System.Windows.Forms;

namespace Registrierkassa
{
	public interface RegistrierkassaInterface
	{
		string GetKassenidentifikationsnummer();
		string GetAES256Passwort();

		string GeneriereBarcodeParagraph10(Beleg Beleg);
		string SigniereUmsatz(string Kassenidentifikationsnummer, long FortlaufendeNummer, Beleg Beleg, decimal Umsatzzaehler, string SignaturzertifikatSeriennummer, string SignaturwertVorherigenUmsatz);
		void VerbindungAusgefallen(Beleg Beleg);

		Beleg DruckeStartBeleg();
		string ErstelleDEP();
		Beleg DruckeMonatsbeleg();
		string EncryptAES256(decimal umsatzzaehler, string Kassenidentifikationsnummer, long FortlaufendeNummer);
		void ExportiereDEP(string dateiname);
		Beleg DruckBeleg0();
		void QuartalSicherung(string dateiname);
		void Selftest();
		void KassaIdentifikationFestlegen(string p);
		void SpeicherFuerTestsVorbereiten();
		bool InitForFirstTime();
		Beleg DruckeBeleg(Beleg beleg);
		void KassaVerwaltung(Form parent);
		void FortlaufendeNummerFestlegen(string p);
		void SetSetting(string name, string wert);
		string GetSetting(string name);
		string GetSignaturzertifikatSeriennummer();
		string PruefungDEP();
		Beleg LadeBeleg(long Fortlaufendenummer);
		void AES256PasswortFestlegen(string pass);
		decimal LeseUmsatzzaehler();
		void Wiederherstellung(string pfad);
	}
}
