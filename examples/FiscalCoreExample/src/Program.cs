/*
 * Reads the transactions file named by the first argument, parses each line into a pTransazione,
 * turns them into cScontrino objects and prints each one with its total and VAT rates. Then it
 * writes the file through Krypton to ".kdr", restores that to ".dec", and compares SHA256 hashes
 * of the original and the restored bytes.
 */
using System;
using System.IO;
using FiscalCore;
using FiscalCore.Parsers;

namespace FiscalCoreExample
{
    /// <summary>
    /// Prints the receipts of one transactions file with their totals and VAT rates, then sends
    /// the file through the Kandor layer and back.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // With no argument, args[0] throws and the program stops here.
            string file = args[0];
            string[] rows = File.ReadAllLines(file, cFiscalityFiles.FILE_ENCODING);
            pTransazione[] transazioni = new pTransazione[rows.Length];
            for (int i = 0; i < rows.Length; i++)
                transazioni[i] = new pTransazione(rows[i]);

            cScontrino[] scontrini = new cEngines().getScontrini(ref transazioni);
            foreach (cScontrino scontrino in scontrini)
            {
                Console.WriteLine(scontrino.ToString());
                Console.WriteLine("    Totale: " + scontrino.getTotale().ToString("0.00"));
                foreach (cAliquotaIVA aliquota in scontrino.Aliquote_IVA)
                    Console.WriteLine(string.Format("    IVA {0}   Totale: {1}   Imponibile: {2}", aliquota.ToString(), aliquota.Total.ToString("0.00"), aliquota.Imponibile.ToString("0.00")));
            }

            Krypton.ToKandor(file, file + ".kdr");
            Krypton.FromKandor(file + ".kdr", file + ".dec");
            // Whole files are hashed, so any single byte difference reports FAILED.
            bool match = Krypton.SHA256(File.ReadAllBytes(file)) == Krypton.SHA256(File.ReadAllBytes(file + ".dec"));
            Console.WriteLine("Kandor round trip: " + (match ? "OK" : "FAILED"));
        }
    }
}
