/*
 * Declares storage operations for the Kassa, Protokoll, Beleg records and name-value settings. It
 * also covers saving, backing up to a file and restoring from a path. A separate pair of methods
 * adds and removes a Beleg for later signing, together with an error message. Load returns a
 * SpeicherInterface.
 */
using Registrierkassa.Model;

namespace Registrierkassa
{
	interface SpeicherInterface
	{
		bool Sichern(string filename);
		SpeicherInterface Load();
		bool InitForFirstTime();
		void Save();
		void KassaIdentifikationFestlegen(string Identifikation);
		Kassa LadeKassa(bool ladeAlleBelege);
		void AES256PasswortFestlegen(string pass);
		string GetAES256Passwort();
		void BelegEinfuegen(Kassa kassa, Protokoll protokoll, Beleg beleg);
		void ProtokollEinfuegen(Kassa kassa, Protokoll protokoll);
		void SpeicherFuerTestsVorbereiten();
		Protokoll LadeProtokoll(bool ladeAlleBelege);
		Beleg LadeBelegOhneProtokoll(long fortlaufendeNummer);
		void BelegFuerNachsignierungEinfuegen(Beleg beleg, string fehlermeldung);
		void BelegFuerNachsignierungEntfernen(Beleg beleg);
		string GetSetting(string settingName);
		void SetSetting(string settingName, string settingWert);
		void RemoveSetting(string settingName);
		bool Wiederherstellen(string pfad);
	}
}
