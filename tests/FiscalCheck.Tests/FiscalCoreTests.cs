/*
 * Tests the parsing and arithmetic beneath the checks: the row checksum, the transaction, payment
 * and totals row parsers, and decimal conversion. They also cover how cEngines groups transactions
 * into cScontrino tickets with their totals and VAT rates, and the rules for fiscal file names.
 * Rows are built with the Rows helpers, so each case spells out only the fields it cares about.
 * ScontrinoTests parses every string to a pTransazione before grouping. Only
 * FolderScanKeepsValidNames touches the disk, in its own temporary folder, so the classes share no
 * state.
 */
using System;
using System.IO;
using System.Linq;
using FiscalCore;
using FiscalCore.Parsers;
using Xunit;

namespace FiscalCheck.Tests
{
    public class ChecksumTests
    {
        [Fact]
        public void HashFollowsTheLengthOfTheLastField()
        {
            // The same leading fields give a 40-character digest when the last field is 40 long
            // and a 64-character digest when it is 64 long.
            Assert.Equal("D1B43C9BE94ACAF635D10D88B22F1F7F6BAE5C35", Checksum.GenerateChecksum("a;b;" + new string('X', 40)));
            Assert.Equal("F9FBA39F49E89EC2E8994E0530034C36123609815DFE47676F594B82F0C90C20", Checksum.GenerateChecksum("a;b;" + new string('X', 64)));
        }
    }

    public class ParserTests
    {
        [Fact]
        public void TransactionLayoutsFollowTheFieldCount()
        {
            // vecchia leaves out the imponibile argument and reads Imponibile as 0. nuova sets it
            // to 0136 and reads it as 1.36, with two implied decimals. Both layouts pass
            // CheckErrors.
            var vecchia = new pTransazione(Rows.Transazione("0", "1", "1", "0150"));
            var nuova = new pTransazione(Rows.Transazione("0", "1", "1", "0150", imponibile: "0136"));

            Assert.Equal(new object[] { 0m, "FW1.0", false }, new object[] { vecchia.Imponibile, vecchia.FirmwareVersion, vecchia.CheckErrors() });
            Assert.Equal(new object[] { 1.36m, "FW1.0", false }, new object[] { nuova.Imponibile, nuova.FirmwareVersion, nuova.CheckErrors() });
        }

        [Fact]
        public void TransactionQuantityIsScaledOnlyByWeight()
        {
            // The type 1 row keeps its "2" as a plain 2, while the type 0 row's "0500" is read
            // with three decimals as 0.5.
            Assert.Equal(2m, new pTransazione(Rows.Transazione("1", "1", "1", "0600", peso: "2")).Peso_QTA);
            Assert.Equal(0.5m, new pTransazione(Rows.Transazione("0", "1", "1", "0150", peso: "0500")).Peso_QTA);
            // A row with only three fields yields type none instead of throwing.
            Assert.Equal(pTransazione.eTipoTransazione.none, new pTransazione("01.12.2026;08:30:00;M0001").TipoTransazione);
        }

        [Fact]
        public void TransactionTextOfSummaryRows()
        {
            // Summary rows print a banner instead of item text: type 2 as TOTALE, type 9 as SCONTO
            // with 0050 read as 0.50, and type 5 as RIAPERTURA with no amount.
            Assert.Equal("--- TOTALE 3.50 EUR ---", new pTransazione(Rows.Transazione("2", "1", "2", "0350")).ToString());
            Assert.Equal("--- SCONTO 0.50 EUR ---", new pTransazione(Rows.Transazione("9", "1", "3", "0050")).ToString());
            Assert.Equal("--- RIAPERTURA ---", new pTransazione(Rows.Transazione("5", "1", "3", "0000")).ToString());
        }

