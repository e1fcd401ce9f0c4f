// Stands in for the store server's image service: writes a small one-colour PNG, so each resource's
// images and icons differ by the colour its data gives it.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace StoreServer
{
    internal static class Png
    {
        /// <summary>
        /// A size x size RGB image of one colour, given as six hex digits ("3366CC").
        /// </summary>
        public static byte[] Create(int size, string colour)
        {
            int rgb = Convert.ToInt32(colour, 16);
            var raw = new byte[size * (1 + size * 3)];
            for (int y = 0, i = 0; y < size; y++)
            {
                raw[i++] = 0; // filter: none
                for (int x = 0; x < size; x++)
                {
                    raw[i++] = (byte)(rgb >> 16);
                    raw[i++] = (byte)(rgb >> 8);
                    raw[i++] = (byte)rgb;
                }
            }

            var header = new byte[13];
            WriteInt(header, 0, size);
            WriteInt(header, 4, size);
            header[8] = 8; // bit depth
            header[9] = 2; // colour type: RGB

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", Zlib(raw));
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] Zlib(byte[] data)
        {
            var output = new MemoryStream();
            output.WriteByte(0x78);
            output.WriteByte(0x01);
            using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
            {
                deflate.Write(data, 0, data.Length);
            }
            uint a = 1, b = 0;
            foreach (byte d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            var adler = new byte[4];
            WriteInt(adler, 0, (int)((b << 16) | a));
            output.Write(adler, 0, 4);
            return output.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 0);
            Array.Copy(data, 0, chunk, 4, data.Length);
            var number = new byte[4];
            WriteInt(number, 0, data.Length);
            png.Write(number, 0, 4);
            png.Write(chunk, 0, chunk.Length);
            WriteInt(number, 0, (int)Crc(chunk));
            png.Write(number, 0, 4);
        }

        private static uint Crc(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte d in data)
            {
                crc ^= d;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc ^ 0xFFFFFFFF;
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
