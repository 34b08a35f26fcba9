// Part of the stand-in for the fire-detection server: makes the PNG images it serves.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace FdsServer
{
    public static class PngImage
    {
        /// <summary>
        /// A width x height RGB image in one colour, with vertical stripes of a darker shade so
        /// that stripes (for example the sector) can be told apart.
        /// </summary>
        public static byte[] Make(int width, int height, byte r, byte g, byte b, int stripes)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    bool dark = stripes > 0 && (x * stripes / width) % 2 == 1;
                    raw.WriteByte(dark ? (byte)(r / 2) : r);
                    raw.WriteByte(dark ? (byte)(g / 2) : g);
                    raw.WriteByte(dark ? (byte)(b / 2) : b);
                }
            }

            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Fastest, true))
                raw.WriteTo(zlib);

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;  // bit depth
            header[9] = 2;  // colour type RGB
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, data.Length);
            png.Write(length);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            png.Write(typeBytes);
            png.Write(data);
            uint crc = Crc32(typeBytes, 0xFFFFFFFF);
            crc = Crc32(data, crc) ^ 0xFFFFFFFF;
            var crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, (int)crc);
            png.Write(crcBytes);
        }

        static uint Crc32(byte[] data, uint crc)
        {
            foreach (byte d in data)
            {
                crc ^= d;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        static void WriteBigEndian(byte[] data, int index, int value)
        {
            data[index] = (byte)(value >> 24);
            data[index + 1] = (byte)(value >> 16);
            data[index + 2] = (byte)(value >> 8);
            data[index + 3] = (byte)value;
        }
    }
}
