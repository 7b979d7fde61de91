/*
 * Wraps a single TripleDESCryptoServiceProvider and hands it to every encryption and decryption
 * call, so callers never create or pass a provider themselves. The constructor builds three
 * objects: the encode helper, the decode helper and the provider. All 24 public methods then
 * forward their arguments unchanged, adding that shared provider: EncryptFile calls go to encode
 * and DecryptFile calls go to decode. The key and IV come in with each call and are never stored
 * here. An object is usable only after its constructor succeeds.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace secure
{
    /// <summary>
    /// Holds no logic of its own; each overload matches an ISecure member and differs from the
    /// helper call it makes only by the added provider argument.
    /// </summary>
    public class CEncodeDecode : ISecure
    {
        #region Fields

        /// <summary>
        /// Receives every EncryptFile call. It is created once and reused, so anything it keeps
        /// between calls carries over from one call to the next.
        /// </summary>
        private CEncode encode;
        /// <summary>
        /// Receives every DecryptFile call and is given the same provider instance as encode.
        /// </summary>
        private CDecode decode;
        /// <summary>
        /// One provider shared by all 24 forwarding methods of this object. The key and IV travel
        /// with each call rather than living on this field.
        /// </summary>
        private TripleDESCryptoServiceProvider cryptoService;

        #endregion

        #region Constructors

        public CEncodeDecode()
        {

            // All three objects are created inside one try, so a failure in any of them ends
            // construction and no partly built instance reaches the caller.
            try
            {
                encode = new CEncode();
                decode = new CDecode();
                cryptoService = new TripleDESCryptoServiceProvider();
            }
            catch
            {
                // The caught exception is not attached. The replacement carries a fixed code, the
                // module name "Secure", the type name joined with the constructor name, and the
                // stack trace taken at this point.
                custom_exception.CCustomException cEx = new custom_exception.CCustomException(2385, "Secure", this.GetType().ToString() + ", CEncodeDecode", Environment.StackTrace.ToString());
                throw cEx;
            }
        }

        #endregion

        #region Encrypt
        /// <summary>
        /// Encrypt overloads choose source and destination by parameter types. The source is a
        /// path, a stream or a byte array; the destination is a path, a ref stream, a ref array or
        /// a ref string.
        /// </summary>
        public void EncryptFile(string filePath, string outputFileName, byte[] key, byte[] IV)
        {
            encode.EncryptFile(filePath, outputFileName, this.cryptoService, key, IV);
        }

        /// <summary>
        /// Because memoryStream is passed by ref, encode may assign a different MemoryStream to the
        /// caller's variable instead of only writing into the one passed in.
        /// </summary>
        public void EncryptFile(string filePath, ref MemoryStream memoryStream, byte[] key, byte[] IV)
        {
            encode.EncryptFile(filePath, ref memoryStream, this.cryptoService, key, IV);
        }


        public void EncryptFile(MemoryStream memoryStream, string outputFileName, byte[] key, byte[] IV)
        {
            encode.EncryptFile(memoryStream, outputFileName, this.cryptoService, key, IV);
        }

        public void EncryptFile(MemoryStream memoryStreamIn, ref MemoryStream memoryStreamOut, byte[] key, byte[] IV)
        {
            encode.EncryptFile(memoryStreamIn, ref memoryStreamOut, this.cryptoService, key, IV);
        }


        /// <summary>
        /// Whatever array encode assigns to bufferOut is what the caller's variable holds after
        /// this returns.
        /// </summary>
        public void EncryptFile(byte[] bufferIn, ref byte[] bufferOut, byte[] key, byte[] IV)
        {
            encode.EncryptFile(bufferIn, ref bufferOut, this.cryptoService, key, IV);
        }

        public void EncryptFile(string filePath, ref string buffer, byte[] key, byte[] IV)
        {
            encode.EncryptFile(filePath, ref buffer, this.cryptoService, key, IV);
        }
        #endregion

        #region Encrypt Compress
        /// <summary>
        /// Each compress overload has the same shape as the matching overload above, plus the flag.
        /// The flag is forwarded unchanged, and its effect is decided entirely inside encode.
        /// </summary>
        public void EncryptFile(string filePath, string outputFileName, byte[] key, byte[] IV, bool compress)
        {
            encode.EncryptFile(filePath, outputFileName, this.cryptoService, key, IV, compress);
        }

        public void EncryptFile(string filePath, ref MemoryStream memoryStream, byte[] key, byte[] IV, bool compress)
        {
            encode.EncryptFile(filePath, ref memoryStream, this.cryptoService, key, IV, compress);
        }

        public void EncryptFile(MemoryStream memoryStream, string outputFileName, byte[] key, byte[] IV, bool compress)
        {
            encode.EncryptFile(memoryStream, outputFileName, this.cryptoService, key, IV, compress);
        }

        public void EncryptFile(MemoryStream memoryStreamIn, ref MemoryStream memoryStreamOut, byte[] key, byte[] IV, bool compress)
        {
            encode.EncryptFile(memoryStreamIn, ref memoryStreamOut, this.cryptoService, key, IV, compress);
        }


        public void EncryptFile(byte[] bufferIn, ref byte[] bufferOut, byte[] key, byte[] IV, bool compress)
        {
            encode.EncryptFile(bufferIn, ref bufferOut, this.cryptoService, key, IV, compress);
        }

        public void EncryptFile(string filePath, ref string buffer, byte[] key, byte[] IV, bool compress)
        {
            encode.EncryptFile(filePath, ref buffer, this.cryptoService, key, IV, compress);
        }
        #endregion

        #region Decrypt
        /// <summary>
        /// Decrypt overloads pass the same provider as the encrypt ones, so both directions use one
        /// TripleDES instance per object.
        /// </summary>
        public void DecryptFile(string filePath, string outputFileName, byte[] key, byte[] IV)
        {
            decode.DecryptFile(filePath, outputFileName, this.cryptoService, key, IV);
        }

        public void DecryptFile(string filePath, ref MemoryStream memoryStream, byte[] key, byte[] IV)
        {
            decode.DecryptFile(filePath, ref memoryStream, this.cryptoService, key, IV);
        }

        public void DecryptFile(MemoryStream memoryStream, string fileName, byte[] key, byte[] IV)
        {
            decode.DecryptFile(memoryStream, fileName, this.cryptoService, key, IV);
        }

        public void DecryptFile(MemoryStream memoryStreamIn, ref MemoryStream memoryStreamOut, byte[] key, byte[] IV)
        {
            decode.DecryptFile(memoryStreamIn, ref memoryStreamOut, this.cryptoService, key, IV);
        }

        public void DecryptFile(byte[] bufferIn, ref byte[] bufferOut, byte[] key, byte[] IV)
        {
            decode.DecryptFile(bufferIn, ref bufferOut, this.cryptoService, key, IV);
        }

        public void DecryptFile(string filePath, ref string buffer, byte[] key, byte[] IV)
        {

            decode.DecryptFile(filePath, ref buffer, this.cryptoService, key, IV);
        }
        #endregion

        #region Decrypt Decompress

        /// <summary>
        /// decompress is forwarded as given. Nothing here checks that it matches the compress flag
        /// used when the data was encrypted.
        /// </summary>
        public void DecryptFile(string filePath, string outputFileName, byte[] key, byte[] IV, bool decompress)
        {
            decode.DecryptFile(filePath, outputFileName, this.cryptoService, key, IV, decompress);
        }

        public void DecryptFile(string filePath, ref MemoryStream memoryStream, byte[] key, byte[] IV, bool decompress)
        {
            decode.DecryptFile(filePath, ref memoryStream, this.cryptoService, key, IV, decompress);
        }
        
        public void DecryptFile(MemoryStream memoryStream, string fileName, byte[] key, byte[] IV, bool decompress)
        {
            decode.DecryptFile(memoryStream, fileName, this.cryptoService, key, IV, decompress);
        }
       
        public void DecryptFile(MemoryStream memoryStreamIn, ref MemoryStream memoryStreamOut, byte[] key, byte[] IV, bool decompress)
        {
            decode.DecryptFile(memoryStreamIn, ref memoryStreamOut, this.cryptoService, key, IV, decompress);
        }
        
        public void DecryptFile(byte[] bufferIn, ref byte[] bufferOut, byte[] key, byte[] IV, bool decompress)
        {
            decode.DecryptFile(bufferIn, ref bufferOut, this.cryptoService, key, IV, decompress);
        }
        
        public void DecryptFile(string filePath, ref string buffer, byte[] key, byte[] IV, bool decompress)
        {
            decode.DecryptFile(filePath, ref buffer, this.cryptoService, key, IV, decompress);
        }

        #endregion
    }
}
