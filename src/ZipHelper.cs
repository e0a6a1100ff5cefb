/*
 * Converts strings to and from gzip-compressed, Base64-encoded text using Ionic.Zlib. Compressing
 * turns the string into UTF-8 bytes, runs Compress and encodes the result as Base64; decompressing
 * reverses each step. Null or empty input gives an empty string in both directions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zlib;

public class ZipHelper
{
    public static string GZipCompressString(string rawString)
    {
        if (string.IsNullOrEmpty(rawString) || rawString.Length == 0)
        {
            return string.Empty;

        }
        else
        {
            var rawData = Encoding.UTF8.GetBytes(rawString.ToString());

            var zippedData = Compress(rawData);
            return Convert.ToBase64String(zippedData);

        }
    }

    public static byte[] Compress(byte[] rawData)
    {

        using (var compressedStream = new MemoryStream())
        {
            // leaveOpen is true, so disposing the gzip stream writes its final block and trailer
            // into compressedStream without closing it. ToArray runs after that Dispose, so the
            // returned bytes are a complete gzip stream.
            using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress, true))
            {
                zipStream.Write(rawData, 0, rawData.Length);
                zipStream.Dispose();
                return compressedStream.ToArray();
            }
        }
    }

    /// <summary>
    /// 解压字符串
    /// </summary>
    public static string GZipDecompressString(string zippedString)
    {
        if (string.IsNullOrEmpty(zippedString) || zippedString.Length == 0)
        {
            return string.Empty;

        }
        else
        {
            // Text that is not valid Base64 makes Convert.FromBase64String throw a
            // FormatException, which is not caught here.
            var zippedData = Convert.FromBase64String(zippedString.ToString());

            zippedData = Decompress(zippedData);
            return Encoding.UTF8.GetString(zippedData, 0, zippedData.Length);
        }
    }

    public static byte[] Decompress(byte[] zippedData)
    {

        using (var ms = new MemoryStream(zippedData))
        {
            using (var zipStream = new GZipStream(ms, CompressionMode.Decompress))
            {
                using (MemoryStream outputStream = new MemoryStream())
                {
                    byte[] readBytes = new byte[1024];
                    while (true)
                    {
                        // Reads 1 KB at a time until Read returns 0, so output of any size is
                        // collected without knowing the uncompressed length in advance.
                        int readByteNum = zipStream.Read(readBytes, 0, readBytes.Length);
                        if (readByteNum <= 0)
                            break;

                        outputStream.Write(readBytes, 0, readByteNum);
                    }
                    return outputStream.ToArray();
                }
            }
        }
    }
}
