/*
 * Exception for register errors, such as an invalid tax rate or a failed RegKP run.
 */
using System;

namespace Registrierkassa
{
    [Serializable]
    public class RegistrierKasseFehler : Exception
    {
        public RegistrierKasseFehler(string message) : base(message)
        {
        }
    }
}
