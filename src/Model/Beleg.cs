/*
 * Holds one receipt: number, date, remark, turnover, running counter, signature texts,
 * machine-readable code, a link to the preceding receipt and the item lines. UmsaetzeAuflisten
 * turns the items into five gross amounts by tax rate. Kassa.BelegProtokollieren is what fills
 * Umsatzzaehler and VorherigerBeleg. Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Registrierkassa.Model
{
    /// <summary>
    /// Ein Beleg mit seinen Positionen. Umsatz setzt der Aufrufer; AddPosition ändert ihn nicht.
    /// </summary>
    public class Beleg : IDisposable
    {
        /// <summary>
        /// Steuersätze in der Reihenfolge des Belegtexts: Normal, ermäßigt 1, ermäßigt 2, Null, besonders.
        /// </summary>
        private static readonly decimal[] STEUERSAETZE = { 20m, 10m, 13m, 0m, 19m };

        private readonly List<Position> positionen = new List<Position>();

        public long FortlaufendeNummer { get; set; }
        public DateTime Datum { get; set; }
        public string Bemerkung { get; set; }
        public decimal Umsatz { get; set; }
        /// <summary>Der Umsatzzähler einschließlich dieses Belegs.</summary>
        public decimal Umsatzzaehler { get; set; }
        public string Signaturwert { get; set; }
        public string SignaturwertUnsigniert { get; set; }
        public string MaschinenlesbarenCodeParagraph10 { get; set; }
        public Beleg VorherigerBeleg { get; set; }

        public void AddPosition(Position position)
        {
            positionen.Add(position);
        }

        /// <summary>
        /// Returns the live list, so changes made through it are seen by UmsaetzeAuflisten and
        /// ToString.
        /// </summary>
        public List<Position> GetPositionen()
        {
            return positionen;
        }

        /// <summary>
        /// Die Bruttobeträge je Steuersatz (20, 10, 13, 0, 19 %), auf Cent gerundet, mit Komma, durch "_" getrennt.
        /// </summary>
        public string UmsaetzeAuflisten()
        {
            // The whole list is checked before any summing. The match is by decimal value, so
            // 20.0m counts as 20m, and a rate like 7m throws. With no positions, the result is
            // "0,00_0,00_0,00_0,00_0,00".
            Position fremd = positionen.FirstOrDefault(p => !STEUERSAETZE.Contains(p.Mwst));
            if (fremd != null)
                throw new RegistrierKasseFehler(String.Format("Position {0} hat einen ungültigen Steuersatz {1}.", fremd.Id, fremd.Mwst));
            return String.Join("_", STEUERSAETZE.Select(satz =>
            {
                // The host sale gives 2.50×2×1.20 = 6.00 at 20 %, 12.00×1.10 = 13.20 at 10 % and
                // 8.00×1.13 = 9.04 at 13 %, which yields "6,00_13,20_9,04_0,00_0,00".
                decimal brutto = positionen.Where(p => p.Mwst == satz).Sum(p => p.PreisNetto * p.Stk * (1 + p.Mwst / 100m));
                // Rounding is done once per rate after summing and away from zero, so 1.005
                // becomes 1,01. The "0.00" format writes no thousands separator, and a negative
                // sum keeps its minus sign, as in -6,00.
                return Math.Round(brutto, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',');
            }));
        }

        public override string ToString()
        {
            return String.Format("Beleg {0} vom {1}, {2}, Umsatz {3}, Umsatzzähler {4}, Positionen: {5}, Code: {6}",
                FortlaufendeNummer, Datum, Bemerkung, Umsatz, Umsatzzaehler,
                String.Join("; ", positionen), MaschinenlesbarenCodeParagraph10);
        }

        public void Dispose()
        {
        }
    }
}
