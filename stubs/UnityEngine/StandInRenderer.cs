// The Unity stand-in's renderer (not Unity API): nothing is drawn; a captured frame is a blank
// (black, opaque) PNG image of the screen's size.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine.StandIn
{
    public static class Renderer
    {
        public static byte[] BlankPng(int width, int height)
        {
            var raw = new byte[(width * 4 + 1) * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) raw[y * (width * 4 + 1) + 1 + x * 4 + 3] = 255;
            byte[] idat;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
                idat = ms.ToArray();
            }
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                var ihdr = new byte[13];
                be(ihdr, 0, width); be(ihdr, 4, height);
                ihdr[8] = 8; ihdr[9] = 6;
                chunk(png, "IHDR", ihdr);
                chunk(png, "IDAT", idat);
                chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void be(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        private static void chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            be(len, 0, data.Length);
            s.Write(len, 0, 4);
            var typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(typeAndData, 0);
            data.CopyTo(typeAndData, 4);
            s.Write(typeAndData, 0, typeAndData.Length);
            var crc = new byte[4];
            be(crc, 0, (int)crc32(typeAndData));
            s.Write(crc, 0, 4);
        }

        private static uint crc32(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }
    }
}
