/*
 * Round-trips data through each input and output shape of encryption and decryption with one fixed
 * key and IV, and checks the error IDs that failures carry at the start of Exception.Source. Each
 * test instance gets its own temporary folder, which Dispose deletes with everything in it, and
 * files are named by GUID so that passes of a loop never collide. Outputs are often pre-filled
 * with 2000 bytes, so a result that overwrote only the start without trimming would fail the
 * equality check. Error runs a call and checks for the "ID|" prefix.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using custom_exception;
using secure;
using Xunit;

namespace Secure.Tests
{
    // Each job of the library through ISecure, as a caller uses it: a null compress calls the overload
    // without the trailing bool, false and true the one with it.
    public class CEncodeDecodeTests : IDisposable
    {
        // Lengths about the 8-byte block of Triple DES, and one long enough for gzip to shorten it.
        private static readonly int[] lengths = { 0, 3, 4, 5, 100, 1000 };

        private readonly ISecure secure = new CEncodeDecode();
        /// <summary>
        /// 24 ASCII bytes make a three-key Triple DES key, and the 8-byte IV matches the cipher's
        /// 8-byte block.
        /// </summary>
        private readonly byte[] key = Encoding.ASCII.GetBytes("0123456789abcdefghijklmn");
        private readonly byte[] IV = Encoding.ASCII.GetBytes("12345678");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test creates, and later deletes, its
        /// own folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("secure").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static byte[] Data(int length)
        {
            // Bytes run i*7 mod 251, for example 0, 7, ... 245, then 1 at i=36 (252 mod 251). The
            // pattern repeats only every 251 bytes, so a dropped or shifted byte changes the
            // result.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 % 251)).ToArray();
        }

        private string NewPath()
        {
            return Path.Combine(folder, Guid.NewGuid().ToString());
        }

        private string Write(byte[] data)
        {
            string path = NewPath();
            File.WriteAllBytes(path, data);
            return path;
        }

        private static Exception Error(uint errorID, Action action)
        {
            // ThrowsAny also accepts derived types, so both CCustomException and rethrown runtime
            // exceptions pass, and callers check the type where it matters.
            Exception ex = Assert.ThrowsAny<Exception>(action);
            Assert.StartsWith(errorID + "|", ex.Source);
            return ex;
        }

        [Theory, InlineData(null), InlineData(false), InlineData(true)]
        public void FileToEncryptedFileAndBack(bool? compress)
        {
            foreach (int length in lengths)
            {
                // Both output files start with 2000 bytes, so each write must leave exactly the
                // result, or the final equality fails.
                string encrypted = Write(new byte[2000]);
                string decrypted = Write(new byte[2000]);
                if (compress == null)
                {
                    secure.EncryptFile(Write(Data(length)), encrypted, key, IV);
                    secure.DecryptFile(encrypted, decrypted, key, IV);
                }
                else
                {
                    secure.EncryptFile(Write(Data(length)), encrypted, key, IV, compress.Value);
                    secure.DecryptFile(encrypted, decrypted, key, IV, compress.Value);
                }
                Assert.Equal(Data(length), File.ReadAllBytes(decrypted));
            }
        }

        [Theory, InlineData(null), InlineData(false), InlineData(true)]
        public void FileToEncryptedMemoryStreamAndBack(bool? compress)
        {
            foreach (int length in lengths)
            {
                MemoryStream encrypted = new MemoryStream();
                // The stream holds 2000 bytes with Position at its end, so the round trip works
                // only if EncryptFile replaces the contents instead of appending to them.
                encrypted.Write(new byte[2000]);
                string decrypted = NewPath();
                if (compress == null)
                {
                    secure.EncryptFile(Write(Data(length)), ref encrypted, key, IV);
                    // This decrypt form reads the stream through ToArray, so the Position that
                    // EncryptFile leaves does not matter.
                    secure.DecryptFile(encrypted, decrypted, key, IV);
                }
                else
                {
                    secure.EncryptFile(Write(Data(length)), ref encrypted, key, IV, compress.Value);
                    secure.DecryptFile(encrypted, decrypted, key, IV, compress.Value);
                }
                Assert.Equal(Data(length), File.ReadAllBytes(decrypted));
            }
        }

        [Theory, InlineData(null), InlineData(false), InlineData(true)]
        public void MemoryStreamToEncryptedFileAndBack(bool? compress)
        {
            foreach (int length in lengths)
            {
                string encrypted = NewPath();
                MemoryStream decrypted = new MemoryStream();
                if (compress == null)
                {
                    secure.EncryptFile(new MemoryStream(Data(length)), encrypted, key, IV);
                    secure.DecryptFile(encrypted, ref decrypted, key, IV);
                }
                else
                {
                    secure.EncryptFile(new MemoryStream(Data(length)), encrypted, key, IV, compress.Value);
                    secure.DecryptFile(encrypted, ref decrypted, key, IV, compress.Value);
                }
                Assert.Equal(Data(length), decrypted.ToArray());
            }
        }

        [Theory, InlineData(null), InlineData(false), InlineData(true)]
        public void MemoryStreamToEncryptedMemoryStreamAndBack(bool? compress)
        {
            foreach (int length in lengths)
            {
                MemoryStream encrypted = new MemoryStream();
                encrypted.Write(new byte[2000]);
                // This stream is built over a fixed 2000-byte array and cannot grow; SetLength(0)
                // in DecryptFile drops the zeros, and the largest result, 1000 bytes, fits.
                MemoryStream decrypted = new MemoryStream(new byte[2000]);
                if (compress == null)
                {
                    secure.EncryptFile(new MemoryStream(Data(length)), ref encrypted, key, IV);
                    secure.DecryptFile(encrypted, ref decrypted, key, IV);
                }
                else
                {
                    secure.EncryptFile(new MemoryStream(Data(length)), ref encrypted, key, IV, compress.Value);
                    secure.DecryptFile(encrypted, ref decrypted, key, IV, compress.Value);
                }
                Assert.Equal(Data(length), decrypted.ToArray());
            }
        }

        [Theory, InlineData(null), InlineData(false), InlineData(true)]
        public void ByteArrayToEncryptedByteArrayAndBack(bool? compress)
        {
            foreach (int length in lengths)
            {
                // The arrays are empty rather than null, because null counts as a missing argument
                // (2388); their contents are replaced.
                byte[] encrypted = new byte[0];
                byte[] decrypted = new byte[0];
                if (compress == null)
                {
                    secure.EncryptFile(Data(length), ref encrypted, key, IV);
                    secure.DecryptFile(encrypted, ref decrypted, key, IV);
                }
                else
                {
                    secure.EncryptFile(Data(length), ref encrypted, key, IV, compress.Value);
                    secure.DecryptFile(encrypted, ref decrypted, key, IV, compress.Value);
                }
                Assert.Equal(Data(length), decrypted);
            }
        }

        // The text is the encrypted bytes in Base64.
        [Theory, InlineData(null), InlineData(false), InlineData(true)]
        public void FileToEncryptedTextAndBack(bool? compress)
        {
            foreach (int length in lengths)
            {
                string text = String.Empty;
                byte[] decrypted = new byte[0];
                if (compress == null)
                {
                    secure.EncryptFile(Write(Data(length)), ref text, key, IV);
                    // The Base64 text is turned back into bytes so that the byte-array form can
                    // decrypt it.
                    secure.DecryptFile(Convert.FromBase64String(text), ref decrypted, key, IV);
                }
                else
                {
                    secure.EncryptFile(Write(Data(length)), ref text, key, IV, compress.Value);
                    secure.DecryptFile(Convert.FromBase64String(text), ref decrypted, key, IV, compress.Value);
                }
                Assert.Equal(Data(length), decrypted);
            }
        }

        // UTF-8 without a mark and with one; UTF-16 little-endian (FF FE) and big-endian (FE FF) by their marks.
        [Theory]
        [InlineData(65001, false, null)]
        [InlineData(65001, true, true)]
        [InlineData(1200, true, null)]
        [InlineData(1201, true, true)]
        public void EncryptedFileToText(int codePage, bool mark, bool? decompress)
        {
            string original = "Grüße, Ζεύς ✓ €";
            Encoding encoding = Encoding.GetEncoding(codePage);
            // GetPreamble gives the encoding's byte order mark, which is written before the
            // encoded text when mark is true.
            byte[] data = (mark ? encoding.GetPreamble() : new byte[0]).Concat(encoding.GetBytes(original)).ToArray();
            string encrypted = NewPath();
            string text = String.Empty;
            if (decompress == null)
            {
                // File-to-file encryption keeps the mark as part of the data, so it is the text
                // form of DecryptFile that removes it: RemoveMark for UTF-8, its own two-byte test
                // for UTF-16.
                secure.EncryptFile(Write(data), encrypted, key, IV);
                secure.DecryptFile(encrypted, ref text, key, IV);
            }
            else
            {
                secure.EncryptFile(Write(data), encrypted, key, IV, decompress.Value);
                secure.DecryptFile(encrypted, ref text, key, IV, decompress.Value);
            }
            // Without a mark the text form falls back to UTF-8, so only UTF-8 can round trip
            // unmarked.
            Assert.Equal(original, text);
        }

        [Fact]
        public void MissingArgumentOrInputFileRaisesItsErrorID()
        {
            string missing = Path.Combine(folder, "missing");
            MemoryStream stream = new MemoryStream();
            byte[] buffer = new byte[0];
            string text = String.Empty;
            // A null path, a null IV, an empty path and a null key must each give 2388, even
            // through overloads with the flag, because the decode forms pass CCustomException on
            // without tagging it.
            Assert.IsType<CCustomException>(Error(2388u, () => secure.EncryptFile((string)null, NewPath(), key, IV)));
            Assert.IsType<CCustomException>(Error(2388u, () => secure.EncryptFile(Data(3), ref buffer, key, null, true)));
            Assert.IsType<CCustomException>(Error(2388u, () => secure.DecryptFile(String.Empty, ref stream, key, IV)));
            Assert.IsType<CCustomException>(Error(2388u, () => secure.DecryptFile(stream, NewPath(), null, IV, true)));
            // An input path that does not exist must give 2392 on both sides.
            Assert.IsType<CCustomException>(Error(2392u, () => secure.EncryptFile(missing, ref text, key, IV)));
            Assert.IsType<CCustomException>(Error(2392u, () => secure.DecryptFile(missing, NewPath(), key, IV, true)));
        }

        [Fact]
        public void WrongKeyOrDamagedDataRaisesTheMethodsErrorID()
        {
            byte[] otherKey = Encoding.ASCII.GetBytes("nmlkjihgfedcba9876543210");
            byte[] encrypted = new byte[0];
            byte[] decrypted = new byte[0];
            secure.EncryptFile(Data(100), ref encrypted, key, IV, true);
            // The same wrong key gives 2390 through the overload without the flag and 2394 through
            // the one with it, so the ID names the overload group, not the cause.
            Error(2390u, () => secure.DecryptFile(encrypted, ref decrypted, otherKey, IV));
            Error(2394u, () => secure.DecryptFile(encrypted, ref decrypted, otherKey, IV, true));
            // Dropping the first byte leaves a length that is no longer a multiple of the 8-byte
            // block, so decryption cannot complete.
            Error(2390u, () => secure.DecryptFile(new MemoryStream(encrypted.Skip(1).ToArray()), NewPath(), key, IV));
            // A 5-byte key is not a valid Triple DES key; the encode side is expected to split its
            // IDs the same way, 2389 without the flag and 2393 with it.
            Error(2389u, () => secure.EncryptFile(Data(3), ref encrypted, new byte[5], IV));
            Error(2393u, () => secure.EncryptFile(new MemoryStream(Data(3)), NewPath(), new byte[5], IV, true));
        }
    }
}
