/*
 * Computes the standard reflected CRC-32, the variant zlib uses, over a byte range by passing it
 * to SharpZipLib's Crc32 class.
 */
using System;
using System.Security.Cryptography;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Checksum;

namespace DeviseConfiguration.Utils
{
    class ZlibCrc32
    {
        internal static UInt32 Crc32Result(byte[] byteArray, int offset, int length)
        {
            var crc32alg = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            crc32alg.Update(new ArraySegment<byte>(byteArray, offset, length));
            return (UInt32)crc32alg.Value;
        }
    }
}
