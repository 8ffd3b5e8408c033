/*
 * Declares a serializable exception type whose only constructor takes no message or inner
 * exception.
 */
using System;

namespace Registrierkassa
{
    [Serializable]
    internal class SpeicherExistiertNichtFehler : Exception
    {
        public SpeicherExistiertNichtFehler()
        {
        }
    }
}
