/*
 * Returns the text for a numeric id. It reads an encrypted record from an embedded resource,
 * decrypts it with Cipher and caches the result. The Synchronized attribute serializes calls, so
 * the static reader, key and cache are never used by two threads at once. Once all 145 entries are
 * cached, the reader and key material are released, and every later call is answered from the
 * cache.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class StringTable
{
    private static BinaryReader reader;
    private static byte[] sharedKey;
    private static short keyLength;
    private static bool hashMode;
    private static byte[] publicKeyToken;
    private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(145);

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static string Lookup(int id)
    {
        string str;
        if (cache.TryGetValue(id, out str))
        {
            return str;
        }
        if (reader == null)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            hashMode = false;
            reader = new BinaryReader(executingAssembly.GetManifestResourceStream("\u2007\u2007\u2007\u2003\u2005\u2009\u2008\u2005\u2004\u200B\u200B"));
            short num2 = (short) (reader.ReadInt16() ^ 0x73b7);
            if (num2 == 0)
            {
                keyLength = (short) (reader.ReadInt16() ^ 0x33dd);
            }
            else
            {
                sharedKey = reader.ReadBytes(num2);
            }
            AssemblyName name = callingAssembly.GetName();
            publicKeyToken = name.GetPublicKeyToken();
            if ((publicKeyToken != null) && (publicKeyToken.Length == 0))
            {
                publicKeyToken = null;
            }
        }
        // The id XORed with a constant gives the record's byte offset in the resource. A record
        // holds an optional key, a length word and the encrypted bytes.
        int offset = id ^ 1269180882;
        reader.BaseStream.Position = offset;
        byte[] key;
        if (sharedKey == null)
        {
            short num3;
            if (keyLength == -1)
            {
                num3 = (short) ((reader.ReadInt16() ^ 0x1a04) ^ offset);
            }
            else
            {
                num3 = keyLength;
            }
            if (num3 == 0)
            {
                key = null;
            }
            else
            {
                key = reader.ReadBytes(num3);
            }
        }
        else
        {
            key = sharedKey;
        }
        int num4 = (reader.ReadInt32() ^ offset) ^ -1800136015;
        // The top bit of the length marks a record stored as one byte per character rather than as
        // UTF-16. The bit is cleared before the length is used.
        bool flag = (num4 & 0x80000000) != 0;
        if (flag)
        {
            num4 &= 0x7fffffff;
        }
        byte[] data = Cipher.Decrypt(key, reader.ReadBytes(num4));
        // When the calling assembly has a public key token, each byte is also XORed with a token
        // byte rotated left by three bits, cycling through the token's eight bytes.
        if ((publicKeyToken != null) != hashMode)
        {
            for (int i = 0; i < num4; i++)
            {
                byte num6 = publicKeyToken[i & 7];
                num6 = (byte) ((num6 << 3) | (num6 >> 5));
                data[i] = (byte) (data[i] ^ num6);
            }
        }
        if (flag && !hashMode)
        {
            char[] chArray = new char[num4];
            for (int j = 0; j < num4; j++)
            {
                chArray[j] = (char) data[j];
            }
            str = new string(chArray);
        }
        else
        {
            str = Encoding.Unicode.GetString(data, 0, data.Length);
        }
        if (hashMode)
        {
            str = ((id + num4) ^ 0xe4a78).ToString("X");
        }
        str = string.Intern(str);
        cache.Add(id, str);
        if (cache.Count == 145)
        {
            reader.Close();
            reader = null;
            publicKeyToken = null;
            sharedKey = null;
        }
        return str;
    }
}
