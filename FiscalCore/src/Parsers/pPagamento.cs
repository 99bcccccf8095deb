/*
 * Parses one semicolon-separated payments log line into a timestamp, a serial field, a receipt
 * number, a list of Pagamento entries and a receipt total, plus firmware and checksum fields. The
 * constructor that takes a line resets every property through Init, stores the line, then calls
 * LoadValues. CheckErrors generates a checksum from ContentLine and compares it with both the end
 * of the line and the parsed Checksum field. It also treats a Data_Export left at
 * DateTime.MinValue as a failed parse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FiscalCore.Parsers
{
    /// <summary>
    /// Classe di parser dei log di tipo PAGAMENTI
    /// </summary>
    public class pPagamento
    {
        /// <summary>
        /// One payment entry, built from three consecutive fields of the line: index, description
        /// and amount.
        /// </summary>
        public class Pagamento
        {
            public int ID { get; set; }
            public int Indice { get; set; }
            public string Descrizione { get; set; }
            public decimal Prezzo { get; set; }

            public Pagamento()
            {
                ID = 0;
                Indice = 0;
                Descrizione = String.Empty;
                Prezzo = 0.0M;
            }

            public override string ToString()
            {
                // The amount is always shown with two decimals, e.g. Prezzo 3.5 prints as 3.50,
                // with the decimal separator taken from the current culture.
                return String.Format("{0} = {1} €", this.Descrizione, this.Prezzo.ToString("0.00"));
            }
        }

        public const char FIELD_SEPARATOR = ';';

        #region PROPERTIES
        public DateTime Data_Export { get; private set; }
        public string   Matricola { get; private set; }
        public string   Numero_Scontrino { get; private set; }
        public List<Pagamento> Pagamenti { get; private set; }
        public decimal  Totale_Scontrino { get; private set; }

        public string   FirmwareVersion { get; private set; }
        public string   Checksum { get; private set; }
        public string   ContentLine { get; private set; }
        #endregion

        #region CONSTRUCTORS
        public pPagamento()
        {
            Init();
        }

        /// <summary>
        /// Init must run before ContentLine is set, since it clears ContentLine; LoadValues then
        /// reads the stored line.
        /// </summary>
        public pPagamento(string contentLine)
        {
            Init();
            this.ContentLine = contentLine;
            LoadValues();
        }
        #endregion

        #region PRIVATE & PROTECTED METHODS
        protected virtual void Init()
        {
            this.ContentLine        = String.Empty;
            this.Data_Export        = DateTime.MinValue;
            this.Matricola          = string.Empty;
            this.Numero_Scontrino   = String.Empty;
            this.Pagamenti          = new List<Pagamento>();
            this.Totale_Scontrino   = 0.0M;

            this.FirmwareVersion    = String.Empty;
            this.Checksum           = string.Empty;
        }

        protected virtual void LoadValues()
        {
            try
            {
                var parts = ContentLine.Split(FIELD_SEPARATOR);

                // Field 0 is read as day.month.year and field 1 as hours:minutes:seconds; a
                // missing part or an impossible date throws and lands in the catch.
                Data_Export         = new DateTime(Convert.ToInt32(parts[0].Split('.')[2]), Convert.ToInt32(parts[0].Split('.')[1]), Convert.ToInt32(parts[0].Split('.')[0]), Convert.ToInt32(parts[1].Split(':')[0]), Convert.ToInt32(parts[1].Split(':')[1]), Convert.ToInt32(parts[1].Split(':')[2]));
                Matricola           = parts[2].Trim();
                Numero_Scontrino    = parts[3];
                Pagamenti           = new List<Pagamento>();
                
                #region Parsing dei pagamenti
                // Each pass consumes three fields: the two idx++ inside plus the loop increment.
                // With 13 fields, the passes read 4-6 and then 7-9; idx then reaches 10 and the
                // loop stops, leaving the last three fields for total, firmware and checksum.
                for (int idx = 4; idx < (parts.Length - 3); idx++)
                {
                    var item = new Pagamento();
                    item.Indice      = Convert.ToInt32(parts[idx++]);
                    item.Descrizione = parts[idx++].Trim();
                    item.Prezzo      = Conversion.String2Decimal(parts[idx], 2);
                    
                    Pagamenti.Add(item);
                }
                #endregion
                
                Totale_Scontrino    = Conversion.String2Decimal(parts[parts.Length - 3], 2);
                FirmwareVersion     = parts[parts.Length - 2];
                Checksum            = parts[parts.Length - 1];
            }
            catch (Exception)
            {
                // Fields assigned before the failure keep their values, including any payments
                // already added; only Data_Export is reset, which CheckErrors reports as an error.
                Debug.WriteLine("PARSER PAGAMENTO ERROR ---> " + ContentLine);
                Data_Export = DateTime.MinValue;
            }
        }

        public virtual bool CheckErrors()
        {
            var CK = FiscalCore.Checksum.GenerateChecksum(ContentLine);
            if (!ContentLine.EndsWith(CK)) return true;
            else if (this.Checksum != CK) return true;
            else if (Data_Export == DateTime.MinValue) return true;
            else return false;
        }
        #endregion
    }
}
