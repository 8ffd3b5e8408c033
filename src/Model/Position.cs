/*
 * One item line: id, description, net unit price, quantity and tax rate in percent.
 * Beleg.UmsaetzeAuflisten computes its gross amount as PreisNetto × Stk × (1 + Mwst/100) and
 * accepts only the rates 20, 10, 13, 0 and 19.
 */
namespace Registrierkassa.Model
{
    public class Position
    {
        public Position(int id, string bezeichnung, decimal preisNetto, decimal stk, decimal mwst)
        {
            Id = id;
            Bezeichnung = bezeichnung;
            PreisNetto = preisNetto;
            Stk = stk;
            Mwst = mwst;
        }

        public int Id { get; set; }
        public string Bezeichnung { get; set; }
        public decimal PreisNetto { get; set; }
        public decimal Stk { get; set; }
        public decimal Mwst { get; set; }

        public override string ToString()
        {
            // For example "1 2 x Kaffee netto 2.50 (20%)". The decimals follow the current
            // culture.
            return string.Format("{0} {1} x {2} netto {3} ({4}%)", Id, Stk, Bezeichnung, PreisNetto, Mwst);
        }
    }
}
