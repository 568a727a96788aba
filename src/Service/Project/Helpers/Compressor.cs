/*
 * Converts a string to gzip-compressed UTF-8 bytes and back, pumping data between memory streams
 * and a GZipStream through a 4096-byte buffer loop.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Helpers
{
    internal static class Compressor {
        public static void CopyTo(Stream src, Stream dest) {
            var bytes = new byte[4096];

            int cnt;

            // Read returns 0 only at end of stream; a short read simply writes fewer bytes.
            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        public static byte[] Zip(string str) {
            using var msi = new MemoryStream(Encoding.UTF8.GetBytes(str));
            using var mso = new MemoryStream();
            // The GZipStream must be disposed before ToArray so its last compressed block and
            // footer are flushed into mso.
            using (var gs = new GZipStream(mso, CompressionMode.Compress))
            {
                CopyTo(msi, gs);
            }

            return mso.ToArray();
        }

        public static string Unzip(byte[] bytes) {
            using var msi = new MemoryStream(bytes);
            using var mso = new MemoryStream();
            using (var gs = new GZipStream(msi, CompressionMode.Decompress))
            {
                CopyTo(gs, mso);
            }

            return Encoding.UTF8.GetString(mso.ToArray());
        }
    }
}
