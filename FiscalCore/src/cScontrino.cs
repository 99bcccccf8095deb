/*
 * Models one receipt built from parsed transactions and derives its totals and VAT split from
 * them. Each added transaction rebuilds the per-rate totals from the whole list. Most header
 * properties are read from the first or last transaction, so they change as rows arrive and return
 * defaults when the list is empty. A reopen row (riapertura) acts as a reset: it zeroes the
 * running sums in the VAT split, in the consistency check and in the discount and rounding
 * lookups. CheckTransazioniError recomputes the amount from the rows and compares it with
 * getTotale.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FiscalCore.Parsers;


namespace FiscalCore
{
    public class cScontrino
    {
        /// <summary>
        /// Transazioni contenute nello scontrino
        /// </summary>
        public List<pTransazione> Transazioni { get; private set; }

        /// <summary>
        /// Operatore che ha emesso lo scontrino
        /// </summary>
        public string Operatore { get; private set; }

        /// <summary>
        /// Numero dello scontrino
        /// </summary>
        public string Numero_Scontrino { get; private set; }

        /// <summary>
        /// Data di chiusura dello scontrino
        /// </summary>
        public DateTime Data_Chiusura_Scontrino { get; private set; }

        /// <summary>
        /// Matricola dello scontrino
        /// </summary>
        public string Matricola
        {
            get
            {
                // Takes the Matricola of the last total row, or of the first transaction when
                // there is no total. Returns empty when there are no rows.
                if (this.Transazioni != null && this.Transazioni.Count > 0)
                {
                    IEnumerable<pTransazione> chiusura = this.Transazioni.Where(t => t.TipoTransazione == pTransazione.eTipoTransazione.totale);
                    if (chiusura.Count() > 0)
                        return chiusura.Last().Matricola;
                    else
                        return this.Transazioni[0].Matricola;
                }
                else return string.Empty;
            }
        }

        /// <summary>
        /// Numero piattaforma
        /// </summary>
        public short Numero_Piattaforma
        {
            get {
                // Numero_Piattaforma and Numero_Bilancia come from the last row and the other
                // header fields from the first. All return defaults on an empty receipt.
                if (this.Transazioni.Count > 0)
                    return this.Transazioni[this.Transazioni.Count - 1].Numero_Piattaforma;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Dati_Negozio
        /// </summary>
        public string Dati_Negozio
        {
            get
            {
                if (this.Transazioni.Count > 0)
                    return this.Transazioni[0].Dati_Negozio;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Id cliente
        /// </summary>
        public string Numero_Cliente
        {
            get { 
                if (this.Transazioni.Count > 0)
                    return this.Transazioni[0].Numero_Cliente;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Id bilancia
        /// </summary>
        public string Numero_Bilancia
        {
            get {
                if (this.Transazioni.Count > 0)
                    return this.Transazioni[this.Transazioni.Count - 1].Numero_Bilancia;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Id rete
        /// </summary>
        public string Numero_Rete
        {
            get {
                if (this.Transazioni.Count > 0)
                    return this.Transazioni[0].Numero_Rete;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Real/Training mode
        /// </summary>
        public bool Operatore_TrainingMode
        {
            get
            {
                if (this.Transazioni.Count > 0)
                    return this.Transazioni[0].TrainingMode;
                else
                    return false;
            }
        }

        /// <summary>
        /// Numero decimali peso
        /// </summary>
        public short Decimali_Peso
        {
            get
            {
                if (this.Transazioni.Count > 0)
                    return this.Transazioni[0].Decimali_Peso;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Numero decimali valuta
        /// </summary>
        public short Decimali_Valuta
        {
            get
            {
                if (this.Transazioni.Count > 0)
                    return this.Transazioni[0].Decimali_Valuta;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Carattere separatore decimali
        /// </summary>
        public string Decimali_Carattere
        {
            get
            {
                if (this.Transazioni.Count > 0)
                    return this.Transazioni[0].Decimali_Carattere;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Carattere valuta
        /// </summary>
        public string Valuta_Carattere
        {
            get
            {
                if (this.Transazioni.Count > 0)
                    return this.Transazioni[0].Valuta_Carattere;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Tipo vendita
        /// </summary>
        public pTransazione.eTipoVendita Tipo_Vendita
        {
            get
            {
                if (this.Transazioni.Count > 0)
                    return this.Transazioni[0].TipoVendita;
                else
                    return pTransazione.eTipoVendita.multitransazione;
            }
        }

        /// <summary>
        /// Ripartizione per aliquote iva
        /// </summary>
        public cAliquotaIVA[] Aliquote_IVA { get; private set; }

        /// <summary>
        /// Default Contructor
        /// </summary>
        public cScontrino()
        {
            // Aliquote_IVA stays null until the first transaction is added, so readers must handle
            // null before then.
            this.Operatore = string.Empty;
            this.Numero_Scontrino = string.Empty;
            this.Data_Chiusura_Scontrino = DateTime.MinValue;
            this.Transazioni = new List<pTransazione>();
            this.Aliquote_IVA = null;
        }
        /// <summary>
        /// Default constructor
        /// </summary>
        public cScontrino(string op, string num, DateTime dClose)
        {
            // dClose is provisional. cEngines passes the first row's date and later overwrites it
            // through setDataChiusura.
            this.Operatore = op;
            this.Numero_Scontrino = num;
            this.Data_Chiusura_Scontrino = dClose;
            this.Transazioni = new List<pTransazione>();
            this.Aliquote_IVA = null;
        }

        /// <summary>
        /// Make a copy of the object
        /// </summary>
        /// <returns>cScontrino</returns>
        public cScontrino Clone()
        {
            // Shallow copy with its own transaction list. The same pTransazione objects and the
            // same Aliquote_IVA array are shared with the original.
            cScontrino copia = (cScontrino)this.MemberwiseClone();
            copia.Transazioni = new List<pTransazione>(this.Transazioni);
            return copia;
        }

        /// <summary>
        /// Aggiugnge la transazione allo scontrino verificandone la coerenza con gli altri campi dello scontrino
        /// </summary>
        /// <param name="fullRow">Riga della transazione</param>
        public void AddTransazione(string fullRow)
        {
            // Parses the raw row into a pTransazione and then applies the same filter as the
            // object overload.
            pTransazione trans = new pTransazione(fullRow);
            this.AddTransazione(trans);
        }

        /// <summary>
        /// Aggiugnge la transazione allo scontrino verificandone la coerenza con gli altri campi dello scontrino
        /// </summary>
        /// <param name="trans">Transazione</param>
        public void AddTransazione(pTransazione trans)
        {
            // Rows of type none are dropped silently. Every accepted row rebuilds the whole VAT
            // split from all rows.
            if (trans.TipoTransazione != pTransazione.eTipoTransazione.none)
            {
                this.Transazioni.Add(trans);
                this.UpdateAliquoteIVA();
            }
        }

        /// <summary>
        /// Restituisce il valore del totale scontrino al netto di eventuali sconti o arrotondamenti
        /// </summary>
        public virtual decimal getTotale()
        {
            decimal totale = decimal.Zero;
            try
            {
                // Uses the last total row. With none, Last throws and the total stays zero, so the
                // result is minus the discount and rounding. For example, total 10.00, discount
                // 1.00 and rounding 0.02 give 8.98.
                totale = this.Transazioni.Where(t => t.TipoTransazione == pTransazione.eTipoTransazione.totale).Select(t => t.Importo).Last();
            }
            catch (Exception ex)
            { }

            decimal sconto = this.getScontoTotale();
            decimal arrotondamento = this.getArrotondamento();
            return totale - sconto - arrotondamento;
        }

        /// <summary>
        /// Calcola il totale degli sconti applicati nello sembrino
        /// </summary>
        /// <returns>Sconto</returns>
        public virtual decimal getScontoTotale()
        {
            decimal result = decimal.Zero;
            // Rows are ordered by Data_Export so that a reopen clears any discount before it. Only
            // the last discount after the last reopen counts, and discounts do not add up.
            IOrderedEnumerable<pTransazione> sconti = this.Transazioni.
                Where(t => t.TipoTransazione == pTransazione.eTipoTransazione.sconto_su_totale || t.TipoTransazione == pTransazione.eTipoTransazione.riapertura).
                OrderBy(t=>t.Data_Export);

            foreach (pTransazione t in sconti)
            {
                switch (t.TipoTransazione)
                {
                    case pTransazione.eTipoTransazione.riapertura:
                        result = decimal.Zero;
                        break;
                    case pTransazione.eTipoTransazione.sconto_su_totale:
                        result = t.Importo;
                        break;
                }
            }
            
            // Returned as a positive amount whatever its stored sign, because getTotale subtracts
            // it.
            return Math.Abs(result);
        }

        public decimal getArrotondamento()
        {
            decimal result = decimal.Zero;
            // Applies the same last-after-reopen rule as getScontoTotale, here to rounding rows.
            IOrderedEnumerable<pTransazione> arrotondamenti = this.Transazioni.
                Where(t => t.TipoTransazione == pTransazione.eTipoTransazione.arrotondamento || t.TipoTransazione == pTransazione.eTipoTransazione.riapertura).
                OrderBy(t => t.Data_Export);

            foreach (pTransazione t in arrotondamenti)
            {
                switch(t.TipoTransazione)
                {
                    case pTransazione.eTipoTransazione.riapertura:
                        result = decimal.Zero;
                        break;
                    case pTransazione.eTipoTransazione.arrotondamento:
                        result = t.Importo;
                        break;
                }
            }

            return Math.Abs(result);
        }

        /// <summary>
        /// Imposta la data di chiusura dello scontrino
        /// </summary>
        public virtual void setDataChiusura(DateTime date)
        {
            // cEngines calls this whenever a receipt closes or is split, so the stored date ends
            // as that of the last row seen. This date also drives the final sort there.
            this.Data_Chiusura_Scontrino = date;
        }

        /// <summary>
        /// Verifica che i dati dello scontrino siano coerenti con i dati delle transazioni
        /// </summary>
        /// <returns>True se sono presenti errori</returns>
        public virtual bool CheckTransazioniError()
        {
            decimal totale = 0;
            bool transactionError = false;

            // Replays the rows to rebuild the amount: item and weight rows add, discounts and
            // roundings subtract, and a reopen restarts from zero. The replay stops at the first
            // row whose own CheckErrors reports a problem.
            for (int i = 0; i < this.Transazioni.Count; i++)
            {
                pTransazione trans = this.Transazioni[i];
                if (trans.CheckErrors())
                {
                    transactionError = true;
                    break;
                }
                else
                {
                    switch (trans.TipoTransazione)
                    {
                        case pTransazione.eTipoTransazione.riapertura:
                            // Everything summed before the reopen is discarded, so only the sale
                            // after the last reopen is checked.
                            totale = decimal.Zero;
                            break;
                        case pTransazione.eTipoTransazione.peso:
                        case pTransazione.eTipoTransazione.corpo:
                            // Only normal rows count, as in UpdateAliquoteIVA.
                            if(trans.TipoRiga == pTransazione.eTipoRiga.normale)
                                totale += trans.Importo;
                            break;
                        case pTransazione.eTipoTransazione.sconto_su_riga:
                            try
                            {
                                // Discount rows that are not normal are skipped entirely.
                                if (trans.TipoRiga == pTransazione.eTipoRiga.normale)
                                {
                                    // A line discount follows the sign of the item before it.
                                    // After a negative item it adds back, so item -5.00 followed
                                    // by discount 0.50 nets -4.50.
                                    switch (this.Transazioni[i - 1].TipoTransazione)
                                    {
                                        case pTransazione.eTipoTransazione.peso:
                                        case pTransazione.eTipoTransazione.corpo:
                                            if (this.Transazioni[i - 1].Importo >= decimal.Zero)
                                                totale -= Math.Abs(trans.Importo);
                                            else
                                                totale += Math.Abs(trans.Importo);
                                            break;
                                        default:
                                            totale -= Math.Abs(trans.Importo);
                                            break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Reached when the discount is the first row and the previous
                                // index is out of range. It is then subtracted as usual.
                                totale -= Math.Abs(trans.Importo);
                            }
                            break;
                        case pTransazione.eTipoTransazione.sconto_su_totale:
                        case pTransazione.eTipoTransazione.arrotondamento:
                            // Total discounts and roundings lower the sum by their absolute value,
                            // matching how getTotale subtracts them.
                            totale -= Math.Abs(trans.Importo);
                            break;
                        default:
                            break;
                    }
                }
            }

            if (!transactionError)
            {
                Debug.WriteLine(string.Format("Totale :{0}   Totale Scontrino:{1}", totale, this.getTotale()));
                // A computed sum of exactly zero is accepted too, so receipts with no counted sale
                // rows pass.
                if (totale == this.getTotale() || totale == 0)
                    return false;
            }

            // On a mismatch or a row error, the rows are dumped only when a debugger is attached.
            // The result is true either way.
            if (Debugger.IsAttached)
            {
                foreach (pTransazione t in this.Transazioni)
                    Debug.WriteLine(string.Format(
                        "DATA:{0}   SCONTR:{7}   MATR:{1}   OP:{6}   RETE:{2}   LINEA:{3}   EUR:{4}   {5}",
                        t.Data_Transazione.ToString("yyyy-MM-dd HH:mm"),
                        t.Matricola,
                        t.Numero_Rete,
                        t.Linea,
                        t.Importo.ToString("0.00").PadRight(10, ' '),
                        t.TipoTransazione,
                        t.Operatore,
                        t.Numero_Scontrino));
                Debug.WriteLine("".PadRight(115, '*'));
            }

            return true;
        }

        /// <summary>
        /// Aggiorna le aliquote IVA dello scontrino
        /// </summary>
        protected virtual void UpdateAliquoteIVA()
        {
            // Rebuilt from scratch on every call, so amounts are never counted twice across calls.
            this.Aliquote_IVA = new cAliquotaIVA[] { };

            foreach (pTransazione trans in this.Transazioni)
            {
                int index = -1;
                if (trans.TipoTransazione != pTransazione.eTipoTransazione.sconto_su_riga)
                {
                    index = this.SearchAliquotaIVA(trans.IVA);
                }
                else
                {
                    // IndexOf finds the first occurrence, so a row object added twice resolves to
                    // its first position.
                    int posizione = this.Transazioni.IndexOf(trans);
                    // A line discount is booked under the rate of the row before it. If no slot
                    // exists for that rate, the slot created below uses the discount's own IVA
                    // instead.
                    decimal iva = posizione > 0 ? this.Transazioni[posizione - 1].IVA : trans.IVA;
                    index = this.SearchAliquotaIVA(iva);
                }

                if (index == -1)
                {
                    cAliquotaIVA[] newIva = this.Aliquote_IVA;
                    // Grows the array by one, so slots follow the order in which each rate first
                    // appears.
                    Array.Resize<cAliquotaIVA>(ref newIva, newIva.Length + 1);
                    index = newIva.Length - 1;
                    newIva[index] = new cAliquotaIVA(trans.IVA);
                    this.Aliquote_IVA = newIva;
                }

                switch (trans.TipoTransazione)
                {
                    case pTransazione.eTipoTransazione.peso:
                    case pTransazione.eTipoTransazione.corpo:
                        // Item rows that are not normal leave the rate total unchanged but still
                        // create the rate's slot.
                        if (trans.TipoRiga == pTransazione.eTipoRiga.normale)
                            this.Aliquote_IVA[index].Total += trans.Importo;
                        break;
                    case pTransazione.eTipoTransazione.sconto_su_riga:
                        // Line discounts always reduce the rate total, whatever the sign of the
                        // preceding row, unlike the running sum in CheckTransazioniError.
                        this.Aliquote_IVA[index].Total -= Math.Abs(trans.Importo);
                        break;
                    case pTransazione.eTipoTransazione.riapertura:
                        // A reopen zeroes every rate seen so far but keeps the slots, and later
                        // rows rebuild the totals.
                        foreach (cAliquotaIVA tmp in this.Aliquote_IVA) tmp.Total = 0;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Restituisce l'indice della aliquota IVA nell'array associato, o -1 se non trova nessuna voce
        /// </summary>
        /// <param name="value">VAT rate value to search for</param>
        public virtual int SearchAliquotaIVA(decimal value)
        {
            // Linear search by decimal equality, so 22 and 22.00 match. Aliquote_IVA must already
            // exist, which holds once a transaction has been added.
            for (int i = 0; i < this.Aliquote_IVA.Length; i++)
            {
                if (this.Aliquote_IVA[i].Value == value)
                    return i;
            }
            return -1;
        }

        public override string ToString()
        {
            return string.Format("Scontrino:{0}   Operatore:{1}   Giorno:{2}   Transazioni:{3}",
                this.Numero_Scontrino,
                this.Operatore,
                this.Data_Chiusura_Scontrino.ToShortDateString(),
                this.Transazioni.Count);
        }

        public override bool Equals(object obj)
        {
            // Equal when operator, number and closing day match, ignoring time and transactions.
            // GetType is called on obj, so a null argument throws.
            if (obj.GetType() == typeof(cScontrino))
            {
                cScontrino sc = (cScontrino)obj;
                return (this.Operatore == sc.Operatore
                    && this.Numero_Scontrino == sc.Numero_Scontrino
                    && this.Data_Chiusura_Scontrino.ToShortDateString() == sc.Data_Chiusura_Scontrino.ToShortDateString());
            }
            else
            {
                return base.Equals(obj);
            }
        }

    }
}
