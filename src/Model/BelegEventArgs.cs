using System;

namespace Registrierkassa.Model
{
    /// <summary>Trägt den Beleg, mit dem Registrierkassa.BelegErstellt ausgelöst wird.</summary>
    public class BelegEventArgs : EventArgs
    {
        public BelegEventArgs(Beleg beleg)
        {
            Beleg = beleg;
        }

        public Beleg Beleg { get; private set; }
    }
}
