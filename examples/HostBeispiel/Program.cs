/*
 * Der Teil des Hostprogramms: es erstellt die Registrierkassa, hört auf BelegErstellt, druckt einen
 * Verkauf mit DruckeBeleg, lädt ihn mit LadeBeleg wieder und öffnet die Kassenverwaltung als
 * MDI-Kind. Die Kassa muss im Fenster eingerichtet sein (Identifikation, AES-Schlüssel, Startbeleg).
 */
using Registrierkassa.Model;
using System;
using System.Windows.Forms;

namespace HostBeispiel
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Registrierkassa.RegistrierkassaInterface kassa = new Registrierkassa.Registrierkassa();
            Registrierkassa.Registrierkassa.BelegErstellt += (s, e) => Console.WriteLine("BelegErstellt: " + ((BelegEventArgs)e).Beleg.FortlaufendeNummer);

            Console.WriteLine("Kassa:    " + kassa.GetKassenidentifikationsnummer());
            // Die nächste Nummer der Belegfolge: ab ErsteFortlaufendeNummer die erste, die die Kassa noch nicht kennt.
            string erste = kassa.GetSetting("ErsteFortlaufendeNummer");
            long nummer = erste != null ? Int64.Parse(erste) : 0;
            while (kassa.LadeBeleg(nummer) != null)
                nummer++;

            var beleg = new Beleg { FortlaufendeNummer = nummer, Datum = DateTime.Now, Bemerkung = "Rechnung " + nummer };
            beleg.AddPosition(new Position(1, "Kaffee", 2.50m, 2m, 20m));
            beleg.AddPosition(new Position(2, "Buch", 12.00m, 1m, 10m));
            beleg.AddPosition(new Position(3, "Blumen", 8.00m, 1m, 13m));
            beleg.Umsatz = 2.50m * 2m * 1.20m + 12.00m * 1.10m + 8.00m * 1.13m;

            Console.WriteLine("Gedruckt: " + kassa.DruckeBeleg(beleg));
            Console.WriteLine("Geladen:  " + kassa.LadeBeleg(nummer));

            var host = new Form { Text = "Hostprogramm", IsMdiContainer = true, Width = 900, Height = 850 };
            host.Load += (s, e) => kassa.KassaVerwaltung(host);
            Application.Run(host);
        }
    }
}
