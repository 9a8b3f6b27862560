/*
 * Packs text for transport as UTF-8 bytes, gzip-compressed and base64-encoded; DecompressString
 * undoes the same steps in reverse order, so only strings made by CompressString decode.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CollaborationService.Shared.Utils
{
    /// <summary>
    /// Text as it travels compressed: UTF-8, gzip, base64.
    /// </summary>
    public static class StringCompressionExtensions
    {
        public static string CompressString(this string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            using (var output = new MemoryStream())
            {
                // The gzip stream must be disposed before output.ToArray, so its buffered data and
                // footer are written; ToArray still works after the MemoryStream is closed.
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                    gzip.Write(bytes, 0, bytes.Length);
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string DecompressString(this string compressed)
        {
            // Text that is not valid base64 throws FormatException, and bytes that are not gzip
            // data throw while reading.
            using (var input = new MemoryStream(Convert.FromBase64String(compressed)))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
