/*
 * Decrypts Base64 text with a Rijndael key and IV stored inside an EncryptionData asset loaded
 * from Resources. The public Decrypt loads the cached asset, reads the key and IV lengths from
 * their size arrays, uses those lengths to pull the key and IV out of their padded arrays, then
 * deciphers and strips trailing zero bytes.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System;

namespace Velverix.Utilities
{
    public class Encryption
    {
        /// <summary>
        /// These form the Resources path Encryption/Key; DataPath plus DataFileName name the same
        /// asset on disk.
        /// </summary>
        static string DataFolder = "Encryption/";
        static string DataName = "Key";
        public static string DataPath = "Assets/Resources/" + DataFolder;
        public static string DataFileName = DataName + ".asset";
        static string Algorithm = "Rijndael";
        static EncryptionData s_encryptionData = null;

        /// <summary>
        /// Every failure throws a UnityException; the numbered messages tell which step failed.
        /// </summary>
        public static string Decrypt(string encryptedData)
        {
            EncryptionData encyptionData = GetEncryptionData();
            if (encyptionData == null) { throw new UnityException("(Velverix) No encryption data exists. Open the Encryption Manager to generate one..."); }
            byte[] key = null;
            byte[] iv = null;
            int netLength = 0;
            int fallLength = 0;
            // Lengths are read first because each one sets the pattern size for its key or IV
            // array.
            if (!UnscrambleDataSize(encyptionData.netSize, out netLength)) { throw new UnityException("(Velverix) Failed to decrypt (#1)..."); }
            if (!UnscrambleDataSize(encyptionData.fallSize, out fallLength)) { throw new UnityException("(Velverix) Failed to decrypt (#2)..."); }
            if (!UnscrableData(encyptionData.net, netLength, out key)) { throw new UnityException("(Velverix) Failed to decrypt (#3)..."); }
            if (!UnscrableData(encyptionData.fall, fallLength, out iv)) { throw new UnityException("(Velverix) Failed to decrypt (#4)..."); }

            string decryptedData = "";
            if (!Decrypt(encryptedData, key, iv, out decryptedData)) { throw new UnityException("(Velverix) Failed to decrypt (#5)..."); }

            return decryptedData;
        }

        /// <summary>
        /// Returns true whenever it finishes; malformed Base64 makes the library call throw
        /// instead.
        /// </summary>
        static bool Decrypt(string data, byte[] key, byte[] iv, out string decrypedData)
        {
            SymmetricAlgorithm cipher = GetCipher(key, iv);
            byte[] convertedData = Convert.FromBase64String(data);

            ICryptoTransform transform = cipher.CreateDecryptor();
            byte[] result = transform.TransformFinalBlock(convertedData, 0, convertedData.Length);
            // Zero padding leaves zero bytes after the text, so this walks back to the last
            // non-zero byte and cuts there; zeros that end the plaintext itself are cut too, and
            // an all-zero result is kept whole.
            int removeLength = result.Length;
            for (int i = removeLength - 1; i >= 0; i--)
            {
                if (result[i] != 0)
                {
                    if (i >= removeLength) { break; }
                    Array.Resize(ref result, i + 1);
                    break;
                }
            }

            decrypedData = Encoding.UTF8.GetString(result);

            return true;
        }


        static EncryptionData GetEncryptionData()
        {
            // A failed load leaves the cache null, so later calls retry the load.
            if (s_encryptionData == null)
            {
                s_encryptionData = Resources.Load<EncryptionData>(DataFolder + DataName);
            }
            return s_encryptionData;
        }

        /// <summary>
        /// Copies the bytes at the pattern's true slots in order, and fails only when data is not
        /// 40 + 7 × size bytes long.
        /// </summary>
        static bool UnscrableData(byte[] data, int size, out byte[] openData)
        {
            openData = new byte[size];
            int position = 0;
            bool[] pattern = GetPattern(size);
            if (pattern.Length != data.Length) { return false; }
            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i])
                {
                    openData[position] = data[i];
                    position++;
                }
            }

            return true;
        }

        static bool UnscrambleDataSize(byte[] sizeData, out int keyLength)
        {
            bool[] pattern = GetPattern(6);
            byte[] bytes = new byte[6];
            int position = 0;
            if (pattern.Length != sizeData.Length) { keyLength = -1; return false; }
            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i])
                {
                    bytes[position] = sizeData[i];
                    position++;
                }
            }

            // The 6 bytes become 3 chars parsed as decimal, so "032" gives 32; non-digit text
            // throws rather than returning false.
            keyLength = Convert.ToInt32(GetString(bytes));

            return true;
        }

        /// <summary>
        /// Marks the multiples of 7 above 11 and below 11 + 7n, i.e. 14 up to 7(n+1), which is
        /// exactly n slots out of 40 + 7n; for n = 6 that is slots 14 to 49 of 82.
        /// </summary>
        static bool[] GetPattern(int keyLength)
        {
            int count = 11 + keyLength * 7 + 29;
            bool[] pattern = new bool[count];
            for (int i = 0; i < count; i++)
            {
                if (i > 11 && i < count - 29)
                {
                    pattern[i] = i % 7 == 0;
                }
                else
                {
                    pattern[i] = false;
                }
            }
            return pattern;
        }

        static SymmetricAlgorithm GetCipher(byte[] key = null, byte[] iv = null)
        {
            SymmetricAlgorithm cipher = SymmetricAlgorithm.Create(Algorithm);

            cipher.KeySize = 256;
            cipher.BlockSize = 128;
            cipher.Padding = PaddingMode.Zeros;
            cipher.Mode = CipherMode.ECB;

            if (key == null)
                cipher.GenerateKey();
            else
                cipher.Key = key;

            if (iv == null)
                cipher.GenerateIV();
            else
                cipher.IV = iv;

            return cipher;
        }


        static string GetString(byte[] bytes)
        {
            // Six bytes become 3 chars, two bytes each in the platform's byte order.
            char[] chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }
    }
}
