/*
 * Signing, verification and certificate serial number retrieval, plus SetBeleg to attach a Beleg.
 */
using Registrierkassa.Model;

namespace Registrierkassa
{
	public interface ZertifikatdienstInterface
	{
		string Signiere(string TextZuSignieren);
		string GetSignaturzertifikatSeriennummer();
		bool Verifiziere(string signaturWert, string signaturWertUnsigniert);

		void SetBeleg(Beleg beleg);
	}
}
