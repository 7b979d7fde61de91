/*
 * Holds shared constants: byte order mark sizes and bytes for detecting text encoding, a read
 * size, and separator strings.
 */
using System.Security.Cryptography;
using nsexceptionhandler;
namespace secure
{
public class CSecureConstants
{
   public const int ZERO=0;
   public const int UTF8_BOM_SIZE=3;
   public const int UTF16_BOM_SIZE=2;
   public const int READ_SIZE=1024;
   public const byte UTF8_BOM1=0xEF;
   public const byte UTF8_BOM2=0xBB;
   public const byte UTF8_BOM3=0xBF;
   public const byte UTF16_BE_BOM1=0xFE;
   public const byte UTF16_BE_BOM2=0xFF;
   /// <summary>
   /// Little-endian UTF-16 marks use the big-endian bytes in reverse order, so two leading bytes
   /// tell the order apart.
   /// </summary>
   public const byte UTF16_LE_BOM1=0xFF;
   public const byte UTF16_LE_BOM2=0xFE;
   public const string PIPE="|";
   public const string SECURE="Secure";
   public const string COMMA_SPACE=", ";
   public const char NULL_CHAR='\0';
}
}
