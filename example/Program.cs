using System;
using System.Security.Cryptography;
using secure;

// Encrypts FILE with compression to FILE.enc, decrypts that back into a string and prints it.
class Program
{
    static void Main(string[] args)
    {
        TripleDES tripleDES = TripleDES.Create();
        ISecure secure = new CEncodeDecode();
        string encrypted = args[0] + ".enc";
        string text = String.Empty;
        secure.EncryptFile(args[0], encrypted, tripleDES.Key, tripleDES.IV, true);
        secure.DecryptFile(encrypted, ref text, tripleDES.Key, tripleDES.IV, true);
        Console.Write(text);
    }
}
