/*
 * Parses one semicolon-separated transaction log line into typed properties, covering rows such as
 * a weighed or fixed-price sale, a subtotal, a discount, a reopening or a rounding. The
 * constructor that takes a line calls Init, stores the line and runs LoadValues. LoadValues reads
 * fields 0 to 31 at fixed positions, then uses the field count to tell the layout without a
 * taxable amount from the one with it. Amounts use the decimal counts read from fields 4 and 5 of
 * the same line. CheckErrors compares a checksum generated from ContentLine with the line's end
 * and the parsed Checksum field; ToString renders summary rows as short banners and other rows as
 * the raw line.
 */
using System;
using System.Diagnostics;

namespace FiscalCore.Parsers
{
    /// <summary>
    /// Classe di interpretazione del log delle transazioni
    /// </summary>
    public class pTransazione
    {
        /// <summary>
        /// Tipi di operazioni contabilizzate
        /// </summary>
        public enum eTipoTransazione
        {
            /// <summary>
            /// Tipo transazione non riconosciuta
            /// </summary>
            none = -1,

            /// <summary>
            /// Operazione di pesatura a peso variabile (TIPO "PESO")
            /// </summary>
            peso = 0,

            /// <summary>
            /// Operazione a corpo (TIPO "A CORPO")
            /// </summary>
            corpo = 1,

            /// <summary>
            /// Riga di subtotale (TIPO "SUBTOTALE")
            /// </summary>
            totale = 2,

            /// <summary>
            /// Annullo dello scontrino (TIPO "ANNULLO")
            /// </summary>
            Annullo = 3,

            /// <summary>
            /// Operatore ha effettuato una riapertura dello scontrino
            /// </summary>
            riapertura = 5,

            /// <summary>
            /// Sconto su riga
            /// </summary>
            sconto_su_riga = 6,

            /// <summary>
            /// Riga contenente informazioni di tipo LOG (es. manutenzioni, reboot, ecc.)
            /// </summary>
            log = 7,

            /// <summary>
            /// Sconto a TOTALE scontrino
            /// </summary>
            sconto_su_totale = 9,
            
            /// <summary>
            /// Riga contenente informazioni arrotondamento
            /// </summary>
            arrotondamento = 99
        }

        /// <summary>
        /// Tipi di transazione correlati alla modalità di vendita
        /// </summary>
        public enum eTipoVendita
        {
            /// <summary>
            /// Vendita a transazione multipla da tasti PLU
            /// </summary>
            multitransazione = 0,

            /// <summary>
            /// Riga di vendita per etichetta libera
            /// </summary>
            etichetta = 1,

            /// <summary>
            /// Riga di vendita per prodotto singolo
            /// </summary>
            articolo_singolo = 2
        }

        /// <summary>
        /// Row kind, read from field 12 of the line.
        /// </summary>
        public enum eTipoRiga
        {
            normale = 0,
            storno  = 1
        }

        #region CONST
        public const char FIELD_SEPARATOR = ';';
        #endregion


        #region PROPERTIES
        public DateTime Data_Export { get; private set; }
        public string Matricola { get; private set; }
        public Int16 Numero_Piattaforma { get; private set; }
        public Int16 Decimali_Peso { get; private set; }
        public Int16 Decimali_Valuta { get; private set; }
        public string Decimali_Carattere { get; private set; }
        public string Valuta_Carattere { get; private set; }
        public string Dati_Negozio { get; private set; }
        public string Operatore { get; private set; }
        public string Linea { get; private set; }
        /// <summary>
        /// Unlike most properties, this has a public setter, so callers can change the type after
        /// parsing; ToString depends on it.
        /// </summary>
        public eTipoTransazione TipoTransazione { get; set; }
        public eTipoRiga        TipoRiga { get; private set; }
        public bool TrainingMode { get; private set; }
        public eTipoVendita TipoVendita { get; private set; }
        public string Numero_Cliente { get; private set; }
        public string Numero_Scontrino { get; private set; }
        /// <summary>
        /// Also publicly settable after parsing.
        /// </summary>
        public string PLU_Codice { get; set; }
        public string PLU_Descrizione1 { get; private set; }
        public string PLU_Gruppo { get; private set; }
        public decimal IVA { get; private set; }
        public decimal Peso_QTA { get; private set; }
        public decimal Prezzo { get; private set; }
        public decimal Importo { get; private set; }
        public decimal TaraKg { get; private set; }
        public string Numero_Etichetta { get; private set; }
        public string Reparto { get; private set; }
        public string Numero_Bilancia { get; private set; }
        public string Numero_Rete { get; private set; }
        public string PLU_Barcode { get; private set; }
        public DateTime Data_Transazione { get; private set; }
        public bool Riapertura { get; private set; }
        public decimal Imponibile { get; private set; }
        public string FirmwareVersion { get; private set; }
        public string Checksum { get; private set; }
        public string ContentLine { get; private set; }
        /// <summary>
        /// Has a protected setter for derived classes; Init does not reset it and LoadValues does
        /// not read it.
        /// </summary>
        public string File_Export { get; protected set; }
        #endregion

