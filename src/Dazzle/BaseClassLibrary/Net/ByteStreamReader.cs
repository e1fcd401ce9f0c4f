using System;
using System.IO;

namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// Reads a stream to its end as bytes; disposing the reader disposes the stream.
    /// </summary>
    public class ByteStreamReader : IDisposable
    {
        private readonly Stream _stream;

        public ByteStreamReader(Stream stream)
        {
            _stream = stream;
        }

        public byte[] ReadToEnd()
        {
            using (var buffer = new MemoryStream())
            {
                _stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
