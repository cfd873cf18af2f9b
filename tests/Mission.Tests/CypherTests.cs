/*
 * Checks CypherUtils and CypherStream by round trips: bytes coded with CodeStream and read back
 * through CypherStream in uneven chunks, text written and read through CypherStream, base64
 * strings under a right and a wrong key, and a hash that repeats and needs no URL escaping.
 */
using System.IO;
using System.Text;
using MissionLib.Cypher;
using Xunit;

namespace Mission.Tests
{
    public class CypherTests
    {
        private static byte[] Sample()
        {
            byte[] data = new byte[5000];
            for (int i = 0; i < data.Length; i++)
            {
                // The value wraps modulo 256; for example, i = 300 gives (byte)2101 = 53.
                data[i] = (byte)(i * 7 + i / 300);
            }
            return data;
        }

        private static byte[] Code(byte[] data, string password)
        {
            var destination = new MemoryStream();
            CypherUtils.CodeStream(new MemoryStream(data), destination, password);
            return destination.ToArray();
        }

        [Fact]
        public void CypherStreamReadInBlocksDecodesWhatCodeStreamEncoded()
        {
            byte[] data = Sample();
            byte[] coded = Code(data, "MissionITEMSgame1073741813");
            // Coded bytes must differ from the input, or the round trip below would prove nothing.
            Assert.NotEqual(data, coded);

            var read = new MemoryStream();
            using (var stream = new CypherStream(new MemoryStream(coded), "MissionITEMSgame1073741813", 2048))
            {
                byte[] buffer = new byte[333];
                // Reads of 333 bytes, which divide neither 2048 nor 5000, repeat until Read
                // returns 0, and each pass copies only the n bytes returned.
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    read.Write(buffer, 0, n);
                }
            }
            Assert.Equal(data, read.ToArray());
        }

        [Fact]
        public void WrittenThroughCypherStreamReadsBackAndClosesTheInnerStream()
        {
            var file = new MemoryStream();
            using (var writer = new StreamWriter(new CypherStream(file, "state" + "pwd")))
            {
                writer.WriteLine("MainGame");
                writer.Write(new string('x', 9000));
            }
            // Disposing the writer closed the inner stream too; MemoryStream.ToArray still returns
            // its bytes once closed.
            Assert.False(file.CanRead);
            byte[] stored = file.ToArray();
            Assert.DoesNotContain("MainGame", Encoding.UTF8.GetString(stored));

            using (var reader = new StreamReader(new CypherStream(new MemoryStream(stored), "state" + "pwd")))
            {
                Assert.Equal("MainGame", reader.ReadLine());
                Assert.Equal(new string('x', 9000), reader.ReadToEnd());
            }
        }

        [Fact]
        public void AWrongKeyGivesOtherTextWithoutAnException()
        {
            string coded = CypherUtils.CodeStringToBase64("mislevel-1,120,2mis", "right");
            Assert.Equal("mislevel-1,120,2mis", CypherUtils.CodeStringFromBase64(coded, "right"));
            Assert.NotEqual("mislevel-1,120,2mis", CypherUtils.CodeStringFromBase64(coded, "wrong"));
            // Empty input decodes to an empty string.
            Assert.Equal(string.Empty, CypherUtils.CodeStringFromBase64(string.Empty, "right"));
        }

        [Fact]
        public void GetHashIsTheSameUrlSafeTextForTheSameInput()
        {
            // The input follows the layout ScoreBook.Submit hashes: level, score, player and salt
            // between mi- and -ssion.
            string hash = CypherUtils.GetHash("mi-L01-120-nick-0123456789abcdef-ssion");
            Assert.Equal(hash, CypherUtils.GetHash("mi-L01-120-nick-0123456789abcdef-ssion"));
            Assert.NotEqual(hash, CypherUtils.GetHash("mi-L01-121-nick-0123456789abcdef-ssion"));
            // Escaping leaves the hash unchanged, so it can go into a query string as it is.
            Assert.Equal(System.Uri.EscapeDataString(hash), hash);
        }
    }
}