        #region CONSTRUTORS
        /// <summary>
        /// Leaves every property at its Init default; nothing is parsed.
        /// </summary>
        public pTransazione()
        {
            Init();
        }

        /// <summary>
        /// Init clears ContentLine, so the line is stored after it and before LoadValues reads it.
        /// </summary>
        public pTransazione(string contentLine)
        {
            Init();
            this.ContentLine = contentLine;
            LoadValues();
        }
        #endregion

        #region METHODS
        protected virtual void Init()
        {
            this.ContentLine        = String.Empty;
            this.Data_Export        = DateTime.MinValue;
            this.Matricola          = String.Empty;
            this.Numero_Piattaforma = 0;
            this.Decimali_Peso      = 0;
            this.Decimali_Valuta    = 0;
            this.Decimali_Carattere = String.Empty;
            this.Valuta_Carattere   = String.Empty;
            this.Dati_Negozio       = String.Empty;
            this.Operatore          = String.Empty;
            this.Linea              = String.Empty;
            this.TipoTransazione    = eTipoTransazione.none;
            this.TipoRiga           = eTipoRiga.normale;
            this.TrainingMode       = false;
            this.TipoVendita        = eTipoVendita.multitransazione;
            this.Numero_Cliente     = String.Empty;
            this.Numero_Scontrino   = String.Empty;
            this.PLU_Codice         = String.Empty;
            this.PLU_Descrizione1   = String.Empty;
            this.PLU_Gruppo         = String.Empty;
            this.IVA                = 0.0M;
            this.Peso_QTA           = 0.0M;
            this.Prezzo             = 0.0M;
            this.Importo            = 0.0M;
            this.TaraKg             = 0.0M;
            this.Numero_Etichetta   = String.Empty;
            this.Reparto            = String.Empty;
            this.Numero_Bilancia    = String.Empty;
            this.Numero_Rete        = String.Empty;
            this.PLU_Barcode        = String.Empty;
            this.Data_Transazione   = DateTime.MinValue;
            this.Riapertura         = false;
            this.Imponibile         = 0.0M;
            this.FirmwareVersion    = String.Empty;
            this.Checksum           = String.Empty;
        }

