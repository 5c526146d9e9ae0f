/*
 * Lets a stream be handed to code that disposes what it receives, such as a reader or writer,
 * while the owner keeps using it afterwards. Every member simply forwards to BaseStream, so
 * position, length and capabilities are those of the wrapped stream.
 */
using System;
using System.IO;

namespace Brabefen.Cloud.Streams
{
    /// <summary>
    /// Passes every call to the wrapped stream, except that closing or disposing the wrapper
    /// leaves the wrapped stream open.
    /// </summary>
    public class NonClosingStreamWrapper : Stream
    {
        public NonClosingStreamWrapper(Stream baseStream)
        {
            // A null stream is refused here, so no forwarding member ever has to check for it.
            if (baseStream == null)
            {
                throw new ArgumentNullException("baseStream");
            }
            BaseStream = baseStream;
        }

        public Stream BaseStream { get; private set; }

        public override bool CanRead { get { return BaseStream.CanRead; } }
        public override bool CanSeek { get { return BaseStream.CanSeek; } }
        public override bool CanWrite { get { return BaseStream.CanWrite; } }
        public override long Length { get { return BaseStream.Length; } }

        public override long Position
        {
            get { return BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        public override void Flush() { BaseStream.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return BaseStream.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { return BaseStream.Seek(offset, origin); }
        public override void SetLength(long value) { BaseStream.SetLength(value); }
        public override void Write(byte[] buffer, int offset, int count) { BaseStream.Write(buffer, offset, count); }

        /// <summary>
        /// Stream.Close and the end of a using block both arrive here. Because nothing is done,
        /// BaseStream stays usable and its owner must still dispose it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The wrapped stream is left open on purpose.
        }
    }
}
