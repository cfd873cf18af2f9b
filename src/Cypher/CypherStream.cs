/*
 * Wraps another stream so bytes read from it are decoded and bytes written to it are encoded with
 * CypherUtils.Transform. The key is the password hash, combined with each byte's offset from where
 * the wrapper started. Reads and writes share one position counter, so each byte's key stream
 * depends only on how many bytes came before it, not on how calls or blocks split them. Written
 * bytes wait in writeBuffer until it fills, Flush is called or the stream is disposed.
 */
using System;
using System.IO;

namespace MissionLib.Cypher
{
    /// <summary>
    /// Decodes what is read from the inner stream and encodes what is written to it, with the
    /// transform of CypherUtils; writes are gathered in blocks of bufferSize bytes. Disposing
    /// flushes and closes the inner stream.
    /// </summary>
    public class CypherStream : Stream
    {
        private readonly Stream inner;
        private readonly byte[] key;
        private readonly byte[] writeBuffer;
        private int writeCount;
        /// <summary>
        /// Bytes already decoded or sent to the inner stream, counted from 0 at construction rather
        /// than from the inner stream's own position.
        /// </summary>
        private long position;

        public CypherStream(Stream inner, string password)
            : this(inner, password, 4096)
        {
        }

        public CypherStream(Stream inner, string password, int bufferSize)
        {
            this.inner = inner;
            key = CypherUtils.KeyOf(password);
            writeBuffer = new byte[bufferSize];
        }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override long Length { get { return inner.Length; } }

        public override long Position
        {
            // Counts buffered bytes too: after 5000 bytes are written with the 4096-byte default,
            // 4096 have gone out and 904 are waiting, so this reports 5000.
            get { return position + writeCount; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = inner.Read(buffer, offset, count);
            // Only the bytes actually read are transformed, so a read of 0 changes nothing and
            // leaves position as it is.
            CypherUtils.Transform(key, position, buffer, offset, read);
            position += read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = Math.Min(count, writeBuffer.Length - writeCount);
                Buffer.BlockCopy(buffer, offset, writeBuffer, writeCount, n);
                writeCount += n;
                offset += n;
                count -= n;
                if (writeCount == writeBuffer.Length)
                {
                    WriteBlock();
                }
            }
        }

        private void WriteBlock()
        {
            // Uses position before it is advanced, so the block's first byte gets the key stream
            // at the offset where it lands in the inner stream.
            CypherUtils.Transform(key, position, writeBuffer, 0, writeCount);
            inner.Write(writeBuffer, 0, writeCount);
            position += writeCount;
            writeCount = 0;
        }

        public override void Flush()
        {
            if (writeCount > 0)
            {
                WriteBlock();
            }
            inner.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (CanWrite)
                {
                    Flush();
                }
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
