/*
 * Tracks one register's running turnover counter and its Protokoll, plus a first-in, first-out
 * queue of receipts whose signing failed and must be redone later.
 */
using System.Collections.Generic;
using System.Linq;

namespace Registrierkassa.Model
{
    public class Kassa
    {
        /// <summary>Belege, deren Signatur ausgefallen ist, der älteste zuerst.</summary>
        private readonly Queue<Beleg> nichtSignierteBelege = new Queue<Beleg>();

        public string Identifikation { get; set; }
        public decimal Umsatzzaehler { get; set; }
        public Protokoll Protokoll { get; set; }

        public Beleg GetLetzterBeleg()
        {
            // Gives null when there is no Protokoll or it is empty. Because Protokoll keeps its
            // list sorted, this is the entry with the highest FortlaufendeNummer.
            return Protokoll == null ? null : Protokoll.GetBelege().LastOrDefault();
        }

        /// <summary>
        /// Zählt den Umsatz des Belegs zum Umsatzzähler, hängt ihn an den letzten Beleg und ans Protokoll.
        /// </summary>
        public void BelegProtokollieren(Beleg beleg)
        {
            // Protokoll must be set before this call. The counter and the Beleg's fields are
            // changed before AddBeleg runs. For example, a counter of 100.00 and an Umsatz of
            // 28.24 store 128.24 on both.
            Umsatzzaehler += beleg.Umsatz;
            beleg.Umsatzzaehler = Umsatzzaehler;
            // This is read before AddBeleg, otherwise GetLetzterBeleg could return this very
            // Beleg.
            beleg.VorherigerBeleg = GetLetzterBeleg();
            Protokoll.AddBeleg(beleg);
        }

        public void BelegFuerNachsignierung(Beleg beleg)
        {
            // The same Beleg enqueued twice is held twice.
            nichtSignierteBelege.Enqueue(beleg);
        }

        public bool HatNichtSigniertenBeleg()
        {
            return nichtSignierteBelege.Count > 0;
        }

        public Beleg GetErsterNichtSignierterBeleg()
        {
            // Peek leaves the Beleg queued. It is removed only by
            // EntferneErsterNichtSignierterBeleg.
            return nichtSignierteBelege.Count > 0 ? nichtSignierteBelege.Peek() : null;
        }

        public void EntferneErsterNichtSignierterBeleg(Beleg beleg)
        {
            // Removes the head of the queue, the Beleg the peek returned. On an empty queue it
            // does nothing, where Dequeue alone would throw.
            if (nichtSignierteBelege.Count > 0)
                nichtSignierteBelege.Dequeue();
        }
    }
}