        [Fact]
        public void PaymentRowHoldsSeveralPayments()
        {
            // One row carries the main payment (index 1, 5.00) plus extra index:amount pairs, and
            // Pagamenti lists them in row order with two implied decimals.
            var p = new pPagamento(Rows.Pagamento("1", "10:00:00", "0500", "11:0400", "3:0125"));

            Assert.False(p.CheckErrors());
            Assert.Equal("1 5.00 | 11 4.00 | 3 1.25", string.Join(" | ", p.Pagamenti.Select(x => x.Indice + " " + x.Prezzo.ToString("0.00"))));
            // Rows.Sign gives this row a valid checksum, so a true result must come from its
            // content, here a day of 32.
            Assert.True(new pPagamento(Rows.Sign("32.12.2026;10:00:00;M0001;1;1;CONTANTI;0500;0500;FW1.0")).CheckErrors());
        }

        [Fact]
        public void TotalsLayoutsFollowTheRowLength()
        {
            var standard = new pTotale(Rows.Totale("A1261201.txt", "0500"));
            // This is the unsigned extended totals row, with five totals and the file name.
            string estesa = "01.12.2026;20:00:00;M0001;1;3;2;,;EUR;1;1;0500;1000;2000;3000;9000;A1261201.txt;FW1.0";
            // The pad width 5 + 197 - 65 - length makes the unsigned row 132 characters long, and
            // the assert on 197 shows that SignTotale adds 65.
            estesa = Rows.SignTotale(estesa.Replace("M0001", "M0001".PadRight(5 + 197 - 65 - estesa.Length)));
            var sweet = new pTotale(estesa);

            Assert.Equal(197, estesa.Length);
            // The standard layout reads no daily total, so Tot_Giornaliero stays 0. The
            // 197-character layout reads all five totals, and the padded Matricola comes back as
            // M0001 without its spaces.
            Assert.Equal(new object[] { 5m, 0m, 90m, "A1261201.txt" }, new object[] { standard.Tot_Parziale, standard.Tot_Giornaliero, standard.Tot_Generale, standard.Nome_File });
            Assert.Equal(new object[] { 5m, 10m, 20m, 30m, 90m, "A1261201.txt", "M0001" },
                new object[] { sweet.Tot_Parziale, sweet.Tot_Giornaliero, sweet.Tot_Mensile, sweet.Tot_Annuale, sweet.Tot_Generale, sweet.Nome_File, sweet.Matricola });
            // ToString shows the general total.
            Assert.Equal("--- TOTALE GENERALE 90.00 EUR ---", standard.ToString());
        }

        [Fact]
        public void TotalsChecksumsChain()
        {
            // CheckErrors with no argument verifies a row as the first of a chain, and with an
            // argument as following that last field. So the first row passes only on its own, and
            // the second passes only with its predecessor's field.
            string first = Rows.Totale("A1261201.txt", "0500");
            string previous = first.Split(';').Last();
            var second = new pTotale(Rows.Totale("A1261202.txt", "0600", previous));

            Assert.False(new pTotale(first).CheckErrors());
            Assert.True(new pTotale(first).CheckErrors(previous));
            Assert.False(second.CheckErrors(previous));
            Assert.True(second.CheckErrors());
        }
    }

    public class ScontrinoTests
    {
        private static pTransazione[] Transazioni(params string[] rows)
        {
            return rows.Select(r => new pTransazione(r)).ToArray();
        }

        private static cScontrino[] Scontrini(params string[] rows)
        {
            pTransazione[] transazioni = Transazioni(rows);
            // getScontrini takes the array by ref and can reclassify its rows, which
            // DiscountRowsAreReclassified asserts.
            return new cEngines().getScontrini(ref transazioni);
        }

        [Fact]
        public void DiscountRowsAreReclassified()
        {
            // The type 6 row with an empty PLU takes code 100 from the item before it. The
            // trailing 0002 type 6 row after the total becomes a rounding row, so the ticket
            // totals 4.50 - 0.02 = 4.48.
            pTransazione[] transazioni = Transazioni(
                Rows.Transazione("0", "1", "1", "0500", "08:30:00", plu: "100"),
                Rows.Transazione("6", "1", "2", "0050", "08:30:05", plu: ""),
                Rows.Transazione("2", "1", "3", "0450", "08:30:10"),
                Rows.Transazione("6", "1", "4", "0002", "08:30:15"));

            cScontrino[] scontrini = new cEngines().getScontrini(ref transazioni);

            Assert.Equal("100", transazioni[1].PLU_Codice);
            Assert.Equal(pTransazione.eTipoTransazione.arrotondamento, transazioni[3].TipoTransazione);
            Assert.Single(scontrini);
            Assert.Equal(4.48m, scontrini[0].getTotale());
        }

