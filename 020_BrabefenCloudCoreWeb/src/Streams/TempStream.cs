/*
 * Buffers data that may grow large. Writes go to a MemoryStream until one would pass the limit;
 * from then on, all reads, writes and seeks go to a temporary file holding the same bytes at the
 * same position. Every member forwards to whichever store _inner currently holds.
 */
using System.IO;

namespace Brabefen.Cloud.Streams
{
    /// <summary>
    /// A read/write seekable stream kept in memory up to the given size, then moved to a temporary
    /// file that is deleted when the stream is disposed.
    /// </summary>
    public class TempStream : Stream
    {
        /// <summary>
        /// Counted in bytes, as a position: a write ending exactly at the limit still stays in
        /// memory.
        /// </summary>
        private readonly int _memoryLimit;
        private Stream _inner = new MemoryStream();
        /// <summary>
        /// Stays null while the data is in memory; it is set only once, when the file is created.
        /// </summary>
        private string _fileName;

        public TempStream(int memoryLimit)
        {
            _memoryLimit = memoryLimit;
        }

        public override bool CanRead { get { return _inner.CanRead; } }
        public override bool CanSeek { get { return _inner.CanSeek; } }
        public override bool CanWrite { get { return _inner.CanWrite; } }
        public override long Length { get { return _inner.Length; } }

        public override long Position
        {
            get { return _inner.Position; }
            set { _inner.Position = value; }
        }

        public override void Flush() { _inner.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return _inner.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { return _inner.Seek(offset, origin); }
        public override void SetLength(long value) { _inner.SetLength(value); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Example with a limit of 1000: at position 900, writing 200 bytes reaches 1100, so
            // the move happens before the write. Writing 100 bytes ends at 1000 and stays in
            // memory.
            if (_fileName == null && _inner.Position + count > _memoryLimit)
            {
                _fileName = Path.GetTempFileName();
                var file = new FileStream(_fileName, FileMode.Create, FileAccess.ReadWrite);
                // The position is saved because CopyTo starts from the current position and the
                // caller's place must survive the move.
                long position = _inner.Position;
                _inner.Position = 0;
                _inner.CopyTo(file);
                // The file is left where the caller was, so the pending write lands in the same
                // place it would have in memory.
                file.Position = position;
                // The memory copy is dropped once the file holds every byte.
                _inner.Dispose();
                _inner = file;
            }
            _inner.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            // The file is closed before it is deleted; the delete runs only on a Dispose call, not
            // from a finalizer.
            if (disposing)
            {
                _inner.Dispose();
                // If the data never left memory, there is no file to delete.
                if (_fileName != null)
                {
                    File.Delete(_fileName);
                    _fileName = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
