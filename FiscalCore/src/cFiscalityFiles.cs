/*
 * Finds export files in a directory by extension and by a fixed 12-character name that embeds a
 * date. getFiscalFilesFromNames turns each extension into a wildcard pattern, lists the matching
 * files and keeps those that isValidFilename accepts. Subclasses can change the extensions, the
 * date parsing or the validation by overriding the virtual members.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace FiscalCore
{
    /// <summary>
    /// Classe contenete i nomi dei file CSV del tipo scontrini
    /// </summary>
    public class cFiscalityFiles
    {
        /// <summary>
        /// Encoding Windows Latin
        /// </summary>
        public static readonly Encoding FILE_ENCODING = Encoding.GetEncoding(1252);

        public cFiscalityFiles()
        { }

        #region FILE EXTENSIONS

        /// <summary>
        /// Estensione file transazioni
        /// </summary>
        public const string FILE_EXTENSION_TRANSACTION = ".txt";
        /// <summary>
        /// Estensione file pagamenti
        /// </summary>
        public const string FILE_EXTENSION_PAYMENT = ".pay";
        /// <summary>
        /// Estensione file totali
        /// </summary>
        public const string FILE_EXTENSION_TOTAL = ".tot";

        /// <summary>
        /// The order is transactions, payments, totals. getPatterns and isValidFilename both build
        /// on this list.
        /// </summary>
        public virtual string[] getExtensions()
        {
            string[] items = new string[3];
            items[0] = cFiscalityFiles.FILE_EXTENSION_TRANSACTION;
            items[1] = cFiscalityFiles.FILE_EXTENSION_PAYMENT;
            items[2] = cFiscalityFiles.FILE_EXTENSION_TOTAL;
            return items;
        }

        #endregion

        public string[] getPatterns()
        {
            List<string> patterns = new List<string>();
            foreach (string item in this.getExtensions())
            {
                patterns.Add("*" + item);
            }

            return patterns.ToArray();
        }

        /// <summary>
        /// Prende in scansione una directory e ne estrae i nomi dei file che corrispondo ai paetterns degli scontrini
        /// </summary>
        public string[] getFiscalFilesFromNames(string directory)
        {
            List<string> items = new List<string>();
            foreach(string pattern in this.getPatterns())
            {
                // Results are grouped by extension in getExtensions order. The full path is kept,
                // while validation looks only at the file name.
                foreach (string file in Directory.GetFiles(directory, pattern))
                {
                    string filename = Path.GetFileName(file);
                    if (isValidFilename(filename))
                        items.Add(file);
                }
            }

            return items.ToArray();
        }

        public virtual DateTime getDateFromFilename(string file)
        {
            try
            {
                string name = Path.GetFileNameWithoutExtension(file);
                // Characters at zero-based positions 2 to 7 are read as a two-digit year, month
                // and day, with the year placed in 2000–2099. Non-digits, short names or an
                // impossible date return MinValue.
                int year = 2000 + Convert.ToInt32(name.Substring(2, 2));
                int month = Convert.ToInt32(name.Substring(4, 2));
                int day = Convert.ToInt32(name.Substring(6, 2));
                return new DateTime(year, month, day);
            }
            catch (Exception ex)
            { return DateTime.MinValue; }
        }

        /// <summary>
        /// Controlla se il nome del file contiene credenziali valide per effettuare l'importazione
        /// </summary>
        public virtual bool isValidFilename(string filename)
        {
            string ext = Path.GetExtension(filename).ToLower();
            try
            {
                // Twelve characters including the extension, meaning an eight-character base name
                // plus a four-character extension such as .txt.
                if (filename.Length != 12)
                    throw new Exception("Wrong filename lenght...");

                bool validExt = false;
                foreach (string item in this.getExtensions())
                {
                    // Compared case-insensitively, so .TXT is accepted too.
                    if (item.ToLower() == ext)
                    {
                        validExt = true;
                        break;
                    }
                }
                if (!validExt)
                    throw new Exception("Invalid file extension...");


                // Only .tot files skip the date check. Transaction and payment files must carry a
                // valid date in their names.
                if (ext != cFiscalityFiles.FILE_EXTENSION_TOTAL)
                {
                    DateTime d = this.getDateFromFilename(filename);
                    if (d == DateTime.MinValue)
                        throw new Exception("Invalid export date...");
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every rejection, whether by length, extension or date, is reported only as
                // false.
                return false;
            }
        }
    }
}
