/*
 * Drives the CheckEngine checks on rows built in memory and asserts two things: the error texts,
 * and what the checks leave in the shared static HistoryData. Each helper passes the rows and a
 * fresh error list by ref to one engine entry point. History joins the recorded results with " |
 * ", so one string comparison covers both their order and their amounts. Check_All_Data is instead
 * fed history entries added by hand, so its rules across files are tested on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FiscalCore.Parsers;
using SelleVio.Portable;
using Xunit;

namespace FiscalCheck.Tests
{
    /// <summary>
    /// Every case that touches the static CheckEngine.HistoryData, which each case clears first.
    /// </summary>
    public class CheckEngineTests
    {
        public CheckEngineTests()
        {
            // xUnit builds a new instance for every case, so clearing here means no case sees
            // totals recorded by an earlier one.
            CheckEngine.HistoryData.Clear();
        }

        private static List<string> Transazioni(params string[] rows)
        {
            var errors = new List<string>();
            // The file name passed here is the name the history entry is recorded under, as the
            // asserts on History show.
            CheckEngine.Check_File_Transazioni("A1261201.txt", ref rows, ref errors);
            return errors;
        }

        private static List<string> Pagamenti(params string[] rows)
        {
            var errors = new List<string>();
            CheckEngine.Check_File_Pagamenti("A1261201.pay", ref rows, ref errors);
            return errors;
        }

        private static string History()
        {
            // Each entry prints as "name ---> amount", and an empty history gives an empty string.
            return string.Join(" | ", CheckEngine.HistoryData.Select(h => h.ToString()));
        }

        [Fact]
        public void AnnulloRemovesTheTicketRowsKeptSoFar()
        {
            // Ticket 1 totals 5.00 and ticket 3 totals 2.00. Ticket 2 has a type 3 row after its
            // total, so it is dropped without an error and the recorded sum is 7.00.
            var errors = Transazioni(
                Rows.Transazione("0", "1", "1", "0500", "08:30:00"),
                Rows.Transazione("2", "1", "2", "0500", "08:30:10"),
                Rows.Transazione("0", "2", "1", "0300", "08:40:00"),
                Rows.Transazione("2", "2", "2", "0300", "08:40:10"),
                Rows.Transazione("3", "2", "3", "0300", "08:40:20"),
                Rows.Transazione("1", "3", "1", "0200", "08:50:00"),
                Rows.Transazione("2", "3", "2", "0200", "08:50:10"));

            Assert.Empty(errors);
            Assert.Equal("A1261201.txt ---> 7.00", History());
        }

        [Fact]
        public void UnbalancedTicketIsReportedAndLeftOut()
        {
            // Ticket 1 sells 5.00 but its total row says 6.00, so it is reported with its number,
            // time and operator and left out; only ticket 2's 3.00 is recorded.
            var errors = Transazioni(
                Rows.Transazione("0", "1", "1", "0500", "08:30:00"),
                Rows.Transazione("2", "1", "2", "0600", "08:30:10"),
                Rows.Transazione("0", "2", "1", "0300", "08:40:00"),
                Rows.Transazione("2", "2", "2", "0300", "08:40:10"));

            Assert.Equal(new[] { "Ticket '1' in date '2026-12-01 08:30' contains errors...    OP:OP1  NET:1" }, errors);
            Assert.Equal("A1261201.txt ---> 3.00", History());
        }

        [Fact]
        public void UnparsableRowIsReportedAndNotKept()
        {
            // The row of type X is reported by its one-based line number and skipped, while rows 1
            // and 3 still form a balanced 5.00 ticket.
            var errors = Transazioni(
                Rows.Transazione("0", "1", "1", "0500", "08:30:00"),
                Rows.Transazione("X", "1", "2", "0000", "08:30:05"),
                Rows.Transazione("2", "1", "3", "0500", "08:30:10"));

            Assert.Equal(new[] { "Line 2 - Impossible to parse row..." }, errors);
            Assert.Equal("A1261201.txt ---> 5.00", History());
        }

        [Fact]
        public void PaymentsCountTheLatestExportAndLeaveOutMealVouchers()
        {
            // The recorded 10.00 is 7.00 + 3.00. The 5.00 row gives way to the later row with the
            // same first field, and the 4.00 part coded 11 in row 2 is not counted.
            var errors = Pagamenti(
                Rows.Pagamento("1", "10:00:00", "0500"),
                Rows.Pagamento("2", "10:30:00", "0300", "11:0400"),
                Rows.Pagamento("1", "12:00:00", "0700"));

            Assert.Empty(errors);
            Assert.Equal("A1261201.pay ---> 10.00", History());
        }

        [Fact]
        public void BadPaymentRowIsReportedAtItsOwnLine()
        {
            // Changing the amount after the row is built leaves its checksum stale, so the row no
            // longer verifies.
            string bad = Rows.Pagamento("2", "10:30:00", "0300").Replace(";0300;", ";0400;");
            var errors = Pagamenti(
                Rows.Pagamento("1", "10:00:00", "0500"),
                Rows.Pagamento("1", "12:00:00", "0700"),
                bad);

            Assert.Equal(new[] { "Line 3 - Wrong checksum..." }, errors);
            Assert.Equal("A1261201.pay ---> 7.00", History());
        }

        [Fact]
        public void TotalsRowsChainAndABrokenRowDoesNotBreakTheNext()
        {
            // Each totals row is built on the last field of the row before it, so the three rows
            // form a chain; the second is then altered, which breaks its own checksum.
            string first = Rows.Totale("A1261201.txt", "0500");
            string second = Rows.Totale("A1261202.txt", "0600", first.Split(';').Last());
            string third = Rows.Totale("A1261203.txt", "0700", second.Split(';').Last());
            string[] rows = { first, second.Replace(";0600;", ";0650;"), third };
            var errors = new List<string>();

            CheckEngine.Check_File_Totali(ref rows, ref errors);

            // Row 3 still verifies against row 2's untouched last field, so one altered row costs
            // one error. Totals entries are recorded under a PROGRESS## prefix.
            Assert.Equal(new[] { "Line 2 - Wrong checksum..." }, errors);
            Assert.Equal("PROGRESS##A1261201.txt ---> 5.00 | PROGRESS##A1261203.txt ---> 7.00", History());
        }

        [Fact]
        public void AllDataReportsMissingFilesAndWrongTotals()
        {
            // A has a transaction file with no payment file and no totals row. B has all three,
            // but its totals row says 9 against 10. C's payment total of 12 differs from its
            // transaction total, yet raises no error.
            CheckEngine.HistoryData.Add(new HistoryResult("A1261201.txt", 10m));
            CheckEngine.HistoryData.Add(new HistoryResult("B1261201.txt", 10m));
            CheckEngine.HistoryData.Add(new HistoryResult("B1261201.pay", 10m));
            CheckEngine.HistoryData.Add(new HistoryResult("PROGRESS##B1261201.txt", 9m));
            CheckEngine.HistoryData.Add(new HistoryResult("C1261201.txt", 10m));
            CheckEngine.HistoryData.Add(new HistoryResult("C1261201.pay", 12m));
            CheckEngine.HistoryData.Add(new HistoryResult("PROGRESS##C1261201.txt", 10m));
            var errors = new List<string>();

            CheckEngine.Check_All_Data(ref errors);

            // Errors follow the order of the entries: A's two come before B's one.
            Assert.Equal(new[] {
                "Missing file A1261201.pay ...",
                "Missing file row A1261201.txt into 'PROGRESS.TOT' ...",
                "Incorrect file total B1261201.txt into PROGRESS.TOT ..." }, errors);
        }

        [Fact]
        public void NewPaymentFileKeepsARunningTotalPerRow()
        {
            // Row 2 is altered after it is built, so its checksum fails. The part coded 11 in row
            // 1 does not count, so row 1 gives 5.00. The failing row repeats that 5.00 instead of
            // adding its own amount, and row 3 brings the total to 7.00.
            var list = new List<pPagamentoExtended> {
                new pPagamentoExtended(Rows.Pagamento("1", "10:00:00", "0500", "11:0100"), "A1261201.pay"),
                new pPagamentoExtended(Rows.Pagamento("2", "10:30:00", "0300").Replace(";0300;", ";0400;"), "A1261201.pay"),
                new pPagamentoExtended(Rows.Pagamento("3", "11:00:00", "0200"), "A1261201.pay") };
            var errors = new List<string>();

            CheckEngine.Check_NewFile_Pagamenti(list, ref errors);

            Assert.Equal(new[] { "Line 2 - Wrong checksum..." }, errors);
            Assert.Equal("A1261201.pay ---> 5.00 | A1261201.pay ---> 5.00 | A1261201.pay ---> 7.00", History());
        }
    }
}
