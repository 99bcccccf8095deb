using System;
using FiscalCore;

namespace FiscalCheck.Tests
{
    /// <summary>
    /// Builds signed export rows of day 01.12.2026 for the tests.
    /// </summary>
    public static class Rows
    {
        /// <summary>
        /// Appends the row's SHA1 checksum field.
        /// </summary>
        public static string Sign(string prefix)
        {
            return prefix + ";" + Checksum.GenerateChecksum(prefix + ";" + new string('0', 40));
        }

        /// <summary>
        /// Appends the totals row's SHA256 checksum field, chained to the previous row's checksum.
        /// </summary>
        public static string SignTotale(string prefix, string beforeChecksum = "")
        {
            string before = beforeChecksum == "" ? new string('0', 64) : beforeChecksum;
            string checksum = Checksum.GenerateChecksum(before + prefix + ";" + new string('0', 64));
            return prefix + ";" + checksum;
        }

        /// <summary>
        /// A 34-field transaction row (35 fields when imponibile is given).
        /// </summary>
        public static string Transazione(string tipo, string scontrino, string linea, string importo, string ora = "08:30:00",
            string iva = "1000", string peso = "0500", string plu = "100", string imponibile = null)
        {
            string[] fields = {
                "01.12.2026", ora, "M0001", "1", "3", "2", ",", "EUR", "NEGOZIO", "OP1", linea, tipo, "0", "0", "0", "0",
                scontrino, plu, "ARTICOLO", "REP", iva, peso, "0300", importo, "0", "1", "1", "1", "1", "", "01.12.2026", ora };
            string row = string.Join(";", fields);
            if (imponibile != null) row += ";" + imponibile;
            return Sign(row + ";FW1.0");
        }

        /// <summary>
        /// A payment row with one payment triple per amount, numbered from index 1 unless given as "index:amount".
        /// </summary>
        public static string Pagamento(string scontrino, string ora, params string[] importi)
        {
            string row = "01.12.2026;" + ora + ";M0001;" + scontrino;
            for (int i = 0; i < importi.Length; i++)
            {
                string[] item = importi[i].Contains(":") ? importi[i].Split(':') : new[] { (i + 1).ToString(), importi[i] };
                row += ";" + item[0] + ";PAGAMENTO;" + item[1];
            }
            return Sign(row + ";0000;FW1.0");
        }

        /// <summary>
        /// A standard totals row for a transactions file.
        /// </summary>
        public static string Totale(string file, string parziale, string beforeChecksum = "")
        {
            return SignTotale("01.12.2026;20:00:00;M0001;1;3;2;,;EUR;1;1;" + parziale + ";9000;" + file + ";FW1.0", beforeChecksum);
        }
    }
}
