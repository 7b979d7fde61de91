/*
 * Decrypts Triple DES data from a file, a MemoryStream or a byte array into a file, a
 * MemoryStream, a byte array or a string, and gunzips it after decryption when asked. Each public
 * DecryptFile overload forwards to the private form of the same shape, adding a decompress flag
 * (false where it has none) and the error ID that failures carry: 2390 for the overloads without
 * the flag, 2394 for those with it. Each form validates through CheckArguments and then runs
 * Decrypt, which drains its streams through ReadToEnd into the one read buffer allocated by the
 * constructor. Validation failures keep their own IDs, and other exceptions go through Rethrow.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using custom_exception;

namespace secure
{
    public class CDecode
    {
        /// <summary>
        /// ReadToEnd fills this array on every pass, so every decryption on one instance writes
        /// into the same buffer, and calls on one instance must not overlap.
        /// </summary>
        private byte[] bIn;


        public CDecode()
        {
            try
            {
                bIn = new byte[CSecureConstants.READ_SIZE];
            }
            catch
            {
                // If the allocation fails, construction fails with the library's own ID 2387
                // instead of the runtime's exception.
                CCustomException cEx = new CCustomException(2387u,
                    CSecureConstants.SECURE,
                    this.GetType().ToString() + CSecureConstants.COMMA_SPACE + "CDecode",
                    System.Environment.StackTrace.ToString());
                throw cEx;
            }
        }


        #region Decrypt

        public void DecryptFile(string filePath, string outputFileName,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV)
        {
            DecryptFile(filePath, outputFileName, cryptoService, key, IV, false, 2390u);
        }

        public void DecryptFile(string filePath, ref MemoryStream memoryStream,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV)
        {
            DecryptFile(filePath, ref memoryStream, cryptoService, key, IV, false, 2390u);
        }

        public void DecryptFile(MemoryStream memoryStream, string fileName,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV)
        {
            DecryptFile(memoryStream, fileName, cryptoService, key, IV, false, 2390u);
        }

        public void DecryptFile(MemoryStream memoryStreamIn, ref MemoryStream memoryStreamOut,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV)
        {
            DecryptFile(memoryStreamIn, ref memoryStreamOut, cryptoService, key, IV, false, 2390u);
        }

        public void DecryptFile(byte[] bufferIn, ref byte[] bufferOut,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV)
        {
            DecryptFile(bufferIn, ref bufferOut, cryptoService, key, IV, false, 2390u);
        }

        public void DecryptFile(string filePath, ref string buffer,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV)
        {
            DecryptFile(filePath, ref buffer, cryptoService, key, IV, false, 2390u);
        }

        #endregion

        #region Decrypt Decompress

        /// <summary>
        /// A failure through these overloads is tagged 2394 even when decompress is false, so the
        /// ID shows which group was called, not whether decompression ran.
        /// </summary>
        public void DecryptFile(string filePath, string outputFileName,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress)
        {
            DecryptFile(filePath, outputFileName, cryptoService, key, IV, decompress, 2394u);
        }

        public void DecryptFile(string filePath, ref MemoryStream memoryStream,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress)
        {
            DecryptFile(filePath, ref memoryStream, cryptoService, key, IV, decompress, 2394u);
        }

        public void DecryptFile(MemoryStream memoryStream, string fileName,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress)
        {
            DecryptFile(memoryStream, fileName, cryptoService, key, IV, decompress, 2394u);
        }

        public void DecryptFile(MemoryStream memoryStreamIn, ref MemoryStream memoryStreamOut,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress)
        {
            DecryptFile(memoryStreamIn, ref memoryStreamOut, cryptoService, key, IV, decompress, 2394u);
        }

        public void DecryptFile(byte[] bufferIn, ref byte[] bufferOut,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress)
        {
            DecryptFile(bufferIn, ref bufferOut, cryptoService, key, IV, decompress, 2394u);
        }

        public void DecryptFile(string filePath, ref string buffer,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress)
        {
            DecryptFile(filePath, ref buffer, cryptoService, key, IV, decompress, 2394u);
        }

        #endregion

        #region Forms

        // The file -> file form is the inverse of CEncode's, which puts no byte order mark before the data.
        private void DecryptFile(string filePath, string outputFileName,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress, uint errorID)
        {
            try
            {
                // The output name is only tested for null or empty; the file need not exist, and
                // WriteAllBytes replaces any longer earlier content.
                CheckArguments(filePath == null || filePath == String.Empty ||
                    outputFileName == null || outputFileName == String.Empty,
                    filePath, cryptoService, key, IV);
                // RemoveMark is not called here, so a mark that is part of the plaintext is kept
                // and the file round trip is byte-exact.
                File.WriteAllBytes(outputFileName,
                    Decrypt(File.ReadAllBytes(filePath), cryptoService, key, IV, decompress));
            }
            catch (CCustomException)
            {
                // A CCustomException from CheckArguments goes on untouched, so its 2388 or 2392 is
                // not replaced by this form's errorID.
                throw;
            }
            catch (Exception ex)
            {
                Rethrow(ex, errorID);
            }
        }

        private void DecryptFile(string filePath, ref MemoryStream memoryStream,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress, uint errorID)
        {
            try
            {
                // This form fills the caller's own stream instead of creating one, so a null
                // stream counts as a missing argument.
                CheckArguments(filePath == null || filePath == String.Empty || memoryStream == null,
                    filePath, cryptoService, key, IV);
                byte[] arrayOut = RemoveMark(Decrypt(File.ReadAllBytes(filePath), cryptoService, key, IV, decompress));
                // SetLength(0) discards the old contents and moves Position back to 0, so Write
                // starts at the front. For example, a stream holding 2000 bytes ends up with
                // exactly the 100 decrypted ones, and Position is left at the end.
                memoryStream.SetLength(0);
                memoryStream.Write(arrayOut, 0, arrayOut.Length);
            }
            catch (CCustomException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Rethrow(ex, errorID);
            }
        }

        private void DecryptFile(MemoryStream memoryStream, string fileName,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress, uint errorID)
        {
            try
            {
                // filePath is passed as null because this form reads no file, so the existence
                // check is skipped; ToArray takes the whole buffer whatever the stream's Position.
                CheckArguments(memoryStream == null || fileName == null || fileName == String.Empty,
                    null, cryptoService, key, IV);
                File.WriteAllBytes(fileName,
                    RemoveMark(Decrypt(memoryStream.ToArray(), cryptoService, key, IV, decompress)));
            }
            catch (CCustomException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Rethrow(ex, errorID);
            }
        }

        private void DecryptFile(MemoryStream memoryStreamIn, ref MemoryStream memoryStreamOut,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress, uint errorID)
        {
            try
            {
                CheckArguments(memoryStreamIn == null || memoryStreamOut == null,
                    null, cryptoService, key, IV);
                byte[] arrayOut = RemoveMark(Decrypt(memoryStreamIn.ToArray(), cryptoService, key, IV, decompress));
                memoryStreamOut.SetLength(0);
                memoryStreamOut.Write(arrayOut, 0, arrayOut.Length);
            }
            catch (CCustomException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Rethrow(ex, errorID);
            }
        }

        private void DecryptFile(byte[] bufferIn, ref byte[] bufferOut,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress, uint errorID)
        {
            try
            {
                CheckArguments(bufferIn == null || bufferOut == null, null, cryptoService, key, IV);
                // bufferOut is replaced by a new array, so its incoming length and contents are
                // ignored; it only has to be non-null.
                bufferOut = RemoveMark(Decrypt(bufferIn, cryptoService, key, IV, decompress));
            }
            catch (CCustomException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Rethrow(ex, errorID);
            }
        }

        // The text is read in the encoding that its leading mark names, UTF-8 where it has none.
        private void DecryptFile(string filePath, ref string buffer,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress, uint errorID)
        {
            try
            {
                // buffer must be non-null even though its value is thrown away and replaced by the
                // decoded text.
                CheckArguments(filePath == null || filePath == String.Empty || buffer == null,
                    filePath, cryptoService, key, IV);
                // RemoveMark runs before the UTF-16 tests, so a UTF-8 mark is dropped here and the
                // default UTF-8 then applies to the bytes after it.
                byte[] arrayOut = RemoveMark(Decrypt(File.ReadAllBytes(filePath), cryptoService, key, IV, decompress));
                Encoding encoding = Encoding.UTF8;
                int offset = CSecureConstants.ZERO;
                // Results shorter than two bytes, including empty ones, cannot hold a UTF-16 mark
                // and are decoded as UTF-8 from offset 0.
                if (arrayOut.Length >= CSecureConstants.UTF16_BOM_SIZE)
                {
                    if (arrayOut[0] == CSecureConstants.UTF16_BE_BOM1 && arrayOut[1] == CSecureConstants.UTF16_BE_BOM2)
                    {
                        encoding = Encoding.BigEndianUnicode;
                        // The offset skips the two mark bytes; for a 10-byte result that has a
                        // mark, GetString decodes the 8 bytes starting at offset 2.
                        offset = CSecureConstants.UTF16_BOM_SIZE;
                    }
                    else if (arrayOut[0] == CSecureConstants.UTF16_LE_BOM1 && arrayOut[1] == CSecureConstants.UTF16_LE_BOM2)
                    {
                        encoding = Encoding.Unicode;
                        offset = CSecureConstants.UTF16_BOM_SIZE;
                    }
                }
                buffer = encoding.GetString(arrayOut, offset, arrayOut.Length - offset);
            }
            catch (CCustomException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Rethrow(ex, errorID);
            }
        }

        #endregion

        #region Helpers

        // A missing argument gives 2388; an input file (filePath, where the form reads one) that does not exist gives 2392.
        private void CheckArguments(bool missing, string filePath,
            TripleDESCryptoServiceProvider cryptoService, byte[] key, byte[] IV)
        {
            // A missing argument is reported with 2388 before any file is looked at, so a null key
            // together with an absent file reports 2388.
            if (missing || cryptoService == null || key == null || IV == null)
            {
                CCustomException cEx = new CCustomException(2388u,
                    CSecureConstants.SECURE,
                    this.GetType().ToString() + CSecureConstants.COMMA_SPACE + "DecryptFile",
                    System.Environment.StackTrace.ToString());
                throw cEx;
            }

            // GetFullPath resolves a relative path against the current directory first; output
            // paths are never passed here, so only inputs must exist.
            if (filePath != null && !File.Exists(Path.GetFullPath(filePath)))
            {
                CCustomException cEx = new CCustomException(2392u,
                    CSecureConstants.SECURE,
                    this.GetType().ToString() + CSecureConstants.COMMA_SPACE + "DecryptFile",
                    System.Environment.StackTrace.ToString());
                throw cEx;
            }
        }

        // Decrypts the data and, where it was compressed before it was encrypted, decompresses it.
        private byte[] Decrypt(byte[] arrayIn,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool decompress)
        {
            // The caller's provider is changed in place and keeps this Key and IV after the call.
            cryptoService.Key = key;
            cryptoService.IV = IV;
            // Errors from the decryptor are raised while ReadToEnd reads, and they reach the
            // form's catch as ordinary exceptions carrying the form's error ID.
            byte[] arrayOut = ReadToEnd(new CryptoStream(new MemoryStream(arrayIn),
                cryptoService.CreateDecryptor(), CryptoStreamMode.Read));
            if (decompress)
            {
                // The result is decompressed after it is decrypted; the forms test for the UTF-8
                // mark afterwards, on the decompressed bytes.
                arrayOut = ReadToEnd(new GZipStream(new MemoryStream(arrayOut), CompressionMode.Decompress));
            }
            return arrayOut;
        }

        private byte[] ReadToEnd(Stream streamIn)
        {
            MemoryStream memoryStreamOut = new MemoryStream();
            int length;
            // Read can return fewer than READ_SIZE bytes before the end, so only length bytes are
            // copied on each pass, and the loop stops only when Read returns 0.
            while ((length = streamIn.Read(bIn, 0, CSecureConstants.READ_SIZE)) > 0)
            {
                memoryStreamOut.Write(bIn, 0, length);
            }
            // CryptoStream and GZipStream close the stream they wrap by default, so the inner
            // MemoryStream is closed here too.
            streamIn.Close();
            return memoryStreamOut.ToArray();
        }

        // Takes off the UTF-8 byte order mark that CEncode puts before the data.
        private byte[] RemoveMark(byte[] arrayIn)
        {
            // Arrays shorter than three bytes are returned as they are, so the index tests never
            // run past the end.
            if (arrayIn.Length < CSecureConstants.UTF8_BOM_SIZE ||
                arrayIn[0] != CSecureConstants.UTF8_BOM1 ||
                arrayIn[1] != CSecureConstants.UTF8_BOM2 ||
                arrayIn[2] != CSecureConstants.UTF8_BOM3)
            {
                // The same array instance comes back, not a copy.
                return arrayIn;
            }

            // For example, a 7-byte array that starts with the mark becomes the 4 bytes after it.
            byte[] arrayOut = new byte[arrayIn.Length - CSecureConstants.UTF8_BOM_SIZE];
            Array.Copy(arrayIn, CSecureConstants.UTF8_BOM_SIZE, arrayOut, 0, arrayOut.Length);
            return arrayOut;
        }

        // Puts the decode's error ID before the Source of a failure that has none, then throws it again.
        private void Rethrow(Exception ex, uint errorID)
        {
            // A Source that already starts with digits and a pipe keeps its ID; any other Source S
            // becomes "errorID|S", for example "2390|S".
            if (!CCustomException.CheckErrorIDExsists(ex))
            {
                ex.Source = errorID.ToString() +
                    CSecureConstants.PIPE +
                    ex.Source;
            }
            // This throws through ExceptionDispatchInfo, which keeps the original stack trace.
            CCustomException.Rethrow(ex);
        }

        #endregion
    }
}
