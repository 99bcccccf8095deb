/*
 * Tests the Krypton layer in both modes set by the static CryptoOld flag. Strings and files must
 * survive a ToKandor/FromKandor round trip, the two modes must encode the same text differently,
 * and a source file that does not exist must not be encoded. Cases change CryptoOld, so the field
 * captures its value at construction and Dispose, which xUnit runs after every case, puts it back.
 */
using System;
using System.IO;
using FiscalCore;
using Xunit;

namespace FiscalCheck.Tests
{
    /// <summary>
    /// The Kandor layer; each case restores the static CryptoOld.
    /// </summary>
    public class KryptonTests : IDisposable
    {
        private readonly bool cryptoOld = Krypton.CryptoOld;

        public void Dispose()
        {
            Krypton.CryptoOld = this.cryptoOld;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StringAndFileRoundTrip(bool old)
        {
            Krypton.CryptoOld = old;
            Assert.Equal("01.12.2026;08:30:00;€", Krypton.FromKandor(Krypton.ToKandor("01.12.2026;08:30:00;€")));

            // 12000 bytes from a fixed seed give the same file on every run. The decoded copy must
            // match the source, while the encoded file must differ from it.
            string source = Path.GetTempFileName();
            byte[] bytes = new byte[12000];
            new Random(1).NextBytes(bytes);
            File.WriteAllBytes(source, bytes);

            Assert.True(Krypton.ToKandor(source, source + ".kdr"));
            Krypton.FromKandor(source + ".kdr", source + ".dec");
            Assert.Equal(bytes, File.ReadAllBytes(source + ".dec"));
            Assert.NotEqual(bytes, File.ReadAllBytes(source + ".kdr"));

            foreach (string file in new[] { source, source + ".kdr", source + ".dec" }) File.Delete(file);
        }

        [Fact]
        public void OldAndNewLayersDiffer()
        {
            Krypton.CryptoOld = true;
            string oldText = Krypton.ToKandor("TOTALE");
            Krypton.CryptoOld = false;
            Assert.NotEqual(oldText, Krypton.ToKandor("TOTALE"));
        }

        [Fact]
        public void MissingSourceFileIsNotEncoded()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.False(Krypton.ToKandor(missing, missing + ".kdr"));
            File.Delete(missing + ".kdr");
        }
    }
}
