/*
 * Packs and unpacks section bodies as a zlib stream (RFC 1950: header, deflate data, Adler-32).
 */
using System.IO;
using System.IO.Compression;

namespace Configuration.Utils
{
    public static class ZLibHelper
    {
        public static byte[] Compress(byte[] data)
        {
            using MemoryStream output = new MemoryStream();
            // The zlib stream is disposed before output is read, because the last deflate block
            // and the Adler-32 trailer are only written on dispose; MemoryStream.ToArray still
            // works after this closes output.
            using (ZLibStream zlib = new ZLibStream(output, CompressionLevel.Optimal))
            {
                zlib.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        public static byte[] Decompress(byte[] data)
        {
            using MemoryStream output = new MemoryStream();
            // Reads to the end of the zlib stream; data that is not valid zlib makes the read
            // throw.
            using (ZLibStream zlib = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                zlib.CopyTo(output);
            }
            return output.ToArray();
        }
    }
}
