/*
 * Recomputes the checksum of a semicolon-separated row from its own content, using the length of
 * the last field to pick SHA-256 or SHA-1 from Krypton.
 */
using System;

namespace FiscalCore
{
    public static class Checksum
    {
        public static string GenerateChecksum(string contentRow)
        {
            string checksum = string.Empty;

            try
            {
                string[] parts = contentRow.Split(';');
                // Keeps everything before the last field, trailing semicolon included, so
                // "a;b;HASH" gives "a;b;". Any exception, such as from a null row, leaves the
                // empty result.
                string rowFinal = contentRow.Substring(0, contentRow.Length - parts[parts.Length - 1].Length);
                switch (parts[parts.Length - 1].Length)
                {
                    case 64:
                        checksum = Krypton.SHA256(rowFinal + "CHECKSUM_SALT_PLACEHOLDER");
                        break;
                    case 40:
                    default:
                        checksum = Krypton.SHA1(rowFinal + "CHECKSUM_SALT_PLACEHOLDER");
                        break;
                }
            }
            catch
            {   }

            return checksum;
        }

    }

}
