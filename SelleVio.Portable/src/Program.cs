/*
 * Console entry point that finds the fiscal files in a folder, checks each one with the matching
 * CheckEngine method, and then cross-checks the collected totals. Each file's errors go into their
 * own list. They are printed under a full progress bar, which is red when there are errors and
 * green otherwise. The final cross-check runs only if some file stored a history entry, because it
 * reads nothing but CheckEngine.HistoryData.
 */
using System;
using System.Collections.Generic;
using FiscalCore;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SelleVio.Portable
{
    class Program
    {
        public static readonly ConsoleColor BACKGROUND_CONSOLE_COLOR = ConsoleColor.Black;
        public static readonly ConsoleColor FORECOLOR_CONSOLE_COLOR = ConsoleColor.White;
        /// <summary>
        /// Milliseconds each check method sleeps per row; a 1,000-row file adds at least two
        /// seconds.
        /// </summary>
        public const int DISPLAY_DELAY = 2;

        /// <summary>
        /// The colors stay set after the call, so any later plain Console write uses them too.
        /// </summary>
        public static void WriteConsole(string message, ConsoleColor background, ConsoleColor forecolor, bool newLine = true)
        {
            Console.BackgroundColor = background;
            Console.ForegroundColor = forecolor;
            Console.Write(message);
            if (newLine) Console.Write("\r\n");
        }


        /// <summary>
        /// Draws a 20-cell bar at the cursor without a newline, so callers reset CursorLeft to 4
        /// and each call overwrites the previous bar.
        /// </summary>
        public static void DrawProgressBar(int value, int max, ConsoleColor background, ConsoleColor forecolor, bool showPercent = true)
        {
            Console.BackgroundColor = background;
            Console.ForegroundColor = forecolor;
            int point = 20;
            // Integer division rounds down: value 7 of max 30 gives 140 / 30 = 4 filled cells. A
            // max of zero, as for an empty file, shows a full bar and 100%.
            int block = max > 0 ? ((value * point) / max) : point;
            Console.Write("[");
            for (int i = 1; i <= point; i++)
            {
                if (i <= block)
                    Console.Write("■");
                else
                    Console.Write("-");
            }
            Console.Write("]");


            if (showPercent)
            {
                // Same example: 700 / 30 = 23.33…, printed with one decimal as 23.3. At 100 or
                // more the decimal is dropped; either way the number is padded to five characters.
                decimal perc = max > 0 ? (value * 100 / ((decimal)max)) : 100m;
                if (perc >= 100m)
                    Console.Write(" " + perc.ToString("0").PadLeft(5, ' ') + "%");
                else
                    Console.Write(" " + perc.ToString("0.0").PadLeft(5, ' ') + "%");
            }
        }



        static void Main(string[] args)
        {
            // Application.ProductVersion is the only use of Windows Forms here.
            Console.Title = string.Format("Oblavan Financial Check - ver {0}", Application.ProductVersion);

            Console.BackgroundColor = BACKGROUND_CONSOLE_COLOR;
            Console.ForegroundColor = FORECOLOR_CONSOLE_COLOR;
            Console.CursorVisible = false;
            Console.WriteLine();

            WriteConsole("                                                                   ", ConsoleColor.DarkBlue, ConsoleColor.White, true);
            WriteConsole("                                                                   ", ConsoleColor.DarkBlue, ConsoleColor.White, true);
            WriteConsole("                                                                   ", ConsoleColor.DarkBlue, ConsoleColor.White, true);
            WriteConsole("                                                                   ", ConsoleColor.DarkBlue, ConsoleColor.White, true);
            WriteConsole("                                                                   ", ConsoleColor.DarkBlue, ConsoleColor.White, true);
            WriteConsole("                         FINANCIAL  CHECK                          ", ConsoleColor.DarkBlue, ConsoleColor.White, true);
            WriteConsole("                                                                   ", ConsoleColor.DarkBlue, ConsoleColor.White, true);
            WriteConsole("                                                                   ", ConsoleColor.DarkBlue, ConsoleColor.White, true);
            WriteConsole("                                                                   ", ConsoleColor.DarkBlue, ConsoleColor.White, true);
            WriteConsole("                                                                   ", ConsoleColor.DarkBlue, ConsoleColor.White, true);
            WriteConsole("                                                                   ", ConsoleColor.DarkBlue, ConsoleColor.White, true);

            Console.WriteLine();
            Console.WriteLine();

            //Recupero la directory passata come primo parametro
            string path = string.Empty;
            // Without an argument the folder holding the executable is used.
            if (args.Length > 0)
                path = args[0];
            else
                path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            // A drive root such as "D:\" is cut to "D:", so the separator added below does not
            // double it; "D:\data" becomes "D:\data\".
            if (path.Length == 3 && path.EndsWith(":\\"))
                path = path.Substring(0, 2);

            // Added only to a given folder, so an empty argument still reaches the "not set" check.
            if (path.Length > 0)
                path += "\\";

            if (path.Length == 0)
            {
                WriteConsole("!!! Directory NOT setted !!!", BACKGROUND_CONSOLE_COLOR, ConsoleColor.Red, true);
            }
            else if (!Directory.Exists(path))
            {
                WriteConsole("!!! Directory NOT found !!!", BACKGROUND_CONSOLE_COLOR, ConsoleColor.Red, true);
                WriteConsole("  [" + path + "]", BACKGROUND_CONSOLE_COLOR, ConsoleColor.Yellow, true);
            }
            else
            {
                WriteConsole("Searching fiscal files", BACKGROUND_CONSOLE_COLOR, FORECOLOR_CONSOLE_COLOR, false);
                WriteConsole("  [" + path + "]", BACKGROUND_CONSOLE_COLOR, ConsoleColor.Yellow, true);

                //Recupero la lista dei file fiscali dalla directory corrente
                cFiscalityFiles engine = new cFiscalityFiles();
                string[] files = engine.getFiscalFilesFromNames(path);

                WriteConsole("Founded " + files.Length.ToString() + " files", BACKGROUND_CONSOLE_COLOR, FORECOLOR_CONSOLE_COLOR, true);

                List<string> lstErrors = new List<string>();


                // Errors do not stop the loop; each file is checked and reported on its own.
                foreach (string file in files)
                {
                    string ext = Path.GetExtension(file).ToLower();
                    // A fresh list keeps one file's errors out of the next file's report.
                    lstErrors = new List<string>();

                    Console.WriteLine();
                    WriteConsole(" - Checking file ", BACKGROUND_CONSOLE_COLOR, FORECOLOR_CONSOLE_COLOR, false);
                    WriteConsole(Path.GetFileName(file), BACKGROUND_CONSOLE_COLOR, ConsoleColor.Cyan, true);
                    // Rows are read before the extension is matched, so even an unknown file is
                    // read in full, and its row count drives the final bar.
                    string[] rows = File.ReadAllLines(file, cFiscalityFiles.FILE_ENCODING);
                    #region [.     TXT     .]
                    // The lowercased extension is compared exactly with each constant.
                    if (ext == cFiscalityFiles.FILE_EXTENSION_TRANSACTION)
                    {
                        CheckEngine.Check_File_Transazioni(file, ref rows, ref lstErrors);
                    }
                    #endregion
                    #region [.     PAY     .]
                    else if (ext == cFiscalityFiles.FILE_EXTENSION_PAYMENT)
                    {
                        CheckEngine.Check_File_Pagamenti(file, ref rows, ref lstErrors);
                    }
                    else if(ext == cFiscalityFiles.FILE_EXTENSION_TOTAL)
                    {
                        CheckEngine.Check_File_Totali(ref rows, ref lstErrors);
                    }
                    #endregion
                    else
                    {
                        lstErrors.Add("Unknown file...");
                    }

                    //Visualizzo eventuali messaggi di errore
                    if (lstErrors.Count > 0)
                    {
                        Console.CursorLeft = 4;
                        // Redraws the bar at 100% over the last per-row bar, red for a file with
                        // errors.
                        DrawProgressBar(rows.Length, rows.Length, BACKGROUND_CONSOLE_COLOR, ConsoleColor.Red, true);
                        Console.WriteLine();
                        foreach (string error in lstErrors)
                        {
                            WriteConsole("    [ERROR] ---> " + error.Trim(), BACKGROUND_CONSOLE_COLOR, ConsoleColor.Magenta, true);
                        }
                    }
                    else
                    {
                        Console.CursorLeft = 4;
                        DrawProgressBar(rows.Length, rows.Length, BACKGROUND_CONSOLE_COLOR, ConsoleColor.Green, true);
                    }


                    Console.WriteLine();
                    System.Threading.Thread.Sleep(500);
                }


                // Runs after every file is checked, since the cross-check reads the totals those
                // checks stored.
                if (CheckEngine.HistoryData.Count > 0)
                {
                    lstErrors = new List<string>();

                    Console.WriteLine();
                    WriteConsole(" - Checking all data", BACKGROUND_CONSOLE_COLOR, FORECOLOR_CONSOLE_COLOR, true);
                    CheckEngine.Check_All_Data(ref lstErrors);

                    //Visualizzo eventuali messaggi di errore
                    if (lstErrors.Count > 0)
                    {
                        Console.CursorLeft = 4;
                        // Drawn full as 100 of 100, whatever the number of entries checked.
                        DrawProgressBar(100, 100, BACKGROUND_CONSOLE_COLOR, ConsoleColor.Red, true);
                        Console.WriteLine();
                        foreach (string error in lstErrors) WriteConsole("    [ERROR] ---> " + error.Trim(), BACKGROUND_CONSOLE_COLOR, ConsoleColor.Magenta, true);
                    }
                    else
                    {
                        Console.CursorLeft = 4;
                        DrawProgressBar(100, 100, BACKGROUND_CONSOLE_COLOR, ConsoleColor.Green, true);
                        Console.WriteLine();
                        WriteConsole("    [OK] ---> Check successfully done", BACKGROUND_CONSOLE_COLOR, ConsoleColor.Green, true);
                    }

                    Console.WriteLine();
                }


            }

            Console.WriteLine();
            Console.CursorVisible = true;
            WriteConsole("Press any key to exit...", BACKGROUND_CONSOLE_COLOR, ConsoleColor.Gray, false);
            // Blocks until a key is pressed on every path, including a missing or unset folder.
            Console.ReadKey();
        }
    }
}