        /// <summary>
        /// A missing field raises IndexOutOfRangeException and a non-numeric value raises
        /// FormatException; the single catch below handles both.
        /// </summary>
        protected virtual void LoadValues()
        {
            try
            {
                var parts = ContentLine.Split(FIELD_SEPARATOR);

                // Fields 0 and 1 give the export date as day.month.year and the time as
                // hours:minutes:seconds; a malformed value throws into the catch.
                Data_Export             = new DateTime(Convert.ToInt32(parts[0].Split('.')[2]), Convert.ToInt32(parts[0].Split('.')[1]), Convert.ToInt32(parts[0].Split('.')[0]), Convert.ToInt32(parts[1].Split(':')[0]), Convert.ToInt32(parts[1].Split(':')[1]), Convert.ToInt32(parts[1].Split(':')[2]));
                Matricola               = parts[2].Trim();
                Numero_Piattaforma      = Convert.ToInt16(parts[3]);
                Decimali_Peso           = Convert.ToInt16(parts[4]);
                Decimali_Valuta         = Convert.ToInt16(parts[5]);
                Decimali_Carattere      = parts[6].Trim();
                Valuta_Carattere        = parts[7].Trim();
                Dati_Negozio            = parts[8];
                Operatore               = parts[9].Trim();
                Linea                   = parts[10].Trim();
                // Integers are cast to the enums without range checks, so an unlisted number
                // becomes an enum value with no name, which ToString treats like a plain sale row.
                TipoTransazione         = (eTipoTransazione)Convert.ToInt32(parts[11]);
                TipoRiga                = (eTipoRiga)Convert.ToInt32(parts[12]);
                // Only the exact text "1" enables training mode; any other value, including " 1",
                // leaves it false.
                TrainingMode            = (parts[13] == "1");
                TipoVendita             = (eTipoVendita)Convert.ToInt32(parts[14]);
                Numero_Cliente          = parts[15].Trim();
                Numero_Scontrino        = parts[16].Trim();
                PLU_Codice              = parts[17].Trim();
                PLU_Descrizione1        = parts[18].Trim();
                PLU_Gruppo              = parts[19].Trim();
                // Converted with the currency decimal count, like the price and amount below.
                IVA                     = Conversion.String2Decimal(parts[20], Decimali_Valuta);

                // il peso usa i digit per i decimali, se non è un 'a corpo'
                if (TipoTransazione == eTipoTransazione.corpo) Peso_QTA = Conversion.String2Decimal(parts[21], 0);
                else                                           Peso_QTA = Conversion.String2Decimal(parts[21], Decimali_Peso);

                Prezzo                  = Conversion.String2Decimal(parts[22], Decimali_Valuta);
                Importo                 = Conversion.String2Decimal(parts[23], Decimali_Valuta);
                // Tare always uses three fixed decimals, regardless of the decimal fields of the
                // line.
                TaraKg                  = Conversion.String2Decimal(parts[24], 3);
                Numero_Etichetta        = parts[25].Trim();
                Reparto                 = parts[26].Trim();
                Numero_Bilancia         = parts[27].Trim();
                Numero_Rete             = parts[28].Trim();
                PLU_Barcode             = parts[29].Trim();
                // Fields 30 and 31 hold the transaction date and time in the same day.month.year
                // and hours:minutes:seconds form as the export timestamp.
                Data_Transazione        = new DateTime(Convert.ToInt32(parts[30].Split('.')[2]), Convert.ToInt32(parts[30].Split('.')[1]), Convert.ToInt32(parts[30].Split('.')[0]), Convert.ToInt32(parts[31].Split(':')[0]), Convert.ToInt32(parts[31].Split(':')[1]), Convert.ToInt32(parts[31].Split(':')[2]));

                // The field count picks the layout: 34 fields means firmware at field 32 and no
                // taxable amount; 35 fields adds the taxable amount at field 32 and moves firmware
                // to field 33.
                switch (parts.Length)
                {
                    case 34:    // FIRMWARE VERSIONE vecchia
                        Imponibile          = 0.0M;
                        FirmwareVersion     = parts[32].Trim();
                        break;

                    case 35:    // FIRMWARE VERSION nuova
                        Imponibile          = Conversion.String2Decimal(parts[32], Decimali_Valuta);
                        FirmwareVersion     = parts[33].Trim();
                        break;

                    // Any other field count lets parsing continue but leaves the taxable amount at
                    // zero and the firmware empty.
                    default:
                        Imponibile          = 0.0M;
                        FirmwareVersion     = String.Empty;
                        break;
                }

                // The checksum is taken from the last field, whatever the field count.
                Checksum                = parts[parts.Length - 1];

            }
            catch (Exception)
            {
                // Fields set before the failure keep their values; Data_Transazione and
                // TipoTransazione are reset, so ToString returns the raw line.
                Debug.WriteLine("PARSER ERROR ---> " + ContentLine);
                Data_Transazione = DateTime.MinValue;
                TipoTransazione  = eTipoTransazione.none;
            }
        }

        /// <summary>
        /// Returns true for an error when the generated checksum does not end the line, when it
        /// differs from the parsed last field, or when Data_Export is still DateTime.MinValue.
        /// </summary>
        public virtual bool CheckErrors()
        {
            var CK = FiscalCore.Checksum.GenerateChecksum(ContentLine);
            if (!ContentLine.EndsWith(CK)) return true;
            else if (this.Checksum != CK) return true;
            else if (Data_Export == DateTime.MinValue) return true;
            else return false;
        }
        #endregion

        public override string ToString()
        {
            // Summary rows get a one-line banner with Importo formatted by the currency decimal
            // count and followed by the currency character; sale rows and any unlisted type return
            // ContentLine unchanged.
            switch (TipoTransazione)
            {
                case eTipoTransazione.riapertura:
                    return "--- RIAPERTURA ---";

                case eTipoTransazione.totale:
                    return String.Format("--- TOTALE {0} {1} ---", Importo.ToString(Conversion.getDecimalFormat(Decimali_Valuta)), Valuta_Carattere);

                case eTipoTransazione.sconto_su_riga:
                case eTipoTransazione.sconto_su_totale:
                    // Row discounts and total discounts share one banner.
                    return String.Format("--- SCONTO {0} {1} ---", Importo.ToString(Conversion.getDecimalFormat(Decimali_Valuta)), Valuta_Carattere);

                case eTipoTransazione.arrotondamento:
                    return String.Format("--- ARROTONDA {0} {1} ---", Importo.ToString(Conversion.getDecimalFormat(Decimali_Valuta)), Valuta_Carattere);

                case eTipoTransazione.corpo:
                case eTipoTransazione.peso:
                default:
                    return ContentLine;
            }
        }
    }
}
