/*
 * Pairs a file name with a decimal total, the unit that CheckEngine stores and compares.
 */
using System;
using System.IO;

namespace SelleVio.Portable
{
    public class HistoryResult
    {
        #region [.     Properties     .]
        public string Filename { get; }
        public decimal Total { get; }
        #endregion

        #region [.     Methods     .]
        public HistoryResult(String file, decimal tot)
        {
            // Everything up to the last directory separator is dropped, so a "PROGRESS##" tag
            // survives only when the name after it has no directory part.
            Filename = Path.GetFileName(file);
            Total = tot;
        }

        public override string ToString()
        {
            return String.Format("{0} ---> {1}", Filename, Total.ToString("0.00"));
        }
        #endregion
    }
}
