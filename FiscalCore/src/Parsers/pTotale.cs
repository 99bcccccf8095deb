/*
 * Parses one semicolon-separated totals log line into date, serial, platform and decimal-place
 * settings, scale and network numbers, and running totals, plus file name, firmware and checksum.
 * The constructor that takes a line calls Init, stores the line and runs LoadValues, which picks
 * the extended or standard field layout by the line's character length. Currency amounts are
 * converted with the decimal count read from field 5 of the same line. CheckErrors generates a
 * checksum over an optional prefix plus ContentLine and compares it with the line's end and the
 * parsed Checksum field. A Data_Export left at DateTime.MinValue marks a failed parse.
 */
using System;
using System.Diagnostics;

namespace FiscalCore.Parsers
{
    /// <summary>
    /// Classe di interpretazione del log dei Totali
    /// </summary>
    public class pTotale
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
            sconto_su_totale = 9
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

        public enum eTipoRiga
        {
            normale = 0,
            storno  = 1
        }

        #region CONST
        /// <summary>
        /// Separator used to split the line; the date and time fields inside it are further split
        /// on '.' and ':'.
        /// </summary>
        public const char FIELD_SEPARATOR = ';';
        #endregion


        #region PROPERTIES
        public DateTime Data_Export { get; private set; }
        public string   Matricola { get; private set; }
        /// <summary>
        /// Field 3 is converted with Convert.ToInt16, so a value outside the Int16 range throws and
        /// ends the whole parse in the catch.
        /// </summary>
        public Int16    Numero_Piattaforma { get; private set; }
        public Int16    Decimali_Peso { get; private set; }
        public Int16    Decimali_Valuta { get; private set; }
        public string   Decimali_Carattere { get; private set; }
        public string   Valuta_Carattere { get; private set; }
        public string   Numero_Bilancia { get; private set; }
        public string   Numero_Rete { get; private set; }
        public decimal  Tot_Parziale { get; private set; }
        public decimal  Tot_Giornaliero { get; private set; }
        public decimal  Tot_Mensile { get; private set; }
        public decimal  Tot_Annuale { get; private set; }
        public decimal  Tot_Generale { get; private set; }

        public string   Nome_File { get; private set; }
        public string   FirmwareVersion { get; private set; }
        public string   Checksum { get; private set; }
        public string   ContentLine { get; private set; }
        #endregion

        #region CONSTRUTOR
        public pTotale()
        {
            Init();
        }

        /// <summary>
        /// Init clears ContentLine, so the line must be stored after it and before LoadValues reads
        /// it.
        /// </summary>
        public pTotale(string contentLine)
        {
            Init();
            this.ContentLine = contentLine;
            LoadValues();
        }
        #endregion

        #region METHODS
        protected virtual void Init()
        {
            this.ContentLine         = String.Empty;
            this.Data_Export         = DateTime.MinValue;
            this.Matricola           = String.Empty;
            this.Numero_Piattaforma  = 0;
            this.Decimali_Peso       = 0;
            this.Decimali_Valuta     = 0;
            this.Decimali_Carattere  = String.Empty;
            this.Valuta_Carattere    = String.Empty;
            this.Numero_Bilancia     = String.Empty;
            this.Numero_Rete         = String.Empty;
            this.Tot_Parziale        = 0.0M;
            this.Tot_Giornaliero     = 0.0M;
            this.Tot_Mensile         = 0.0M;
            this.Tot_Annuale         = 0.0M;
            this.Tot_Generale        = 0.0M;
            this.Nome_File           = String.Empty;
            this.FirmwareVersion     = String.Empty;
            this.Checksum            = String.Empty;
        }

