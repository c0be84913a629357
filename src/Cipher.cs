/// <summary>
/// Decrypts the buffer in place and returns the same array. Each byte is XORed with key[1], with
/// the previous ciphertext byte and with a linear congruential stream that advances once every two
/// bytes. The key must have at least three bytes.
/// </summary>
internal static class Cipher
{
    public static byte[] Decrypt(byte[] key, byte[] data)
    {
        byte num = key[1];
        int length = data.Length;
        byte num2 = (byte) ((length + 11) ^ (num + 7));
        uint num3 = (key[0] | (((uint) key[2]) << 8)) + ((uint) (num2 << 3));
        ushort num4 = 0;
        int num5 = 0;
        while (num5 < length)
        {
            if ((num5 & 1) == 0)
            {
                num3 = (num3 * 0x343fd) + 0x269ec3;
                num4 = (ushort) (num3 >> 0x10);
            }
            byte num11 = (byte) num4;
            num4 = (ushort) (num4 >> 8);
            byte num7 = data[num5];
            data[num5] = (byte) (((num7 ^ num) ^ (num2 + 3)) ^ num11);
            num2 = num7;
            num5++;
        }
        return data;
    }
}
