using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MissionLib.Cypher
{
    /// <summary>
    /// The project's cipher: each byte is XORed with a key stream made of SHA-256 blocks of the
    /// hashed password and the block number. Encoding and decoding are the same transform, and a
    /// wrong password gives other bytes, never an exception.
    /// </summary>
    public static class CypherUtils
    {
        internal const int BlockSize = 32;

        internal static byte[] KeyOf(string password)
        {
            return SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty));
        }

        /// <summary>
        /// The key stream block that covers the bytes from blockNumber * BlockSize.
        /// </summary>
        internal static byte[] KeyBlock(byte[] key, long blockNumber)
        {
            byte[] input = new byte[key.Length + 8];
            Buffer.BlockCopy(key, 0, input, 0, key.Length);
            BitConverter.TryWriteBytes(new Span<byte>(input, key.Length, 8), blockNumber);
            return SHA256.HashData(input);
        }

        /// <summary>
        /// XORs the bytes, which stand at position in the whole stream, with the key stream.
        /// </summary>
        internal static void Transform(byte[] key, long position, byte[] buffer, int offset, int count)
        {
            byte[] block = null;
            long blockNumber = -1;
            for (int i = 0; i < count; i++)
            {
                long p = position + i;
                if (p / BlockSize != blockNumber)
                {
                    blockNumber = p / BlockSize;
                    block = KeyBlock(key, blockNumber);
                }
                buffer[offset + i] ^= block[p % BlockSize];
            }
        }

        public static void CodeStream(Stream source, Stream destination, string password)
        {
            byte[] key = KeyOf(password);
            byte[] buffer = new byte[4096];
            long position = 0;
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                Transform(key, position, buffer, 0, read);
                destination.Write(buffer, 0, read);
                position += read;
            }
        }

        public static string CodeStringToBase64(string data, string password)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data ?? string.Empty);
            Transform(KeyOf(password), 0, bytes, 0, bytes.Length);
            return Convert.ToBase64String(bytes);
        }

        public static string CodeStringFromBase64(string data, string password)
        {
            byte[] bytes = Convert.FromBase64String(data ?? string.Empty);
            Transform(KeyOf(password), 0, bytes, 0, bytes.Length);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// SHA-256 of the UTF-8 text as lower-case hex, safe in a URL; the score server computes
        /// the same.
        /// </summary>
        public static string GetHash(string text)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }
}
