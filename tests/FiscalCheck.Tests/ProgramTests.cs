/*
 * Runs SelleVioPortable.exe under mono in a child process, against the sample data or a temporary
 * copy of it, and asserts on what it prints. Run joins stdout and stderr, so an assert holds
 * whichever stream a message went to. CopySample gives each case that alters or moves files its
 * own folder, so the shared sample folder is never changed.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FiscalCheck.Tests
{
    /// <summary>
    /// Runs the console program as a user does: mono, MONO_IOMAP=all, the folder as argument.
    /// </summary>
    public class ProgramTests
    {
        public static readonly string SAMPLE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "sample");

        public static string Run(string folder, string workingDirectory = "")
        {
            // Both paths are wrapped in quotes so a folder with spaces stays one argument; an
            // empty folder is passed as an empty quoted argument.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelleVioPortable.exe") + "\" \"" + folder + "\"")
            {
                UseShellExecute = false, WorkingDirectory = workingDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                // Closing stdin right away means any read from the console gets end of input
                // instead of waiting.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public static string CopySample()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(SAMPLE))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            return folder;
        }

        [Fact]
        public void SampleFolderChecksOk()
        {
            string output = Run(SAMPLE);
            Assert.Contains("Founded 3 files", output);
            Assert.Contains("[OK] ---> Check successfully done", output);
        }

        [Fact]
        public void EmptyOrMissingFolderIsReported()
        {
            Assert.Contains("!!! Directory NOT setted !!!", Run(""));
            Assert.Contains("!!! Directory NOT found !!!", Run(Path.Combine(SAMPLE, "missing")));
        }

        [Fact]
        public void ThreeCharacterRelativeFolderIsScanned()
        {
            string parent = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(parent);
            // The copy is renamed to a and run from its parent as ./a, a relative folder of three
            // characters.
            Directory.Move(CopySample(), Path.Combine(parent, "a"));

            string output = Run("./a", parent);
            Assert.Contains("Founded 3 files", output);
            Assert.Contains("[OK] ---> Check successfully done", output);
            Directory.Delete(parent, true);
        }

        [Fact]
        public void TamperedTransactionRowIsReported()
        {
            string folder = CopySample();
            string file = Path.Combine(folder, "SV261201.txt");
            string[] rows = File.ReadAllLines(file);
            rows[1] = rows[1].Replace(";PANE;", ";PANI;");
            File.WriteAllLines(file, rows);

            string output = Run(folder);
            Assert.Contains("[ERROR] ---> Line 2 - Wrong checksum...", output);
            Assert.DoesNotContain("Check successfully done", output);
            Directory.Delete(folder, true);
        }
    }
}