        [Fact]
        public void SecondTotalSplitsTheTicketUnlessReopened()
        {
            // In senza, ticket 1's line numbers restart after a total, giving two tickets of 5 and
            // 3; the second ticket's VAT rate holds only its own 3.00. In riaperto, a type 5 row
            // after the first total keeps a single ticket, whose 8.00 total covers both sales.
            cScontrino[] senza = Scontrini(
                Rows.Transazione("0", "1", "1", "0500", "08:30:00"),
                Rows.Transazione("2", "1", "2", "0500", "08:30:10"),
                Rows.Transazione("0", "1", "1", "0300", "08:31:00"),
                Rows.Transazione("2", "1", "2", "0300", "08:31:10"));
            cScontrino[] riaperto = Scontrini(
                Rows.Transazione("0", "1", "1", "0500", "08:30:00"),
                Rows.Transazione("2", "1", "2", "0500", "08:30:10"),
                Rows.Transazione("5", "1", "3", "0000", "08:30:20"),
                Rows.Transazione("0", "1", "4", "0300", "08:31:00"),
                Rows.Transazione("2", "1", "5", "0800", "08:31:10"));

            Assert.Equal(new[] { 5m, 3m }, senza.Select(s => s.getTotale()));
            Assert.Equal(3m, senza[1].Aliquote_IVA[0].Total);
            Assert.Single(riaperto);
            Assert.Equal(8m, riaperto[0].getTotale());
        }

        [Fact]
        public void TicketsWithoutTotalKeepTheirRowsAndLastDate()
        {
            // Tickets split by ticket number even with no total row. Each keeps all its rows and
            // closes at the time of its last row: ticket 1 at 08:30:30 with two rows, ticket 3 at
            // 10:00:00 with one.
            cScontrino[] scontrini = Scontrini(
                Rows.Transazione("0", "1", "1", "0500", "08:30:00"),
                Rows.Transazione("0", "1", "2", "0300", "08:30:30"),
                Rows.Transazione("0", "2", "1", "0200", "09:00:00"),
                Rows.Transazione("2", "2", "2", "0200", "09:00:10"),
                Rows.Transazione("0", "3", "1", "0400", "10:00:00"));

            Assert.Equal(new[] { "1 08:30:30 2", "2 09:00:10 2", "3 10:00:00 1" },
                scontrini.Select(s => s.Numero_Scontrino + " " + s.Data_Chiusura_Scontrino.ToString("HH:mm:ss") + " " + s.Transazioni.Count));
        }

        [Fact]
        public void CloneKeepsItsOwnRows()
        {
            var scontrino = new cScontrino("OP1", "1", DateTime.MinValue);
            scontrino.AddTransazione(Rows.Transazione("0", "1", "1", "0500", "08:30:00"));

            // Adding a row to the clone must leave the original's list unchanged, so the clone
            // holds its own list.
            scontrino.Clone().AddTransazione(Rows.Transazione("2", "1", "2", "0500", "08:30:10"));

            Assert.Single(scontrino.Transazioni);
        }

        [Fact]
        public void TotalLessDiscountAndRounding()
        {
            var scontrino = new cScontrino("OP1", "1", DateTime.MinValue);
            // The 10.00 item, less the type 9 discount of 1.00 and the type 99 rounding of 0.02,
            // gives 8.98, while the 10.00 total row still balances against the item.
            scontrino.AddTransazione(Rows.Transazione("0", "1", "1", "1000", "08:30:00"));
            scontrino.AddTransazione(Rows.Transazione("2", "1", "2", "1000", "08:30:10"));
            scontrino.AddTransazione(Rows.Transazione("9", "1", "3", "0100", "08:30:20"));
            scontrino.AddTransazione(Rows.Transazione("99", "1", "4", "0002", "08:30:30"));

            Assert.Equal(8.98m, scontrino.getTotale());
            Assert.False(scontrino.CheckTransazioniError());

            var sbagliato = new cScontrino("OP1", "2", DateTime.MinValue);
            sbagliato.AddTransazione(Rows.Transazione("0", "2", "1", "0500", "08:40:00"));
            // A 6.00 total over a 5.00 sale makes CheckTransazioniError return true.
            sbagliato.AddTransazione(Rows.Transazione("2", "2", "2", "0600", "08:40:10"));
            Assert.True(sbagliato.CheckTransazioniError());
        }

