/*
 * Keeps a register's receipts in a list sorted by FortlaufendeNummer, copying the register's
 * Identifikation when it is built. Kassa.BelegProtokollieren adds to it, and Kassa.GetLetzterBeleg
 * reads its last entry.
 */
using System.Collections.Generic;

namespace Registrierkassa.Model
{
    /// <summary>
    /// Das Datenerfassungsprotokoll einer Kassa: ihre Belege in der Reihenfolge der Nummern.
    /// </summary>
    public class Protokoll
    {
        private readonly List<Beleg> belege = new List<Beleg>();

        public Protokoll(Kassa kassa)
        {
            // Copied once, so a later change to the Kassa's Identifikation is not seen here.
            KassaIdentifikation = kassa.Identifikation;
        }

        public int Id { get; set; }
        public string KassaIdentifikation { get; set; }

        public void AddBeleg(Beleg beleg)
        {
            belege.Add(beleg);
            // Sorting after each add puts out-of-order numbers in place. List.Sort is not stable,
            // so two Belege with equal numbers may swap places.
            belege.Sort((a, b) => a.FortlaufendeNummer.CompareTo(b.FortlaufendeNummer));
        }

        public List<Beleg> GetBelege()
        {
            return belege;
        }
    }
}