        protected virtual void LoadValues()
        {
            try
            {
                // Analizzo elementi NORMALI o SWEET
                switch (ContentLine.Length)
                {
                    // Only an exact length of 197 characters selects the extended layout with
                    // daily, monthly and annual totals.
                    case 197:   // TOTALI SWEET
                        ParseString_TOTALI_Estesi(ContentLine);
                        break;

                    // Any length other than 197, not just 164, falls through to the standard
                    // layout, so a line of unexpected length is still read with the standard field
                    // positions.
                    case 164:   // TOTALI NORMALI
                    default:
                        ParseString_TOTALI_Standard(ContentLine);
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception from either parser lands here; fields set before the failure stay,
                // and Data_Export is reset so CheckErrors reports the line.
                Debug.WriteLine("PARSER ERROR ---> " + ContentLine);
                Data_Export = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Standard layout: fields 10 and 11 are the partial and general totals and field 12 is the
        /// file name. The daily, monthly and annual totals have no field here and are set to zero.
        /// Firmware and checksum come from the last two fields, whatever the field count.
        /// </summary>
        private void ParseString_TOTALI_Standard(string line)
        {
            string[] parts        = line.Split(FIELD_SEPARATOR);

            Data_Export           = new DateTime(Convert.ToInt32(parts[0].Split('.')[2]), Convert.ToInt32(parts[0].Split('.')[1]), Convert.ToInt32(parts[0].Split('.')[0]), Convert.ToInt32(parts[1].Split(':')[0]), Convert.ToInt32(parts[1].Split(':')[1]), Convert.ToInt32(parts[1].Split(':')[2]));
            Matricola             = parts[2].Trim();
            Numero_Piattaforma    = Convert.ToInt16(parts[3]);
            Decimali_Peso         = Convert.ToInt16(parts[4]);
            // Decimali_Valuta must be assigned before the amount conversions below, which take it
            // as their decimal count.
            Decimali_Valuta       = Convert.ToInt16(parts[5]);
            Decimali_Carattere    = parts[6].Trim();
            Valuta_Carattere      = parts[7].Trim();
            Numero_Bilancia       = parts[8].Trim();
            Numero_Rete           = parts[9].Trim();
            Tot_Parziale          = Conversion.String2Decimal(parts[10], Decimali_Valuta);
            Tot_Giornaliero       = 0.0M;
            Tot_Mensile           = 0.0M;
            Tot_Annuale           = 0.0M;
            Tot_Generale          = Conversion.String2Decimal(parts[11], Decimali_Valuta);
            Nome_File             = parts[12].Trim();
            FirmwareVersion       = parts[parts.Length - 2];
            Checksum              = parts[parts.Length - 1];
        }

        /// <summary>
        /// Extended layout: fields 10 to 14 hold the partial, daily, monthly, annual and general
        /// totals, all converted with Decimali_Valuta, and field 15 holds the file name.
        /// </summary>
        private void ParseString_TOTALI_Estesi(string line)
        {
            string[] parts        = line.Split(FIELD_SEPARATOR);

            Data_Export           = new DateTime(Convert.ToInt32(parts[0].Split('.')[2]), Convert.ToInt32(parts[0].Split('.')[1]), Convert.ToInt32(parts[0].Split('.')[0]), Convert.ToInt32(parts[1].Split(':')[0]), Convert.ToInt32(parts[1].Split(':')[1]), Convert.ToInt32(parts[1].Split(':')[2]));
            Matricola             = parts[2].Trim();
            Numero_Piattaforma    = Convert.ToInt16(parts[3]);
            Decimali_Peso         = Convert.ToInt16(parts[4]);
            Decimali_Valuta       = Convert.ToInt16(parts[5]);
            Decimali_Carattere    = parts[6].Trim();
            Valuta_Carattere      = parts[7].Trim();
            Numero_Bilancia       = parts[8].Trim();
            Numero_Rete           = parts[9].Trim();
            Tot_Parziale          = Conversion.String2Decimal(parts[10], Decimali_Valuta);
            Tot_Giornaliero       = Conversion.String2Decimal(parts[11], Decimali_Valuta);
            Tot_Mensile           = Conversion.String2Decimal(parts[12], Decimali_Valuta);
            Tot_Annuale           = Conversion.String2Decimal(parts[13], Decimali_Valuta);
            Tot_Generale          = Conversion.String2Decimal(parts[14], Decimali_Valuta);
            Nome_File             = parts[15].Trim();

            FirmwareVersion       = parts[parts.Length - 2];
            Checksum              = parts[parts.Length - 1];
        }

        /// <summary>
        /// Returns true when the line is not valid. An empty or omitted prefix is replaced by 64
        /// '0' characters. The prefix is joined in front of ContentLine before the checksum is
        /// generated, so the same line yields a different value for each prefix passed.
        /// </summary>
        public virtual bool CheckErrors(string beforeChecksum = "")
        {
            if (beforeChecksum == "") beforeChecksum = String.Empty.PadRight(64, '0');
            var CK = FiscalCore.Checksum.GenerateChecksum(beforeChecksum + ContentLine);

            // Three checks in order: the line must end with the generated value, the parsed last
            // field must equal it, and the date must have parsed.
            if (!ContentLine.EndsWith(CK)) return true;
            else if (this.Checksum != CK) return true;
            else if (Data_Export == DateTime.MinValue) return true;
            else return false;
        }
        #endregion

        public override string ToString()
        {
            // Formats the general total with the format returned for the currency decimal count,
            // followed by the currency character field.
            return String.Format("--- TOTALE GENERALE {0} {1} ---", Tot_Generale.ToString(Conversion.getDecimalFormat(Decimali_Valuta)), Valuta_Carattere);
        }
    }
}
