// Plain stand-in, not the real XXTEA library: a small own implementation of the public XXTEA
// (corrected block TEA) algorithm with only the two members the program calls.
using System;
using System.Text;

namespace Xxtea
{
    public static class XXTEA
    {
        private const uint Delta = 0x9E3779B9;

        /// <summary>Encrypts data with the key's UTF-8 bytes (cut or zero-padded to 16 bytes).
        /// The plain length is stored in a last word, so decryption restores the exact bytes.</summary>
        public static byte[] Encrypt(byte[] data, string key)
        {
            if (data == null || data.Length == 0) return new byte[0];
            uint[] v = ToWords(data, true);
            Encode(v, KeyWords(key));
            return ToBytes(v, v.Length * 4);
        }

        /// <summary>Decrypts the bytes made by Encrypt and returns the plain bytes, or null when the
        /// stored length does not fit the decrypted data.</summary>
        public static byte[] Decrypt(byte[] raw, string key)
        {
            if (raw.Length == 0) return new byte[0];
            if (raw.Length % 4 != 0 || raw.Length < 8) return null;
            uint[] v = ToWords(raw, false);
            Decode(v, KeyWords(key));
            uint len = v[v.Length - 1];
            int max = (v.Length - 1) * 4;
            if (len > max || len <= max - 4) return null;
            return ToBytes(v, (int)len);
        }

        private static uint[] KeyWords(string key)
        {
            byte[] k = new byte[16];
            byte[] src = Encoding.UTF8.GetBytes(key ?? "");
            Array.Copy(src, k, Math.Min(16, src.Length));
            return ToWords(k, false);
        }

        private static uint[] ToWords(byte[] b, bool withLength)
        {
            int n = (b.Length + 3) / 4;
            uint[] v = new uint[withLength ? n + 1 : n];
            for (int i = 0; i < b.Length; i++) v[i >> 2] |= (uint)b[i] << ((i & 3) << 3);
            if (withLength) v[n] = (uint)b.Length;
            return v;
        }

        private static byte[] ToBytes(uint[] v, int count)
        {
            byte[] b = new byte[count];
            for (int i = 0; i < count; i++) b[i] = unchecked((byte)(v[i >> 2] >> ((i & 3) << 3)));
            return b;
        }

        private static uint Mx(uint sum, uint y, uint z, int p, uint e, uint[] k)
        {
            return unchecked((((z >> 5) ^ (y << 2)) + ((y >> 3) ^ (z << 4))) ^ ((sum ^ y) + (k[(p & 3) ^ e] ^ z)));
        }

        private static void Encode(uint[] v, uint[] k)
        {
            int n = v.Length - 1;
            uint z = v[n], y, sum = 0;
            for (int q = 6 + 52 / (n + 1); q > 0; q--)
            {
                sum = unchecked(sum + Delta);
                uint e = (sum >> 2) & 3;
                int p;
                for (p = 0; p < n; p++)
                {
                    y = v[p + 1];
                    z = v[p] = unchecked(v[p] + Mx(sum, y, z, p, e, k));
                }
                y = v[0];
                z = v[n] = unchecked(v[n] + Mx(sum, y, z, p, e, k));
            }
        }

        private static void Decode(uint[] v, uint[] k)
        {
            int n = v.Length - 1;
            uint z, y = v[0];
            uint sum = unchecked((uint)(6 + 52 / (n + 1)) * Delta);
            while (sum != 0)
            {
                uint e = (sum >> 2) & 3;
                int p;
                for (p = n; p > 0; p--)
                {
                    z = v[p - 1];
                    y = v[p] = unchecked(v[p] - Mx(sum, y, z, p, e, k));
                }
                z = v[n];
                y = v[0] = unchecked(v[0] - Mx(sum, y, z, p, e, k));
                sum = unchecked(sum - Delta);
            }
        }
    }
}
