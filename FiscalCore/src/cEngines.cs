/*
 * Groups a flat array of parsed transactions into receipts. getScontrini first rewrites some rows
 * in place. It then walks the array, opening a receipt when the receipt number changes and closing
 * it at a total, total-discount or rounding row. A closed receipt with the same number and day is
 * pulled back and continued. Finally, splitScontrini breaks apart receipts that hold several
 * sales, and the list is sorted by closing date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using FiscalCore.Parsers;


namespace FiscalCore
{
    public class cEngines
    {


        /// <summary>
        /// Finds a closed receipt with the same number whose closing day equals the transaction's
        /// day. Days are compared as short date strings, so time is ignored. Returns -1 when there
        /// is no match or the list is null.
        /// </summary>
        protected virtual Int32 getScontrinoIndex(ref List<cScontrino> scontrini, ref pTransazione transazione)
        {
            if (scontrini != null)
            {
                String _transazDate = transazione.Data_Transazione.ToShortDateString();
                String _transazScontr = transazione.Numero_Scontrino;
                return scontrini.FindIndex((cScontrino s) =>(
                    (s.Data_Chiusura_Scontrino.ToShortDateString() == _transazDate) &&
                     s.Numero_Scontrino == _transazScontr));
            }
            else
                return -1;
        }

		public virtual cScontrino[] getScontrini(ref pTransazione[] transazioni)
		{
			List<cScontrino> scontrini = new List<cScontrino>();
			cScontrino s = null;


            // Starts at 1 because each row is compared with the one before it.
            for (int i = 1; i < transazioni.Length; i++)
            {
                // A line discount right after a total or total discount of the same receipt is
                // treated as a rounding, so it also closes the receipt below.
                if (transazioni[i].TipoTransazione == pTransazione.eTipoTransazione.sconto_su_riga && 
                    (transazioni[i - 1].TipoTransazione == pTransazione.eTipoTransazione.totale || transazioni[i - 1].TipoTransazione == pTransazione.eTipoTransazione.sconto_su_totale) &&
                    transazioni[i].Numero_Scontrino == transazioni[i - 1].Numero_Scontrino)
                {
                    transazioni[i].TipoTransazione = pTransazione.eTipoTransazione.arrotondamento;
                }

                // A line discount that follows an item or weighed row inherits that row's PLU
                // code.
                if (transazioni[i].TipoTransazione == pTransazione.eTipoTransazione.sconto_su_riga &&
                    (transazioni[i - 1].TipoTransazione == pTransazione.eTipoTransazione.corpo || transazioni[i - 1].TipoTransazione == pTransazione.eTipoTransazione.peso) &&
                    transazioni[i].Numero_Scontrino == transazioni[i - 1].Numero_Scontrino)
                {
                    transazioni[i].PLU_Codice = transazioni[i - 1].PLU_Codice;
                }
			}

			for (int i = 0; i < transazioni.Length; i++)
			{
                Debug.WriteLine(string.Format("{0}/{1}", i + 1, transazioni.Length));
				pTransazione trans = transazioni[i];
                if (trans != null)
                {
                    if (s != null && s.Numero_Scontrino != trans.Numero_Scontrino)
                    {
                        s.setDataChiusura(s.Transazioni.Count > 0 ? s.Transazioni.Last().Data_Transazione : s.Data_Chiusura_Scontrino); // Prendo l'ultima data dello scontrino
                        scontrini.Add(s);
                        s = null;
                    }

                    if (s == null)
                    {
                        // A matching closed receipt is removed here and re-added at the end when
                        // it closes again.
                        int index = this.getScontrinoIndex(ref scontrini, ref trans);
                        if (index > -1)
                        {
                            s = scontrini[index];
                            scontrini.RemoveAt(index); //Riaggiungo lo scontrino alla fine dell array 
                        }
                        else
                        {
                            s = new cScontrino(trans.Operatore, trans.Numero_Scontrino, trans.Data_Transazione);
                        }
                    }

                    // AddTransazione ignores rows of type none, but such a row can still open a
                    // receipt above.
                    s.AddTransazione(trans);

                    switch (trans.TipoTransazione)
                    {
                        // A rounding after a total therefore closes the receipt a second time,
                        // after getScontrinoIndex has reopened it for that row.
                        case pTransazione.eTipoTransazione.totale:
                        case pTransazione.eTipoTransazione.sconto_su_totale:
                        case pTransazione.eTipoTransazione.arrotondamento:
                            s.setDataChiusura(trans.Data_Transazione); // Prendo l'ultima data della transazione
                            scontrini.Add(s);
                            s = null;
                            break;
                        default:
                            break;
                    }
				}
			}

            // Aggiungo anche l'ultimo scontrino rimasto senza chiusura
            if (s != null)
            {
                s.setDataChiusura(s.Transazioni.Count > 0 ? s.Transazioni.Last().Data_Transazione : s.Data_Chiusura_Scontrino); // Prendo l'ultima data dello scontrino
                scontrini.Add(s);
            }

            // Separo gli scontrini con riaperture
            splitScontrini(ref scontrini);

			return scontrini.ToArray();
		}

        /// <summary>
        /// A receipt is kept whole when it has at most one total and no reopen, or n reopens and
        /// n+1 totals. Otherwise a new piece starts wherever Linea drops below the previous row's
        /// value, except at a reopen row.
        /// </summary>
        private static void splitScontrini(ref List<cScontrino> source)
        {
            List<cScontrino> final = new List<cScontrino>();
            foreach (cScontrino sc in source)
            {
                int numRiaperture = sc.Transazioni.Count(s => s.TipoTransazione == pTransazione.eTipoTransazione.riapertura);
                int numTotali = sc.Transazioni.Count(s => s.TipoTransazione == pTransazione.eTipoTransazione.totale);

                if (numTotali > 1 && numRiaperture == 0 || (numRiaperture > 0 && numRiaperture != numTotali - 1))
                {
                    List<cScontrino> temporaryScontrini = new List<cScontrino>();
                    for (int i = 0; i < sc.Transazioni.Count; i++)
                    {
                        int baseLine = Convert.ToInt32(i > 0 ? sc.Transazioni[i - 1].Linea : "9999");
                        pTransazione trans = sc.Transazioni[i];
                        if (Convert.ToInt32(trans.Linea) < baseLine && trans.TipoTransazione != pTransazione.eTipoTransazione.riapertura || temporaryScontrini.Count == 0)
                        {
                            temporaryScontrini.Add(new cScontrino(trans.Operatore, trans.Numero_Scontrino, trans.Data_Transazione));
                        }
                        temporaryScontrini[temporaryScontrini.Count - 1].AddTransazione(trans);
                        temporaryScontrini[temporaryScontrini.Count - 1].setDataChiusura(trans.Data_Transazione);  // Prendo l'ultima data della transazione
                    }

                    for (Int32 i = 0; i < temporaryScontrini.Count; i++)
                        final.Add(temporaryScontrini[i]);
                }
                else
                {
                    final.Add(sc);
                }
            }

            // Replaces the caller's list through ref, ordered by closing date. OrderBy is stable,
            // so receipts with the same date keep their order.
            source = final.OrderBy(sc => sc.Data_Chiusura_Scontrino).ToList();
            final.Clear();
        }
	}
}