        [Fact]
        public void VatRatesTotalTheirRowsLessLineDiscounts()
        {
            var scontrino = new cScontrino("OP1", "1", DateTime.MinValue);
            // The 10% rate holds 5.00 less the 0.50 line discount passed with iva 0, so 4.50, with
            // a taxable part of 4.50 / 1.10 ≈ 4.09. The 4% rate holds 2.00, and a 0.00% entry with
            // nothing in it also appears.
            scontrino.AddTransazione(Rows.Transazione("0", "1", "1", "0500", "08:30:00", iva: "1000"));
            scontrino.AddTransazione(Rows.Transazione("6", "1", "2", "0050", "08:30:05", iva: "0"));
            scontrino.AddTransazione(Rows.Transazione("1", "1", "3", "0200", "08:30:10", iva: "0400"));
            scontrino.AddTransazione(Rows.Transazione("2", "1", "4", "0650", "08:30:20", iva: "0"));

            Assert.Equal("10.00%=4.50 4.00%=2.00 0.00%=0.00",
                string.Join(" ", scontrino.Aliquote_IVA.Select(a => a.ToString() + "=" + a.Total.ToString("0.00"))));
            Assert.Equal(4.09m, Math.Round(scontrino.Aliquote_IVA[0].Imponibile, 2));

            var sconto = new cScontrino("OP1", "2", DateTime.MinValue);
            // A discount row on its own gives a 10.00% rate totalling -0.50, so the line discount
            // is kept even with no item before it.
            sconto.AddTransazione(Rows.Transazione("6", "2", "1", "0050", "08:40:00"));
            Assert.Equal("10.00%=-0.50", sconto.Aliquote_IVA[0].ToString() + "=" + sconto.Aliquote_IVA[0].Total.ToString("0.00"));
        }
    }

    public class FiscalityFilesTests
    {
        [Fact]
        public void FileNamesAreChecked()
        {
            var files = new cFiscalityFiles();

            // A name with seven digits fails, and so does SV261301.pay; progress.tot passes in
            // lower case.
            Assert.True(files.isValidFilename("SV261201.txt"));
            Assert.False(files.isValidFilename("SV2612011.txt"));
            Assert.False(files.isValidFilename("SV261301.pay"));
            Assert.True(files.isValidFilename("progress.tot"));
        }

        [Fact]
        public void FolderScanKeepsValidNames()
        {
            // The folder is a new GUID under the temp path, so runs never share files. Of the six
            // names only three valid ones come back, in the asserted order.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string name in new[] { "SV261201.txt", "SV261201.pay", "progress.tot", "notes.txt", "SV261301.txt", "SV261201.csv" })
                File.WriteAllText(Path.Combine(folder, name), "");

            string[] found = new cFiscalityFiles().getFiscalFilesFromNames(folder).Select(Path.GetFileName).ToArray();

            Assert.Equal(new[] { "SV261201.txt", "SV261201.pay", "progress.tot" }, found);
            Directory.Delete(folder, true);
        }
    }

    public class ConversionTests
    {
        [Fact]
        public void StringsBecomeDecimals()
        {
            // For digit-only input, the second argument is the number of implied decimals, so 1250
            // with 2 gives 12.50. "00-150" keeps its sign as -1.50, "12.5" is read as 12.5 despite
            // the count of 3, and non-numeric text gives 0.
            Assert.Equal(12.5m, Conversion.String2Decimal("1250", 2));
            Assert.Equal(-1.5m, Conversion.String2Decimal("00-150", 2));
            Assert.Equal(12.5m, Conversion.String2Decimal("12.5", 3));
            Assert.Equal(0m, Conversion.String2Decimal("ABC", 2));
        }
    }
}
