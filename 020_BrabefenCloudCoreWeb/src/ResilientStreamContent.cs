/*
 * Wraps a source stream so it can be sent as HTTP stream content from position zero. A seekable
 * source is rewound and used directly, while a non-seekable one is first copied into a TempStream.
 * Either stream ends up inside a NonClosingStreamWrapper held as Content, and BaseStream reaches
 * back through that wrapper. Disposal releases the wrapper unless the caller keeps ownership,
 * releases any copy made here, and then clears the stored stream in both this type and
 * StreamContent.
 */
using System;
using System.IO;
using System.Reflection;
using Brabefen.Cloud.Streams;

namespace Brabefen.Cloud.Core.Web
{
    public class ResilientStreamContent : ExposedStreamContent
    {
        public ResilientStreamContent(Stream content, bool externalOwnedDisposal = false)
            : base(WrapStream(content))
        {
            ExternalOwnedDisposal = externalOwnedDisposal;
            if (!content.CanSeek)
            {
                // WrapStream made this copy, so this instance owns it and disposes it whatever
                // ExternalOwnedDisposal says.
                _ownedCopy = BaseStream;
            }
        }

        private Stream _ownedCopy;

        public bool ExternalOwnedDisposal { get; private set; }

        public Stream BaseStream
        {
            get
            {
                var stream = Content as NonClosingStreamWrapper;
                return stream.BaseStream;
            }
        }

        private static NonClosingStreamWrapper WrapStream(Stream stream)
        {
            Stream seekableStream = null;

            if (stream.CanSeek)
            {
                if (stream.Position != 0)
                {
                    // This rewinds the caller's own stream, so its position changes as a side
                    // effect.
                    stream.Seek(0, SeekOrigin.Begin);
                }
                seekableStream = stream;
            }
            else
            {
                seekableStream = new TempStream(4194304);

                CopyStream(stream, seekableStream);
            }

            // After CopyStream the copy sits at its end, and this rewind puts it back at zero.
            if ((seekableStream.CanSeek) && (seekableStream.Position != 0))
            {
                seekableStream.Seek(0, SeekOrigin.Begin);
            }

            // A seekable source that is already a NonClosingStreamWrapper is used as it is rather
            // than wrapped twice.
            if (!(seekableStream is NonClosingStreamWrapper))
            {
                return new NonClosingStreamWrapper(seekableStream);
            }

            return seekableStream as NonClosingStreamWrapper;
        }

        private static void CopyStream(Stream src, Stream trg)
        {
            int bytes = 0;
            int bufferSize = 4096;
            byte[] buffer = new byte[bufferSize];
            int readLength = bufferSize;

            // For example, a 10,000-byte source is read as 4096, 4096 and 1808 bytes, and then a
            // read of 0 ends the loop.
            do
            {
                try
                {
                    bytes = src.Read(buffer, 0, readLength);
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("CopyStreamData READ FAILURE.  Could be a simple time-out if the source is being served live over the web...{0}", e.Message), e);
                }
                if (bytes > 0)
                {
                    trg.Write(buffer, 0, bytes);
                }
                else
                {
                    break;
                }
            } while (bytes > 0);
        }

        public new void Dispose()
        {
            Dispose(false);
        }

        protected override void Dispose(bool netFrameWorkDisposing)
        {
            if (!netFrameWorkDisposing)
            {
                base.Dispose(netFrameWorkDisposing);
                if (!ExternalOwnedDisposal)
                {
                    Content?.Dispose();
                }

                _ownedCopy?.Dispose();
                _ownedCopy = null;

                ClearContent();
            }
        }

        private void ClearContent()
        {
            // This nulls the property here and then the private field held by StreamContent two
            // base types up. The null-conditional call does nothing if that field is not found.
            Content = null;

            // NOTE: There is no way to set the "content" property of
            // the base class StreamContent. So we have to assign it through reflection.
            this.GetType().BaseType.BaseType.GetField("content", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(this, null);
        }
    }
}
