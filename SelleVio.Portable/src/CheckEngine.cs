/*
 * Validates fiscal export files row by row, stores per-file totals in the shared HistoryData list,
 * and then cross-checks those totals against each other. The per-file methods parse rows with
 * FiscalCore parsers. Each checksum or parse failure adds a message with its 1-based line number
 * to the caller's error list. A console progress bar at column 4 is redrawn for each row.
 * Check_All_Data reads only HistoryData, so its results are meaningful only after the transaction,
 * payment and totals files have been checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using FiscalCore;
using FiscalCore.Parsers;
using System.Diagnostics;

namespace SelleVio.Portable
{
    public class CheckEngine
    {
        #region [.     Properties     .]
        /// <summary>
        /// Shared by every check method and every file; entries accumulate and nothing in this
        /// class removes them. Transaction and payment totals are stored under the file name and
        /// progressive totals under a "PROGRESS##" prefix, which is how Check_All_Data tells them
        /// apart.
        /// </summary>
        public static List<HistoryResult> HistoryData = new List<HistoryResult>();
        #endregion

        #region [.     Static members    .]
        /// <summary>
        /// Sums the receipts of a transaction file under the file's name. Rows with a bad checksum
        /// are still kept for the total; only unparsable rows are dropped.
        /// </summary>
        public static void Check_File_Transazioni(string file, ref string[] rows, ref List<string> errors)
        {
            pTransazione[] MyList = new pTransazione[0];
            for (int i = 0; i < rows.Length; i++)
            {
                Console.CursorLeft = 4;
                Program.DrawProgressBar(i + 1, rows.Length, Program.BACKGROUND_CONSOLE_COLOR, ConsoleColor.Yellow, true);

                pTransazione p = new pTransazione(rows[i]);

                // A row that failed to parse has no row type and no transaction date.
                if (p.TipoTransazione != FiscalCore.Parsers.pTransazione.eTipoTransazione.none || p.Data_Transazione != DateTime.MinValue)
                {
                    if (p.CheckErrors())
                    {
                        string message = string.Format("Line {0} - Wrong checksum...", i + 1);
                        errors.Add(message);
                    }

                    // A cancellation row removes every earlier kept row with the same ticket
                    // number and is not kept itself; later rows with that ticket number are kept
                    // again.
                    if (p.TipoTransazione != FiscalCore.Parsers.pTransazione.eTipoTransazione.Annullo)
                    {
                        Array.Resize(ref MyList, MyList.Length + 1);
                        MyList[MyList.Length - 1] = p;
                    }
                    else
                    {                        
                        MyList = MyList.Where(r => r.Numero_Scontrino != p.Numero_Scontrino).ToArray();
                    }
                }
                else
                {
                    string message = string.Format("Line {0} - Impossible to parse row...", i + 1);
                    errors.Add(message);
                }

                System.Threading.Thread.Sleep(Program.DISPLAY_DELAY);
            }

            // Receipts are built only from the kept rows, after all cancellations have been
            // applied.
            cScontrino[] scontrini = new cEngines().getScontrini(ref MyList);

            decimal Total = 0;
            foreach (var scontrino in scontrini)
            {
                // A receipt with errors is reported and left out of the total; the check goes on
                // with the next receipt.
                if (scontrino.CheckTransazioniError())
                {
                    string message = string.Format(
                        "Ticket '{0}' in date '{1}' contains errors...    OP:{2}  NET:{3}"
                        , scontrino.Numero_Scontrino
                        , scontrino.Data_Chiusura_Scontrino.ToString("yyyy-MM-dd HH:mm")
                        , scontrino.Operatore
                        , scontrino.Numero_Rete);
                    errors.Add(message);
                }
                else
                {
                    Total += scontrino.getTotale();
                }
            }


            // A file whose receipts sum to zero or less gets no history entry, so Check_All_Data
            // never looks for its payment or progressive total.
            if (Total > 0)
            {
                HistoryData.Add(new HistoryResult(file, Total));
            }
        }


        /// <summary>
        /// Works on payment rows that are already parsed, possibly from several files. The total is
        /// never reset, so each row's entry holds the running sum up to that row: a.pay worth 10
        /// then b.pay worth 5 give entries a.pay 10 and b.pay 15. A row with a bad checksum still
        /// gets an entry with the unchanged sum.
        /// </summary>
        public static void Check_NewFile_Pagamenti(List<pPagamentoExtended> MyList, ref List<string> errors)
        {
            decimal tot = 0;
            for (int i = 0; i < MyList.Count; i++)
            {
                Console.CursorLeft = 4;
                Program.DrawProgressBar(i + 1, MyList.Count, Program.BACKGROUND_CONSOLE_COLOR, ConsoleColor.Yellow, true);

                pPagamento p = MyList[i];

                //Verifico la checksum della riga
                if (!p.CheckErrors()) //se e' corretta
                {
                    //Itero tra tutti i pagamenti per sommare il totale
                    foreach (pPagamento.Pagamento pagamento in p.Pagamenti)
                    {
                        if (pagamento.Indice != 11) //Verifico se non è un buono pasto
                        {
                            tot += pagamento.Prezzo;
                        }
                    }
                }
                else
                {
                    string message = string.Format("Line {0} - Wrong checksum...", i + 1);
                    errors.Add(message);
                }

                System.Threading.Thread.Sleep(Program.DISPLAY_DELAY);
                HistoryData.Add(new HistoryResult(MyList[i].FileName, tot));

            }
        }



        /// <summary>
        /// Keeps one row per ticket and stores the sum of their payments as a single entry for the
        /// file, even when that sum is zero.
        /// </summary>
        public static void Check_File_Pagamenti(string file, ref string[] rows, ref List<string> errors)
        {
            decimal tot = 0;
            List<pPagamento> list = new List<pPagamento>();
            for (int i = 0; i < rows.Length; i++) list.Add(new pPagamento(rows[i]));

            // For a ticket on several rows only the latest Data_Export counts: rows for ticket 12
            // exported at 10:00 and 11:30 leave only the 11:30 row. On equal dates the earlier row
            // wins, because the sort is stable. Groups keep the order in which each ticket first
            // appears.
            var MyList = list.GroupBy(c => c.Numero_Scontrino).Select(u => u.OrderByDescending(c => c.Data_Export).FirstOrDefault()).ToList();

            for (int i = 0; i < MyList.Count; i++)
            {
                Console.CursorLeft = 4;
                Program.DrawProgressBar(i + 1, MyList.Count, Program.BACKGROUND_CONSOLE_COLOR, ConsoleColor.Yellow, true);

                pPagamento p = MyList[i];

                //Verifico la checksum della riga
                if (!p.CheckErrors()) //se e' corretta
                {
                    //Itero tra tutti i pagamenti per sommare il totale
                    foreach (pPagamento.Pagamento pagamento in p.Pagamenti)
                    {
                        if (pagamento.Indice != 11) //Verifico se non è un buono pasto
                        {
                            tot += pagamento.Prezzo;
                        }
                    }
                }
                else
                {
                    // The row's own line in the file, not its place among the deduplicated tickets.
                    string message = string.Format("Line {0} - Wrong checksum...", list.IndexOf(p) + 1);
                    errors.Add(message);
                }

                System.Threading.Thread.Sleep(Program.DISPLAY_DELAY);
            }


            HistoryData.Add(new HistoryResult(file, tot));

        }






        /// <summary>
        /// Rows are chained: each row's checksum is validated against the previous row's checksum,
        /// starting from an empty string for the first row.
        /// </summary>
        public static void Check_File_Totali(ref string[] rows, ref List<string> errors)
        {
            string prevChecksum = string.Empty;
            for (int i = 0; i < rows.Length; i++)
            {
                Console.CursorLeft = 4;
                Program.DrawProgressBar(i + 1, rows.Length, Program.BACKGROUND_CONSOLE_COLOR, ConsoleColor.Yellow, true);

                pTotale p = new pTotale(rows[i]);
                if (!p.CheckErrors(prevChecksum))
                {
                    // Only rows that pass are recorded.
                    HistoryData.Add(new HistoryResult("PROGRESS##" + p.Nome_File, p.Tot_Parziale));
                }
                else
                {
                    string message = string.Format("Line {0} - Wrong checksum...", i + 1);
                    errors.Add(message);
                }


                // Updated even after a failed row, so the next row is checked against the failed
                // row's checksum.
                prevChecksum = p.Checksum;

                System.Threading.Thread.Sleep(Program.DISPLAY_DELAY);
            }
        }



        /// <summary>
        /// Metodo per verificare l'integrità dei dati importati
        /// </summary>
        public static void Check_All_Data(ref List<string> errors)
        {
            // Picks entries whose name ends in .txt, ignoring case, and skips progressive entries;
            // that PROGRESS test is case-sensitive. The query is lazy and is re-run by each Count
            // and ElementAt call, which gives the same sequence only because HistoryData does not
            // change inside the loop.
            var fileRows = HistoryData.Where<HistoryResult>(h => h.Filename.ToLower().EndsWith(".txt") && !h.Filename.Contains("PROGRESS"));

            for (int i = 0; i < fileRows.Count(); i++)
            {
                var prgtxt = fileRows.ElementAt(i);

                Console.CursorLeft = 4;
                Program.DrawProgressBar(i + 1, fileRows.Count(), Program.BACKGROUND_CONSOLE_COLOR, ConsoleColor.Yellow, true);

                //Cerco il file dei pagamenti corrispondente
                string filePay = Path.GetFileNameWithoutExtension(prgtxt.Filename) + ".pay";
                //verifico il totale del file dei progressivi
                string fileTot = "PROGRESS##" + Path.GetFileNameWithoutExtension(prgtxt.Filename) + ".txt";


                // For sales01.txt this looks for sales01.pay and PROGRESS##sales01.txt, ignoring
                // case. A payment entry only has to exist; its totals go to debug output and are
                // not compared.
                var pays = HistoryData.Where<HistoryResult>(h => h.Filename.ToLower() == filePay.ToLower());
                if (pays.Count() > 0)
                {
                    Debug.WriteLine(string.Format("Totale Pay :{0}   Totale Scontrino:{1}", pays.First().Total, prgtxt.Total));
                    Debug.WriteLine(string.Format("Totale Pay :{0}   Totale Scontrino:{1}", pays.Last().Total, prgtxt.Total));
                }
                else
                {
                    errors.Add(String.Format("Missing file {0} ...", filePay));
                }

                //verifico il totale del file dati
                var progr = HistoryData.Where<HistoryResult>(h => h.Filename.ToLower() == fileTot.ToLower());
                if (progr.Count() > 0)
                {
                    Debug.WriteLine(string.Format("Totale :{0}   Totale Scontrino:{1}", progr.First().Total, prgtxt.Total));
                    // Uses the first matching progressive entry and requires an exact decimal
                    // match.
                    if (progr.First().Total != prgtxt.Total)
                    {
                        errors.Add(String.Format("Incorrect file total {0} into {1} ...", prgtxt.Filename, "PROGRESS.TOT"));
                    }
                }
                else
                {
                    errors.Add(String.Format("Missing file row {0} into 'PROGRESS.TOT' ...", prgtxt.Filename));
                }


                System.Threading.Thread.Sleep(Program.DISPLAY_DELAY);

            }
        }
        #endregion
    }
}
