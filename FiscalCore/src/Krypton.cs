/*
 * Provides text and byte hashing plus a symmetric cipher for strings and files. The hash methods
 * encode text as Windows-1252, hash it and return uppercase hex. The Kandor methods run Rijndael
 * with key bytes from A_OLD or A_NEW and the fixed IV B. The key is chosen by the static CryptoOld
 * switch and read at each call, so it must be set before encrypting or decrypting and must match
 * on both sides. Strings travel as Base64, and files are streamed in 5120-byte blocks.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace FiscalCore
{
    public class Krypton
    {
        /// <summary>
        /// Two ASCII key candidates. A_Krypto picks one, and both are static and visible to
        /// subclasses.
        /// </summary>
        protected static readonly byte[] A_OLD = Encoding.ASCII.GetBytes("OLD_KEY_PLACEHOLDER_PADDED_TO_32");
        protected static readonly byte[] A_NEW = Encoding.ASCII.GetBytes("NEW_KEY_PLACEHOLDER_PADDED_TO_32");
        /// <summary>
        /// Initialisation vector used for every encryption and decryption. Its 16 bytes match
        /// Rijndael's default 128-bit block.
        /// </summary>
        protected static readonly byte[] B = new byte[] { 38, 220, 255, 0, 173, 237, 122, 238, 197, 254, 7, 175, 77, 8, 34, 60 };
        private const int BLOCK_SIZE = 5120;
        /// <summary>
        /// Static and shared by all callers. It is true by default, so A_OLD is used unless
        /// CryptoOld is set to false.
        /// </summary>
        private static bool _CryptoOld = true;

        private static byte[] A_Krypto()
        {
            if (_CryptoOld)
                return A_OLD;
            else
                return A_NEW;
        }

        #region Checksum and hashsum
        /// <summary>
        /// Produce a SHA1 hashsum
        /// </summary>
        /// <param name="s">Source string</param>
        /// <returns>SHA1 hashsum string</returns>
        public static string SHA1(string s)
        {
            string r = string.Empty;

            // Code page 1252 maps each character to one byte, and characters outside it are
            // replaced by the encoder. The hash is therefore taken over these bytes, not over
            // UTF-16 text.
            byte[] fin_code = System.Text.Encoding.GetEncoding(1252).GetBytes(s);
            System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create();
            foreach (byte b in sha.ComputeHash(fin_code))
            {
                // Each byte becomes two hex digits, which are upper-cased at the end. SHA-1 gives
                // 40 characters and SHA-256 gives 64, which are the lengths Checksum switches on.
                r += b.ToString("x2");
            }
            return r.ToUpper();
        }

        /// <summary>
        /// Produce a SHA256 hashsum
        /// </summary>
        /// <param name="s">Source string</param>
        /// <returns>SHA256 hashsum string</returns>
        public static string SHA256(string s)
        {
            string r = string.Empty;

            byte[] fin_code = System.Text.Encoding.GetEncoding(1252).GetBytes(s);
            System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create();
            foreach (byte b in sha.ComputeHash(fin_code))
            {
                r += b.ToString("x2");
            }
            return r.ToUpper();
        }

        /// <summary>
        /// Produce a SHA256 hashsum
        /// </summary>
        /// <param name="bytes">Source bytes array</param>
        /// <returns>SHA256 hashsum string</returns>
        public static string SHA256(byte[] bytes)
        {
            string r = string.Empty;

            // Hashes the raw bytes directly, with no text-encoding step.
            System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create();
            foreach (byte b in sha.ComputeHash(bytes))
            {
                r += b.ToString("x2");
            }
            return r.ToUpper();
        }


        #endregion

        #region Kandor Crypto
        /// <summary>
        /// Defines the AES original krypto layer
        /// </summary>
        public static bool CryptoOld
        {
            get { return _CryptoOld; }
            // Changing this affects every later call in the process, including decryption of data
            // written under the other key.
            set { _CryptoOld = value; }
        }

        /// <summary>
        /// Encode a file to a output file
        /// </summary>
        /// <param name="sourceFile">Source file</param>
        /// <param name="destinationFile">Destination file</param>
        /// <returns>Boolean</returns>
        public static bool ToKandor(string sourceFile, string destinationFile)
        {
            bool result = false;

            try
            {
                // FileMode.Create creates or truncates the destination before the source is
                // opened. A missing source therefore still leaves an empty output file, and the
                // method returns false.
                using (FileStream outStream = new FileStream(destinationFile, FileMode.Create))
                {
                    RijndaelManaged RMCrypto = new RijndaelManaged();
                    // The key is picked by CryptoOld at this moment.
                    CryptoStream cs = new CryptoStream(outStream, RMCrypto.CreateEncryptor(Krypton.A_Krypto(), B), CryptoStreamMode.Write);

                    using (System.IO.FileStream file = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open))
                    {
                        byte[] buffer = new byte[Krypton.BLOCK_SIZE];
                        int read = 0;
                        do
                        {
                            read = file.Read(buffer, 0, buffer.Length);
                            if (read > 0)
                                cs.Write(buffer, 0, read);
                        }
                        while (read > 0);
                        file.Close();
                    }
                    // Closing the CryptoStream writes the final padded block, so it must happen
                    // before the output is considered complete.
                    cs.Close();
                    outStream.Close();
                }
                // Reached only when every step completes. Any exception leaves the result false.
                result = true;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Encode a string to kandor crypto
        /// </summary>
        /// <param name="value">Source string</param>
        public static string ToKandor(string value)
        {
            RijndaelManaged RMCrypto = new RijndaelManaged();
            // Uses the same key and IV as the file variant, so strings and files share the cipher.
            ICryptoTransform ictEnc = RMCrypto.CreateEncryptor(A_Krypto(), B);
            MemoryStream msEncrypted = new MemoryStream();

            using (CryptoStream csEncrypted = new CryptoStream(msEncrypted, ictEnc, CryptoStreamMode.Write))
            {
                // StreamWriter writes UTF-8 by default. Disposing it, and then the CryptoStream,
                // flushes the last block before the bytes are read.
                using (StreamWriter stmEncryptor = new StreamWriter(csEncrypted))
                {
                    stmEncryptor.Write(value);
                }
            }
            // ToArray still works even though disposing the writer closed msEncrypted.
            return Convert.ToBase64String(msEncrypted.ToArray());
        }

        /// <summary>
        /// Decode a file to a output file
        /// </summary>
        /// <param name="sourceFile">Source file</param>
        /// <param name="destinationFile">Destination file</param>
        public static void FromKandor(string sourceFile, string destinationFile)
        {
            // Unlike the file overload of ToKandor, errors such as a missing file or a key
            // mismatch reach the caller.
            using (System.IO.FileStream inputStream = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open))
            {
                RijndaelManaged RMCrypto = new RijndaelManaged();
                CryptoStream cs = new CryptoStream(inputStream, RMCrypto.CreateDecryptor(Krypton.A_Krypto(), B), CryptoStreamMode.Read);

                using (System.IO.FileStream fileStream = new System.IO.FileStream(destinationFile, System.IO.FileMode.Create))
                {
                    byte[] buffer = new byte[Krypton.BLOCK_SIZE];
                    int read = 0;
                    do
                    {
                        // The padding of the last block is removed as it is read.
                        read = cs.Read(buffer, 0, buffer.Length);
                        if (read > 0)
                            fileStream.Write(buffer, 0, read);
                    }
                    while (read > 0);
                    fileStream.Close();
                }
                cs.Close();
                inputStream.Close();
            }
        }

        /// <summary>
        /// Decode a kandor crypto string
        /// </summary>
        /// <param name="value">Krypted source string</param>
        public static string FromKandor(string value)
        {
            string decryptedValue = string.Empty;
            RijndaelManaged RMCrypto = new RijndaelManaged();
            ICryptoTransform ictDec = RMCrypto.CreateDecryptor(A_Krypto(), B);
            // Throws FormatException on text that is not Base64. The reader decodes UTF-8 by
            // default, matching ToKandor's writer.
            byte[] encryptedBytes = Convert.FromBase64String(value);
            using (MemoryStream msDecrypted = new MemoryStream(encryptedBytes))
            {
                using (CryptoStream csDecrypted = new CryptoStream(msDecrypted, ictDec, CryptoStreamMode.Read))
                {
                    using (StreamReader stmDecryptor = new StreamReader(csDecrypted))
                    {
                        decryptedValue = stmDecryptor.ReadToEnd();
                    }
                }
            }
            return decryptedValue;
        }
        #endregion


    }
}
