/*
 * Encrypts data with a caller-supplied TripleDES provider, key and IV, taking input from a file
 * path, a MemoryStream or a byte array and writing to a file, a MemoryStream, a byte array or a
 * Base64 string. Most overloads first prepend the UTF-8 byte order mark, and the compress variants
 * gzip the bytes, then everything goes through a CryptoStream in READ_SIZE chunks, ending with
 * FlushFinalBlock to emit the padded last block. When compression is on, encryption runs after
 * compression, so a reader must decrypt, then decompress, then drop the marker where one was
 * added. The overloads reuse the instance fields for streams, buffers and counters, so each call
 * overwrites what the previous call left there. Argument and missing-file errors surface as
 * CCustomException, and other exceptions get an error code prefixed to their Source before
 * CCustomException.Rethrow.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using custom_exception;

namespace secure
{
    /// <summary>
    /// Holds per-call working state in fields rather than locals, so one instance carries the
    /// streams, buffers and counters of whichever EncryptFile call ran last.
    /// </summary>
    public class CEncode
    {
        /// <summary>
        /// Set by the overloads that read from a path; the general catch closes it when non-null,
        /// so it may still refer to a stream from an earlier call, and closing an already closed
        /// FileStream does nothing.
        /// </summary>
        private FileStream fileIn;
        /// <summary>
        /// Set by the overloads that write to a path and closed by both the normal path and the
        /// general catch.
        /// </summary>
        private FileStream fileOut;
        /// <summary>
        /// Source stream for the chunked loops; in the MemoryStream-input overloads it is the
        /// caller's own stream, so it is not closed here.
        /// </summary>
        private MemoryStream bufferIn;
        /// <summary>
        /// Output stream of the in-memory overloads, always the caller's MemoryStream, which is
        /// left open for the caller to read.
        /// </summary>
        private MemoryStream bufferOut;
        private CryptoStream cryptoStream;
        /// <summary>
        /// Plaintext staging array: the three marker bytes followed by the payload, and it is what
        /// gets compressed or encrypted.
        /// </summary>
        private byte[] byteIn;
        /// <summary>
        /// Fixed chunk buffer of READ_SIZE bytes, allocated once in the constructor and reused by
        /// every uncompressed chunk loop; the compressed branches allocate their own local buffers
        /// instead.
        /// </summary>
        private byte[] bIn;
        /// <summary>
        /// Running count of bytes handed to the CryptoStream; each loop stops once it reaches
        /// totalLen or the staging array length.
        /// </summary>
        private long rdlen;
        private long totalLen;
        /// <summary>
        /// Byte count returned by the latest Read, passed straight to CryptoStream.Write so a short
        /// last chunk is written without trailing garbage.
        /// </summary>
        private int length;


        /// <summary>
        /// Allocates the shared chunk buffer; any failure while doing so is reported as
        /// CCustomException with code 2386 instead of the runtime's own exception.
        /// </summary>
        public CEncode()
        {
            try
            {
                // Sized once here, so every chunked read in this class is capped at READ_SIZE
                // bytes.
                bIn = new byte[CSecureConstants.READ_SIZE];
                rdlen = 0;
            }
            catch
            {
                CCustomException cEx = new CCustomException(2386u,
                    "Secure",
                    this.GetType().ToString() + ", CEncode",
                    System.Environment.StackTrace.ToString());
                throw cEx;
            }
        }


        /// <summary>
        /// File-to-file encryption that streams the file straight through the cipher without adding
        /// a byte order mark, so the decrypted result equals the original file byte for byte.
        /// </summary>
        public void EncryptFile(string filePath, string outputFileName,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV)
        {
            try
            {
                // Code 2388 covers any null or empty argument; the key and IV are checked only for
                // null here, and their lengths are left to the provider setters.
                if (filePath == null || filePath == String.Empty ||
                    outputFileName == null || outputFileName == String.Empty ||
                    cryptoService == null || key == null || IV == null)
                {
                    CCustomException cEx = new CCustomException(
                        2388u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                // Code 2392 is raised when the input path does not exist, before any stream is
                // opened or any output file is created.
                if (!File.Exists(Path.GetFullPath(filePath)))
                {
                    CCustomException cEx = new CCustomException(
                        2392u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                // Both counters are reset because they are fields left over from any previous call
                // on this instance.
                rdlen = length = 0;
				fileIn = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // OpenOrCreate does not truncate an existing file, so the SetLength(0) that
                // follows is needed, or a shorter ciphertext would leave old bytes at the end.
                fileOut = new FileStream(outputFileName, FileMode.OpenOrCreate, FileAccess.Write);
                fileOut.SetLength(0);
				totalLen = fileIn.Length;
				// The caller's provider keeps this key and IV after the call returns, since they
				// are assigned to it directly.
				cryptoService.Key = key;
				cryptoService.IV = IV;
				cryptoStream = new CryptoStream(fileOut, cryptoService.CreateEncryptor(), CryptoStreamMode.Write);

				// Reads at most READ_SIZE bytes per pass; with a READ_SIZE of 4096, for example, a
				// 10000-byte file is written in chunks of 4096, 4096 and 1808.
				while (rdlen < totalLen)
				{
					length = fileIn.Read(bIn, 0, CSecureConstants.READ_SIZE);
					cryptoStream.Write(bIn, 0, length);
					rdlen += length;
				}
				// Emits the last padded block; with the provider's default PKCS7 padding and
				// 8-byte blocks, a 10000-byte input gives 10008 bytes, because an exact multiple
				// still gets a full padding block.
				cryptoStream.FlushFinalBlock();
				// Both files are closed only after the final block is flushed, so the ciphertext
				// on disk is complete.
				fileIn.Close();
				fileOut.Close();
            }
            catch (CCustomException cEx)
            {
                // Argument and missing-file errors raised above pass through unchanged, without
                // the Source tagging applied below.
                throw cEx;
            }
            catch (Exception ex)
            {
                // Either stream may be null or already open when the failure happens, so each is
                // closed only if it was assigned.
                if (fileIn != null)
                {
                    fileIn.Close();
                }

                if (fileOut != null)
                {
                    fileOut.Close();
                }

                // Only exceptions that CheckErrorIDExsists rejects get tagged; a Source of
                // "mscorlib", for example, becomes "2389|mscorlib".
                if (!CCustomException.CheckErrorIDExsists(ex))
                {
                    ex.Source = 2389u.ToString() +
                        "|" +
                        ex.Source;
                }
                CCustomException.Rethrow(ex);
            }
        }




		/// <summary>
		/// Reads a file, prepends the UTF-8 marker and encrypts into the caller's MemoryStream,
		/// which is first resized and rewound so the ciphertext starts at position 0.
		/// </summary>
		public void EncryptFile(string filePath, ref MemoryStream memoryStream,
			TripleDESCryptoServiceProvider cryptoService,
			byte[] key, byte[] IV)
		{
            try
            {
                if (filePath == null || filePath == String.Empty ||
                    memoryStream == null || cryptoService == null ||
                    key == null || IV == null)
                {
                    CCustomException cEx = new CCustomException(2388u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                if (!File.Exists(Path.GetFullPath(filePath)))
                {
                    CCustomException cEx = new CCustomException(2392u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                rdlen = length = 0;
				fileIn = new FileStream(filePath, FileMode.Open, FileAccess.Read);
				
                // The field now aliases the caller's stream, so every write below lands directly
                // in the object the caller passed.
                bufferOut = memoryStream;		//this is the output stream in memory

				// Plaintext length counts the marker; for a 13-byte file, for example, totalLen is
				// 13 plus UTF8_BOM_SIZE.
				totalLen = fileIn.Length + CSecureConstants.UTF8_BOM_SIZE;
				// The stream is pre-sized to the plaintext length and rewound; because padded
				// ciphertext is always longer than the plaintext, the writes run past this length
				// and the final length equals the ciphertext length.
				bufferOut.SetLength(totalLen);
				bufferOut.Position = 0;
				cryptoService.Key = key;
				cryptoService.IV = IV;
				byte[] bInL = new byte[totalLen];
				// The whole file is read in one call; Convert.ToInt32 throws OverflowException for
				// a file longer than Int32.MaxValue bytes, and the general catch tags it with
				// 2389.
				fileIn.Read(bInL, 0, Convert.ToInt32(fileIn.Length));
				byteIn = new byte[totalLen];
				byteIn[0] = 0xEF;		// UTF-8 byte order mark
				byteIn[1] = 0xBB;
				byteIn[2] = 0xBF;
				// The payload lands just after the marker bytes, at offset UTF8_BOM_SIZE, so the
				// marker is the first thing encrypted.
				Array.Copy(bInL, 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, fileIn.Length);
				bufferIn = new MemoryStream(byteIn);
				// The CryptoStream is never closed, because closing it would also close the
				// caller's MemoryStream; FlushFinalBlock alone completes the ciphertext.
				cryptoStream = new CryptoStream(bufferOut, cryptoService.CreateEncryptor(), CryptoStreamMode.Write);

				while (rdlen < totalLen)
				{
					length = bufferIn.Read(bIn, 0, CSecureConstants.READ_SIZE);
					cryptoStream.Write(bIn, 0, length);	
					rdlen += length;
				}
				cryptoStream.FlushFinalBlock();
				// The caller's stream is left positioned at the end of the ciphertext, so the
				// caller must rewind it before reading.
				fileIn.Close();
            }
            catch (CCustomException cEx)
            {
                throw cEx;
            }
            catch (Exception ex)
            {
                if (fileIn != null)
                {
                    fileIn.Close();
                }

                if (!CCustomException.CheckErrorIDExsists(ex))
                {
                    ex.Source = 2389u.ToString() +
                        "|" +
                        ex.Source;
                }
                CCustomException.Rethrow(ex);
            }
		}


		/// <summary>
		/// Encrypts the full contents of a MemoryStream, with the UTF-8 marker prepended, into a
		/// file that is created or truncated first.
		/// </summary>
		public void EncryptFile(MemoryStream memoryStream, string outputFileName, 
			TripleDESCryptoServiceProvider cryptoService,
			byte[] key, byte[] IV)
		{
            try
            {
                if (memoryStream == null || outputFileName == null ||
                    outputFileName == String.Empty || cryptoService == null ||
                    key == null || IV == null)
                {
                    CCustomException cEx = new CCustomException(2388u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                rdlen = length = 0;
				fileOut = new FileStream(outputFileName, FileMode.OpenOrCreate, FileAccess.Write);
				fileOut.SetLength(0);
				// The length is taken from the whole stream, not from its Position, which matches
				// ToArray below, since ToArray returns all bytes whatever the current position.
				totalLen = memoryStream.Length;
				memoryStream.SetLength(memoryStream.Length);
				// The staging array holds the marker plus the stream contents; a 20-byte stream,
				// for example, gives a 20 plus UTF8_BOM_SIZE byte array.
				byteIn = new byte[totalLen + CSecureConstants.UTF8_BOM_SIZE];
				byteIn[0] = 0xEF;		// UTF-8 byte order mark
				byteIn[1] = 0xBB;
				byteIn[2] = 0xBF;
				Array.Copy(memoryStream.ToArray(), 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, memoryStream.Length);
				cryptoService.Key = key;
				cryptoService.IV = IV;
				bufferIn = new MemoryStream(byteIn);
				cryptoStream = new CryptoStream(fileOut, cryptoService.CreateEncryptor(), CryptoStreamMode.Write);

				// The loop is bounded by the staging array length, so the marker bytes are counted
				// along with the payload.
				while (rdlen < byteIn.Length)
				{
					length = bufferIn.Read(bIn,0,CSecureConstants.READ_SIZE);
					cryptoStream.Write(bIn, 0, length);
					rdlen += length;
				}
				cryptoStream.FlushFinalBlock();
				// Only the output file is closed; the caller's input stream is left open and its
				// position is not changed.
				fileOut.Close();
            }
            catch (CCustomException cEx)
            {
                throw cEx;
            }
            catch (Exception ex)
            {
                if (fileOut != null)
                {
                    fileOut.Close();
                }

                if (!CCustomException.CheckErrorIDExsists(ex))
                {
                    ex.Source = 2389u.ToString() +
                        "|" +
                        ex.Source;
                }
                CCustomException.Rethrow(ex);
            }
		}


		/// <summary>
		/// MemoryStream-to-MemoryStream encryption with the UTF-8 marker prepended; the output
		/// stream is resized and rewound before the cipher writes into it.
		/// </summary>
		public void EncryptFile(MemoryStream memoryStreamIn, ref MemoryStream memoryStreamOut,
			TripleDESCryptoServiceProvider cryptoService,
			byte[] key, byte[] IV)
		{
            try
            {
                if (memoryStreamIn == null || memoryStreamOut == null ||
                    cryptoService == null || key == null || IV == null)
                {
                    CCustomException cEx = new CCustomException(2388u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                rdlen = length = 0;
				bufferIn = memoryStreamIn;
				// The input and output fields alias the caller's streams, so passing the same
				// stream for both would overwrite the input while it is being encrypted.
				bufferOut = memoryStreamOut;
				totalLen = bufferIn.Length;
				// The output is pre-sized to marker plus payload, and that same length then sizes
				// the staging array on the next lines.
				bufferOut.SetLength(totalLen + CSecureConstants.UTF8_BOM_SIZE);
				bufferOut.Position = 0;
				byteIn = new byte[bufferOut.Length];
				byteIn[0] = 0xEF;		// UTF-8 byte order mark
				byteIn[1] = 0xBB;
				byteIn[2] = 0xBF;
				// ToArray copies the input before the output is written, and it ignores the
				// input's Position, so the whole stream is always encrypted.
				Array.Copy(bufferIn.ToArray(), 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, bufferIn.Length);
				cryptoService.Key = key;
				cryptoService.IV = IV;
				// A separate local stream over the staging array is read here, so the caller's
				// input stream is not advanced.
				MemoryStream memoryStream_In = new MemoryStream(byteIn);
				cryptoStream = new CryptoStream(bufferOut, cryptoService.CreateEncryptor(), CryptoStreamMode.Write);

				while (rdlen < byteIn.Length)
				{
					length = memoryStream_In.Read(bIn,0,CSecureConstants.READ_SIZE);
					cryptoStream.Write(bIn,0,length);
					rdlen += length;
				}
				// The cipher stream stays open so the caller's output stream is not closed; its
				// position ends after the last ciphertext byte.
				cryptoStream.FlushFinalBlock();
            }
            catch (CCustomException cEx)
            {
                throw cEx;
            }
            catch (Exception ex)
            {
                if (!CCustomException.CheckErrorIDExsists(ex))
                {
                    ex.Source = 2389u.ToString() +
                        "|" +
                        ex.Source;
                }
                CCustomException.Rethrow(ex);
            }
		}


		/// <summary>
		/// Array-to-array encryption with the UTF-8 marker prepended; the result replaces the
		/// caller's array reference.
		/// </summary>
		public void EncryptFile(byte[] bufferIn, ref byte[] bufferOut,
			TripleDESCryptoServiceProvider cryptoService,
			byte[] key, byte[] IV)
		{
            try
            {
                // bufferOut has to be non-null on entry even though its contents are discarded and
                // replaced by a new array.
                if (bufferIn == null || bufferOut == null || cryptoService == null ||
                    key == null || IV == null)
                {
                    CCustomException cEx = new CCustomException(2388u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                rdlen = length = 0;
				totalLen = bufferIn.Length + CSecureConstants.UTF8_BOM_SIZE;
				cryptoService.Key = key;
				cryptoService.IV = IV;
				byteIn = new byte[totalLen];
				byteIn[0] = 0xEF;		// UTF-8 byte order mark
				byteIn[1] = 0xBB;
				byteIn[2] = 0xBF;
				Array.Copy(bufferIn, 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, bufferIn.Length);
				MemoryStream memoryStream_In = new MemoryStream(byteIn);
				MemoryStream memoryStream_Out = new MemoryStream();
				// Pre-sizing to the plaintext length is harmless, because the writes start at
				// position 0 and the padded ciphertext always ends beyond it.
				memoryStream_Out.SetLength(byteIn.Length);
				cryptoStream = new CryptoStream(memoryStream_Out, cryptoService.CreateEncryptor(),CryptoStreamMode.Write);

				while (rdlen < totalLen)
				{
					length = memoryStream_In.Read(this.bIn,0,CSecureConstants.READ_SIZE);
					cryptoStream.Write(this.bIn,0,length);
					rdlen += length;
				}
				cryptoStream.FlushFinalBlock();
				// ToArray returns the stream's full length, which after the flush is exactly the
				// ciphertext length.
				bufferOut = memoryStream_Out.ToArray();
            }
            catch (CCustomException cEx)
            {
                throw cEx;
            }
            catch (Exception ex)
            {
                if (!CCustomException.CheckErrorIDExsists(ex))
                {
                    ex.Source = 2389u.ToString() +
                        "|" +
                        ex.Source;
                }
                CCustomException.Rethrow(ex);
            }
		}


		/// <summary>
		/// Encrypts a file with the UTF-8 marker prepended and returns the ciphertext as a Base64
		/// string through the ref parameter.
		/// </summary>
		public void EncryptFile(string fileName, ref string buffer,
			TripleDESCryptoServiceProvider cryptoService,
			byte[] key, byte[] IV)
		{
            try
            {
                // The string passed in as buffer must be non-null, even though its value is only
                // overwritten.
                if (fileName == null || fileName == String.Empty || buffer == null ||
                    cryptoService == null || key == null || IV == null)
                {
                    CCustomException cEx = new CCustomException(2388u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                if (!File.Exists(Path.GetFullPath(fileName)))
                {
                    CCustomException cEx = new CCustomException(2392u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                fileIn = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				rdlen = length = 0;
                totalLen = fileIn.Length + CSecureConstants.UTF8_BOM_SIZE;
				cryptoService.Key = key;
				cryptoService.IV = IV;
				byte[] bInL = new byte[totalLen];
				// Same single-call read as the MemoryStream overload; files over Int32.MaxValue
				// bytes fail in Convert.ToInt32 and are tagged with 2389.
				fileIn.Read(bInL,0,Convert.ToInt32(fileIn.Length));
				byteIn = new byte [totalLen];
				byteIn[0] = 0xEF;		// UTF-8 byte order mark
				byteIn[1] = 0xBB;
				byteIn[2] = 0xBF;
				Array.Copy(bInL, 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, fileIn.Length);
				MemoryStream memoryStream_In = new MemoryStream(byteIn);
				MemoryStream memoryStream_Out = new MemoryStream();
				cryptoStream = new CryptoStream(memoryStream_Out, cryptoService.CreateEncryptor(), CryptoStreamMode.Write);
				while (rdlen < totalLen)
				{
					length = memoryStream_In.Read(this.bIn,0,CSecureConstants.READ_SIZE);
					cryptoStream.Write(this.bIn,0,length);
					rdlen += length;
				}
				cryptoStream.FlushFinalBlock();
				// Base64 turns every 3 ciphertext bytes into 4 characters, so a 16-byte
				// ciphertext, for example, becomes a 24-character string.
				buffer = Convert.ToBase64String(memoryStream_Out.ToArray());
				fileIn.Close();
            }
            catch (CCustomException cEx)
            {
                throw cEx;
            }
            catch (Exception ex)
            {
                if (fileIn != null)
                {
                    fileIn.Close();
                }

                if (!CCustomException.CheckErrorIDExsists(ex))
                {
                    ex.Source = 2389u.ToString() +
                        "|" +
                        ex.Source;
                }
                CCustomException.Rethrow(ex);
            }
		}


        /// <summary>
        /// File-to-file encryption with optional gzip; the compressed path adds no byte order mark,
        /// and errors are tagged 2393 rather than 2389.
        /// </summary>
        public void EncryptFile(string filePath, string outputFileName,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool compress)
        {
            try
            {
                if (filePath == null || filePath == String.Empty ||
                    outputFileName == null || outputFileName == String.Empty ||
                    cryptoService == null || key == null || IV == null)
                {
                    CCustomException cEx = new CCustomException(
                        2388u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                if (!File.Exists(Path.GetFullPath(filePath)))
                {
                    CCustomException cEx = new CCustomException(
                        2392u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                // The compressed path loads the whole file into memory, while the uncompressed
                // path streams it in chunks.
                if (compress)
                {
                    fileIn = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    byte[] arrayIn = new byte[fileIn.Length];
                    // The input is closed right after this single read, because nothing further is
                    // needed from it.
                    fileIn.Read(arrayIn, 0, arrayIn.Length);
                    fileIn.Close();
                    MemoryStream ms = new MemoryStream();
                    GZipStream gZipStream = new GZipStream(ms, CompressionMode.Compress);
                    gZipStream.Write(arrayIn, 0, arrayIn.Length);
                    // Closing the GZipStream writes the gzip trailer into ms; ToArray must come
                    // after this call, or the compressed data would be incomplete.
                    gZipStream.Close();
                    byte[] arrayComp = null;
                    arrayComp = ms.ToArray();

                    long rdlenL = 0;
                    int lengthL = 0;
                    // Local counters and buffers are used here, so this branch leaves the shared
                    // counter fields untouched.
                    long totalLenL = arrayComp.Length;
                    byte[] arrayOut = null;
                    byte[] bInL = new byte[CSecureConstants.READ_SIZE];
                    MemoryStream memoryStreamInL = new MemoryStream(arrayComp);
                    MemoryStream memoryStreamOutL = new MemoryStream();
                    memoryStreamOutL.SetLength(0);
                    cryptoService.Key = key;
                    cryptoService.IV = IV;
                    // The compressed bytes, not the original file, are what the cipher encrypts.
                    CryptoStream cryptoStreamL = new CryptoStream(memoryStreamOutL,cryptoService.CreateEncryptor(), CryptoStreamMode.Write);
                    while(rdlenL < totalLenL)                    
				    {
					    lengthL = memoryStreamInL.Read(bInL, 0, CSecureConstants.READ_SIZE);
					    cryptoStreamL.Write(bInL, 0, lengthL);
					    rdlenL += lengthL;
				    }
				    cryptoStreamL.FlushFinalBlock();
					// The whole ciphertext is built in memory first, so the output file is created
					// only after encryption has succeeded.
					arrayOut = memoryStreamOutL.ToArray();
                    // FileMode.Create truncates any existing file, so no extra SetLength is needed
                    // in this branch.
                    fileOut = new FileStream(outputFileName, FileMode.Create, FileAccess.Write);
                    fileOut.Write(arrayOut, 0, arrayOut.Length);
                    fileOut.Close();
                    
                }
                else
                {
                    // Without compression this branch matches the first file-to-file overload,
                    // writing no marker and streaming in READ_SIZE chunks.
                    rdlen = length = 0;
                    fileIn = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    fileOut = new FileStream(outputFileName, FileMode.Create, FileAccess.Write);
                    fileOut.SetLength(0);
                    totalLen = fileIn.Length;
                    cryptoService.Key = key;
                    cryptoService.IV = IV;
                    cryptoStream = new CryptoStream(fileOut, cryptoService.CreateEncryptor(), CryptoStreamMode.Write);

                    while (rdlen < totalLen)
                    {
                        length = fileIn.Read(bIn, 0, CSecureConstants.READ_SIZE);
                        cryptoStream.Write(bIn, 0, length);
                        rdlen += length;
                    }
                    cryptoStream.FlushFinalBlock();
                    fileIn.Close();
                    fileOut.Close();
                }
            }
            catch (CCustomException cEx)
            {
                throw cEx;
            }
            catch (Exception ex)
            {
                if (fileIn != null)
                {
                    fileIn.Close();
                }

                if (fileOut != null)
                {
                    fileOut.Close();
                }

                if (!CCustomException.CheckErrorIDExsists(ex))
                {
                    // The compress-capable overloads tag untagged exceptions with 2393, so the
                    // prefix shows which overload family failed.
                    ex.Source = 2393u.ToString() +
                        "|" +
                        ex.Source;
                }
                CCustomException.Rethrow(ex);
            }
        }




        /// <summary>
        /// Reads a file, prepends the UTF-8 marker, optionally gzips, and encrypts into the
        /// caller's MemoryStream.
        /// </summary>
        public void EncryptFile(string filePath, ref MemoryStream memoryStream,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool compress)
        {

            try
            {
                if (filePath == null || filePath == String.Empty ||
                    memoryStream == null || cryptoService == null ||
                    key == null || IV == null)
                {
                    CCustomException cEx = new CCustomException(2388u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                if (!File.Exists(Path.GetFullPath(filePath)))
                {
                    CCustomException cEx = new CCustomException(2392u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                if (compress)
                {
                    fileIn = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    bufferOut = memoryStream;		//this is the output stream in memory

                    totalLen = fileIn.Length + CSecureConstants.UTF8_BOM_SIZE;
                    // This pre-size is overwritten later, since the stream is cleared with
                    // SetLength(0) before the ciphertext is copied in.
                    bufferOut.SetLength(totalLen + CSecureConstants.UTF8_BOM_SIZE);
                    cryptoService.Key = key;
                    cryptoService.IV = IV;
                    byte[] bInL = new byte[totalLen];
                    fileIn.Read(bInL, 0, Convert.ToInt32(fileIn.Length));
                    byteIn = new byte[totalLen];
                    byteIn[0] = 0xEF;		// UTF-8 byte order mark
                    byteIn[1] = 0xBB;
                    byteIn[2] = 0xBF;
                    Array.Copy(bInL, 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, fileIn.Length);

                    MemoryStream ms = new MemoryStream();
                    GZipStream gZipStream = new GZipStream(ms, CompressionMode.Compress);
                    // Here the marker is compressed together with the payload, so after
                    // decompression the data still starts with the marker bytes.
                    gZipStream.Write(byteIn, 0, byteIn.Length);
                    gZipStream.Close();
                    byte[] arrayComp = null;
                    arrayComp = ms.ToArray();
                    long rdlenL = 0;
                    int lengthL = 0;
                    byte[] bufferInL = new byte[CSecureConstants.READ_SIZE];
                    MemoryStream memoryStreamInL = new MemoryStream(arrayComp);
                    MemoryStream memoryStreamOutL = new MemoryStream();
                    memoryStreamOutL.SetLength(0);
                    // The provider's key and IV are set above, before this encryptor is created
                    // from them.
                    CryptoStream cryptoStreamL = new CryptoStream(memoryStreamOutL, cryptoService.CreateEncryptor(), CryptoStreamMode.Write);

                    while (rdlenL < arrayComp.Length)
                    {
                        lengthL = memoryStreamInL.Read(bufferInL, 0, CSecureConstants.READ_SIZE);
                        cryptoStreamL.Write(bufferInL, 0, lengthL);
                        rdlenL += lengthL;
                    }
                    cryptoStreamL.FlushFinalBlock();
                    // Clearing the length also pulls Position back to 0 if it was further along,
                    // so WriteTo puts the ciphertext at the start and leaves Position at its end.
                    bufferOut.SetLength(0);
                    memoryStreamOutL.WriteTo(bufferOut);
                    fileIn.Close();
                }
                else
                {
                    // Without compression this branch matches the earlier file-to-MemoryStream
                    // overload step for step.
                    rdlen = length = 0;
                    fileIn = new FileStream(filePath, FileMode.Open, FileAccess.Read);

                    bufferOut = memoryStream;		//this is the output stream in memory

                    totalLen = fileIn.Length + CSecureConstants.UTF8_BOM_SIZE;
                    bufferOut.SetLength(totalLen);
                    bufferOut.Position = 0;
                    cryptoService.Key = key;
                    cryptoService.IV = IV;
                    byte[] bInL = new byte[totalLen];
                    fileIn.Read(bInL, 0, Convert.ToInt32(fileIn.Length));
                    byteIn = new byte[totalLen];
                    byteIn[0] = 0xEF;		// UTF-8 byte order mark
                    byteIn[1] = 0xBB;
                    byteIn[2] = 0xBF;
                    Array.Copy(bInL, 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, fileIn.Length);
                    bufferIn = new MemoryStream(byteIn);
                    cryptoStream = new CryptoStream(bufferOut, cryptoService.CreateEncryptor(), CryptoStreamMode.Write);

                    while (rdlen < totalLen)
                    {
                        length = bufferIn.Read(bIn, 0, CSecureConstants.READ_SIZE);
                        cryptoStream.Write(bIn, 0, length);
                        rdlen += length;
                    }
                    cryptoStream.FlushFinalBlock();
                    fileIn.Close();
                }
            }
            catch (CCustomException cEx)
            {
                throw cEx;
            }
            catch (Exception ex)
            {
                if (fileIn != null)
                {
                    fileIn.Close();
                }

                if (!CCustomException.CheckErrorIDExsists(ex))
                {
                    ex.Source = 2393u.ToString() +
                        "|" +
                        ex.Source;
                }
                CCustomException.Rethrow(ex);
            }
        }


        /// <summary>
        /// Encrypts a MemoryStream's full contents, with the UTF-8 marker prepended and optional
        /// gzip, into a file that is truncated first.
        /// </summary>
        public void EncryptFile(MemoryStream memoryStream, string outputFileName,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool compress)
        {
            try
            {
                if (memoryStream == null || outputFileName == null ||
                    outputFileName == String.Empty || cryptoService == null ||
                    key == null || IV == null)
                {
                    CCustomException cEx = new CCustomException(2388u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }
                if (compress)
                {

                    // The output file is opened and emptied before compression starts, so a later
                    // failure leaves it empty or partial; the general catch closes it.
                    fileOut = new FileStream(outputFileName, FileMode.OpenOrCreate, FileAccess.Write);
                    fileOut.SetLength(0);
                    totalLen = memoryStream.Length;
                    memoryStream.SetLength(memoryStream.Length);
                    byteIn = new byte[totalLen + CSecureConstants.UTF8_BOM_SIZE];
                    byteIn[0] = 0xEF;		// UTF-8 byte order mark
                    byteIn[1] = 0xBB;
                    byteIn[2] = 0xBF;
                    Array.Copy(memoryStream.ToArray(), 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, memoryStream.Length);

                    cryptoService.Key = key;
                    cryptoService.IV = IV;
                    MemoryStream ms = new MemoryStream();
                    GZipStream gZipStream = new GZipStream(ms, CompressionMode.Compress);
                    // The marker is compressed together with the payload, matching the other
                    // compress overloads that add a marker.
                    gZipStream.Write(byteIn, 0, byteIn.Length);
                    gZipStream.Close();
                    byte[] arrayComp = null;
                    arrayComp = ms.ToArray();
                    long rdlenL = 0;
                    int lengthL = 0;
                    long totalLenL = arrayComp.Length;
                    byte[] arrayOut = null;
                    byte[] bInL = new byte[CSecureConstants.READ_SIZE];
                    MemoryStream memoryStreamInL = new MemoryStream(arrayComp);
                    MemoryStream memoryStreamOutL = new MemoryStream();
                    memoryStreamOutL.SetLength(0);
                    CryptoStream cryptoStreamL = new CryptoStream(memoryStreamOutL, 
                        cryptoService.CreateEncryptor(), CryptoStreamMode.Write);
                    while (rdlenL < totalLenL)
                    {
                        lengthL = memoryStreamInL.Read(bInL, 0, CSecureConstants.READ_SIZE);
                        cryptoStreamL.Write(bInL, 0, lengthL);
                        rdlenL += lengthL;
                    }
                    cryptoStreamL.FlushFinalBlock();
                    arrayOut = memoryStreamOutL.ToArray();
                    // The ciphertext is written in one call after it has been fully built in
                    // memory.
                    fileOut.Write(arrayOut, 0, arrayOut.Length);
                    fileOut.Close();

                }
                else
                {
                    // Without compression this branch matches the earlier MemoryStream-to-file
                    // overload.
                    rdlen = length = 0;
                    fileOut = new FileStream(outputFileName, FileMode.OpenOrCreate, FileAccess.Write);
                    fileOut.SetLength(0);
                    totalLen = memoryStream.Length;
                    memoryStream.SetLength(memoryStream.Length);
                    byteIn = new byte[totalLen + CSecureConstants.UTF8_BOM_SIZE];
                    byteIn[0] = 0xEF;		// UTF-8 byte order mark
                    byteIn[1] = 0xBB;
                    byteIn[2] = 0xBF;
                    Array.Copy(memoryStream.ToArray(), 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, memoryStream.Length);
                    cryptoService.Key = key;
                    cryptoService.IV = IV;
                    bufferIn = new MemoryStream(byteIn);
                    cryptoStream = new CryptoStream(fileOut, cryptoService.CreateEncryptor(), CryptoStreamMode.Write);

                    while (rdlen < byteIn.Length)
                    {
                        length = bufferIn.Read(bIn, 0, CSecureConstants.READ_SIZE);
                        cryptoStream.Write(bIn, 0, length);
                        rdlen += length;
                    }
                    cryptoStream.FlushFinalBlock();
                    fileOut.Close();
                }
            }
            catch (CCustomException cEx)
            {
                throw cEx;
            }
            catch (Exception ex)
            {
                if (fileOut != null)
                {
                    fileOut.Close();
                }

                if (!CCustomException.CheckErrorIDExsists(ex))
                {
                    ex.Source = 2393u.ToString() +
                        "|" +
                        ex.Source;
                }
                CCustomException.Rethrow(ex);
            }
        }


        /// <summary>
        /// MemoryStream-to-MemoryStream encryption with the UTF-8 marker prepended and optional
        /// gzip before the cipher.
        /// </summary>
        public void EncryptFile(MemoryStream memoryStreamIn, ref MemoryStream memoryStreamOut,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool compress)
        {
            try
            {
                if (memoryStreamIn == null || memoryStreamOut == null ||
                    cryptoService == null || key == null || IV == null)
                {
                    CCustomException cEx = new CCustomException(2388u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }
                if (compress)
                {
                    bufferIn = memoryStreamIn;
                    bufferOut = memoryStreamOut;
                    totalLen = bufferIn.Length;
                    // This pre-size only serves to size byteIn below; the compressed branch clears
                    // the output again before encrypting.
                    bufferOut.SetLength(totalLen + CSecureConstants.UTF8_BOM_SIZE);
                    byteIn = new byte[bufferOut.Length];
                    byteIn[0] = 0xEF;		// UTF-8 byte order mark
                    byteIn[1] = 0xBB;
                    byteIn[2] = 0xBF;
                    // The input is copied in full before anything is written to the output, but
                    // the two must still be different streams, because the output is truncated
                    // below.
                    Array.Copy(bufferIn.ToArray(), 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, bufferIn.Length);
                    cryptoService.Key = key;
                    cryptoService.IV = IV;

                    MemoryStream ms = new MemoryStream();
                    GZipStream gZipStream = new GZipStream(ms, CompressionMode.Compress);
                    gZipStream.Write(byteIn, 0, byteIn.Length);
                    gZipStream.Close();
                    byte[] arrayComp = null;
                    arrayComp = ms.ToArray();

                    long rdlenL = 0;
                    int lengthL = 0;
                    long totalLenL = arrayComp.Length;
                    byte[] bInL = new byte[CSecureConstants.READ_SIZE];
                    MemoryStream memoryStreamInL = new MemoryStream(arrayComp);
                    // Truncating the caller's output stream also moves its position back to 0 if
                    // it was further along, so the cipher writes start at offset 0.
                    bufferOut.SetLength(0);
                    CryptoStream cryptoStreamL = new CryptoStream(bufferOut, cryptoService.CreateEncryptor(),
                        CryptoStreamMode.Write);
                    while (rdlenL < totalLenL)
                    {
                        lengthL = memoryStreamInL.Read(bInL, 0, CSecureConstants.READ_SIZE);
                        cryptoStreamL.Write(bInL, 0, lengthL);
                        rdlenL += lengthL;
                    }
                    // The cipher stream is left open so the caller's output stream stays usable;
                    // its position ends after the ciphertext.
                    cryptoStreamL.FlushFinalBlock();
                }
                else
                {
                    // Without compression this branch matches the earlier
                    // MemoryStream-to-MemoryStream overload.
                    rdlen = length = 0;
                    bufferIn = memoryStreamIn;
                    bufferOut = memoryStreamOut;
                    totalLen = bufferIn.Length;
                    bufferOut.SetLength(totalLen + CSecureConstants.UTF8_BOM_SIZE);
                    bufferOut.Position = 0;
                    byteIn = new byte[bufferOut.Length];
                    byteIn[0] = 0xEF;		// UTF-8 byte order mark
                    byteIn[1] = 0xBB;
                    byteIn[2] = 0xBF;
                    Array.Copy(bufferIn.ToArray(), 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, bufferIn.Length);
                    cryptoService.Key = key;
                    cryptoService.IV = IV;
                    MemoryStream memoryStream_In = new MemoryStream(byteIn);
                    cryptoStream = new CryptoStream(bufferOut, cryptoService.CreateEncryptor(), CryptoStreamMode.Write);

                    while (rdlen < byteIn.Length)
                    {
                        length = memoryStream_In.Read(bIn, 0, CSecureConstants.READ_SIZE);
                        cryptoStream.Write(bIn, 0, length);
                        rdlen += length;
                    }
                    cryptoStream.FlushFinalBlock();
                }
            }
            catch (CCustomException cEx)
            {
                throw cEx;
            }
            catch (Exception ex)
            {
                if (!CCustomException.CheckErrorIDExsists(ex))
                {
                    ex.Source = 2393u.ToString() +
                        "|" +
                        ex.Source;
                }
                CCustomException.Rethrow(ex);
            }
        }


        /// <summary>
        /// Array-to-array encryption with the UTF-8 marker prepended and optional gzip; the result
        /// replaces the caller's array reference.
        /// </summary>
        public void EncryptFile(byte[] bufferIn, ref byte[] bufferOut,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool compress)
        {
            try
            {
                if (bufferIn == null || bufferOut == null || cryptoService == null ||
                    key == null || IV == null)
                {
                    CCustomException cEx = new CCustomException(2388u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }
                if (compress)
                {
                    totalLen = bufferIn.Length + CSecureConstants.UTF8_BOM_SIZE;
                    byteIn = new byte[totalLen];
                    byteIn[0] = 0xEF;		// UTF-8 byte order mark
                    byteIn[1] = 0xBB;
                    byteIn[2] = 0xBF;
                    Array.Copy(bufferIn, 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, bufferIn.Length);
                    cryptoService.Key = key;
                    cryptoService.IV = IV;
                    MemoryStream ms = new MemoryStream();
                    GZipStream gZipStream = new GZipStream(ms, CompressionMode.Compress);
                    gZipStream.Write(byteIn, 0, byteIn.Length);
                    gZipStream.Close();
                    byte[] arrayComp = null;
                    arrayComp = ms.ToArray();
                    long rdlenL = 0;
                    int lengthL = 0;
                    long totalLenL = arrayComp.Length;
                    byte[] bInL = new byte[CSecureConstants.READ_SIZE];
                    MemoryStream memoryStreamInL = new MemoryStream(arrayComp);
                    MemoryStream memoryStreamOutL = new MemoryStream();
                    // Pre-sizing to the compressed length is harmless, because the padded
                    // ciphertext written from position 0 always extends past it.
                    memoryStreamOutL.SetLength(totalLenL);
                    CryptoStream cryptoStreamL = new CryptoStream(memoryStreamOutL,
                        cryptoService.CreateEncryptor(), CryptoStreamMode.Write);
                    while (rdlenL < totalLenL)
                    {
                        lengthL = memoryStreamInL.Read(bInL, 0, CSecureConstants.READ_SIZE);
                        cryptoStreamL.Write(bInL, 0, lengthL);
                        rdlenL += lengthL;
                    }
                    cryptoStreamL.FlushFinalBlock();
                    // The returned array holds only the ciphertext, the padded encryption of the
                    // gzip output.
                    bufferOut = memoryStreamOutL.ToArray();

                }
                else
                {
                    // Without compression this branch matches the earlier byte-array overload.
                    rdlen = length = 0;
                    totalLen = bufferIn.Length + CSecureConstants.UTF8_BOM_SIZE;
                    cryptoService.Key = key;
                    cryptoService.IV = IV;
                    byteIn = new byte[totalLen];
                    byteIn[0] = 0xEF;		// UTF-8 byte order mark
                    byteIn[1] = 0xBB;
                    byteIn[2] = 0xBF;
                    Array.Copy(bufferIn, 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, bufferIn.Length);
                    MemoryStream memoryStream_In = new MemoryStream(byteIn);
                    MemoryStream memoryStream_Out = new MemoryStream();
                    memoryStream_Out.SetLength(byteIn.Length);
                    cryptoStream = new CryptoStream(memoryStream_Out, cryptoService.CreateEncryptor(), CryptoStreamMode.Write);

                    while (rdlen < totalLen)
                    {
                        length = memoryStream_In.Read(this.bIn, 0, CSecureConstants.READ_SIZE);
                        cryptoStream.Write(this.bIn, 0, length);
                        rdlen += length;
                    }
                    cryptoStream.FlushFinalBlock();
                    bufferOut = memoryStream_Out.ToArray();
                }
            }
            catch (CCustomException cEx)
            {
                throw cEx;
            }
            catch (Exception ex)
            {
                if (!CCustomException.CheckErrorIDExsists(ex))
                {
                    ex.Source = 2393u.ToString() +
                        "|" +
                        ex.Source;
                }
                CCustomException.Rethrow(ex);
            }
        }


        /// <summary>
        /// Encrypts a file, with the UTF-8 marker prepended and optional gzip, into a Base64 string
        /// returned through the ref parameter.
        /// </summary>
        public void EncryptFile(string fileName, ref string buffer,
            TripleDESCryptoServiceProvider cryptoService,
            byte[] key, byte[] IV, bool compress)
        {
            try
            {
                if (fileName == null || fileName == String.Empty || buffer == null ||
                    cryptoService == null || key == null || IV == null)
                {
                    CCustomException cEx = new CCustomException(2388u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }

                if (!File.Exists(Path.GetFullPath(fileName)))
                {
                    CCustomException cEx = new CCustomException(2392u,
                        "Secure",
                        this.GetType().ToString() + ", EncryptFile",
                        System.Environment.StackTrace.ToString());
                    throw cEx;
                }
                if (compress)
                {
                    fileIn = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                    totalLen = fileIn.Length + CSecureConstants.UTF8_BOM_SIZE;
                    byte[] bInL = new byte[totalLen];
                    // A single read of the whole file; lengths beyond Int32.MaxValue fail in
                    // Convert.ToInt32 and are tagged with 2393.
                    fileIn.Read(bInL, 0, Convert.ToInt32(fileIn.Length));
                    byteIn = new byte[totalLen];
                    byteIn[0] = 0xEF;		// UTF-8 byte order mark
                    byteIn[1] = 0xBB;
                    byteIn[2] = 0xBF;
                    Array.Copy(bInL, 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, fileIn.Length);
                    MemoryStream ms = new MemoryStream();
                    GZipStream gZipStream = new GZipStream(ms, CompressionMode.Compress);
                    gZipStream.Write(byteIn, 0, byteIn.Length);
                    gZipStream.Close();
                    byte[] arrayComp = null;
                    arrayComp = ms.ToArray();
                    long rdlenL = 0;
                    int lengthL = 0;
                    long totalLenL = arrayComp.Length;
                    byte[] bufferInL = new byte[CSecureConstants.READ_SIZE];
                    MemoryStream memoryStreamInL = new MemoryStream(arrayComp);
                    MemoryStream memoryStreamOutL = new MemoryStream();
                    cryptoService.Key = key;
                    cryptoService.IV = IV;
                    CryptoStream cryptoStreamL = new CryptoStream(memoryStreamOutL, 
                        cryptoService.CreateEncryptor(), CryptoStreamMode.Write);

                    while (rdlenL < totalLenL)
                    {
                        lengthL = memoryStreamInL.Read(bufferInL, 0, CSecureConstants.READ_SIZE);
                        cryptoStreamL.Write(bufferInL, 0, lengthL);
                        rdlenL += lengthL;
                    }
                    cryptoStreamL.FlushFinalBlock();
                    // The Base64 text encodes the encrypted gzip data, so a reader must decode,
                    // decrypt, decompress and then drop the marker bytes.
                    buffer = Convert.ToBase64String(memoryStreamOutL.ToArray());
                    fileIn.Close();
                }
                else
                {
                    // Without compression this branch matches the earlier file-to-Base64 overload.
                    fileIn = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                    rdlen = length = 0;
                    totalLen = fileIn.Length + CSecureConstants.UTF8_BOM_SIZE;
                    cryptoService.Key = key;
                    cryptoService.IV = IV;
                    byte[] bInL = new byte[totalLen];
                    fileIn.Read(bInL, 0, Convert.ToInt32(fileIn.Length));
                    byteIn = new byte[totalLen];
                    byteIn[0] = 0xEF;		// UTF-8 byte order mark
                    byteIn[1] = 0xBB;
                    byteIn[2] = 0xBF;
                    Array.Copy(bInL, 0, byteIn, CSecureConstants.UTF8_BOM_SIZE, fileIn.Length);
                    MemoryStream memoryStream_In = new MemoryStream(byteIn);
                    MemoryStream memoryStream_Out = new MemoryStream();
                    cryptoStream = new CryptoStream(memoryStream_Out, cryptoService.CreateEncryptor(), CryptoStreamMode.Write);
                    while (rdlen < totalLen)
                    {
                        length = memoryStream_In.Read(this.bIn, 0, CSecureConstants.READ_SIZE);
                        cryptoStream.Write(this.bIn, 0, length);
                        rdlen += length;
                    }
                    cryptoStream.FlushFinalBlock();
                    buffer = Convert.ToBase64String(memoryStream_Out.ToArray());
                    fileIn.Close();
                }
            }
            catch (CCustomException cEx)
            {
                throw cEx;
            }
            catch (Exception ex)
            {
                if (fileIn != null)
                {
                    fileIn.Close();
                }

                if (!CCustomException.CheckErrorIDExsists(ex))
                {
                    ex.Source = 2393u.ToString() +
                        "|" +
                        ex.Source;
                }
                CCustomException.Rethrow(ex);
            }
        }

    }
}
