using System;

namespace Registrierkassa
{
    /// <summary>
    /// Die Signaturerstellungseinheit oder der Zertifikatdienst ist ausgefallen; DruckeBeleg legt den
    /// Beleg dann zur Nachsignierung ab.
    /// </summary>
    [Serializable]
    public class VerbindungsFehler : Exception
    {
        public VerbindungsFehler(Exception inner) : base("Sicherheitseinrichtung nicht erreichbar: " + inner.Message, inner)
        {
        }
    }
}
