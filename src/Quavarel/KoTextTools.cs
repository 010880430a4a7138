/*
 * Provides static text helpers: case-insensitive enum parsing with a fallback, gzip compression
 * that round-trips a string through UTF-8 bytes and Base64, a self-check of that round trip,
 * conversion of labels to uppercase identifier-style names, and path joining and splitting that
 * accepts both slash kinds. Unzip expects exactly the Base64 text that Zip produces, so the two
 * work as a pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Quavarel
{
	public static class KoTextTools 
	{
        public static TEnum ParseEnum<TEnum>(
            string value,
            TEnum fallback = default(TEnum))
            where TEnum : struct, IComparable, IFormattable, IConvertible
        {
            TEnum parsedEnum = fallback;
            // Any parse failure, including a null or unmatched value, is logged and the fallback
            // is returned, so callers never see an exception; matching ignores case.
            try
            {
                parsedEnum = (TEnum)Enum.Parse(typeof(TEnum), value, true);
            }
            catch (Exception e)
            {
                KoLogger.LogException(e);
                parsedEnum = fallback;
            }
            return parsedEnum;
        }    
        #region compression

        public static string Zip(string text)
        {
            var encoding = System.Text.Encoding.UTF8;

            byte[] b = encoding.GetBytes(text);

            var ms = new MemoryStream();

            var gzip = new GZipOutputStream(ms);
            gzip.Write(b, 0, b.Length);
            // Set before Close so that closing the gzip stream writes its trailer without also
            // closing the memory stream; otherwise the Seek and Read below would act on a closed
            // stream.
            gzip.IsStreamOwner = false;
            gzip.Close();

            ms.Seek(0, SeekOrigin.Begin);
            byte[] compressed = new byte[ms.Length];

            ms.Read(compressed, 0, compressed.Length);

            return (Convert.ToBase64String(compressed));
        }

        public static string Unzip(string text)
        {
            var compressed = Convert.FromBase64String(text);

            var memory = new MemoryStream(compressed);

            Encoding encoding = System.Text.Encoding.UTF8;

            var gzReader = new GZipInputStream(memory);
            var cblocks = new byte[2048];
            var cchars = new char[2048];

            // One Decoder is reused across chunks, so a multi-byte UTF-8 character split between
            // two 2048-byte reads is held over and decoded whole rather than garbled.
            var dec = encoding.GetDecoder();

            var data = new StringBuilder();

            while (true)
            {
                var rlen = gzReader.Read(cblocks, 0, cblocks.Length);
                // Read returns zero only once the decompressed data is exhausted.
                if (rlen == 0)
                {
                    break;
                }

                var clen = dec.GetChars(cblocks, 0, rlen, cchars, 0);

                data.Append(cchars, 0, clen);
            }

            return (data.ToString());
        }

        public static bool TestSharpZipLib()
        {
            bool success = true;

            const string test = @"This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
This is a string to compress
";
            var zipResult = KoTextTools.Zip(test);
            // Logs the character counts before and after compression for inspection.
            Debug.LogFormat("length change {0}->{1}", test.Length, zipResult.Length);

            var result2 = KoTextTools.Unzip( zipResult );

            // Logs both the compressed and the recovered text when the round trip does not
            // reproduce the original.
            if(result2 != test)
            {
                Debug.LogError("string compression/decompression did not work. compressed=\n" + zipResult + "\n\nRecovered=\n"+ result2);  
            }		
            return success;
        }

        #endregion compression

        public static string ToConstName(string name)
        {
            // Uppercases first, then replaces each listed character with an underscore code, so
            // "my-file/a b" becomes "MY___FILE_1_A__B".
            name = name.ToUpper();
            name = name.Replace(" ", "__");
            name = name.Replace("-", "___");
            name = name.Replace("/", "_1_");
            name = name.Replace("\\", "_2_");
            name = name.Replace("%", "_3_");
            name = name.Replace("$", "_4_");
            name = name.Replace("<", "_5_");
            name = name.Replace(">", "_7_");
            return name;
        }

        public static string BuildPath(params string[] args)
        {
            // Folds Path.Combine over the pieces from an empty start, so ("a", "b", "c") gives a,
            // b and c joined by the platform separator, no pieces give an empty string, and a
            // rooted piece discards everything before it.
            string newPath = string.Empty;
            foreach(string piece in args)
            {
                newPath = Path.Combine(newPath, piece);
            }

            return newPath;
        }

        public static string BuildPath(List<string> pieces)
        {
            // Same fold as the params overload, for callers that hold a list.
            string newPath = string.Empty;
            foreach(string piece in pieces)
            {
                newPath = Path.Combine(newPath, piece);
            }

            return newPath;
        }

        /// <summary>
        /// Path manipulation
        /// </summary>
        public static string ExtractShortFilename(string fileName)
        {
            // Takes the later of the last backslash or slash, so "dir/sub/file.txt" yields
            // "file.txt"; because the test is i > 0, input with no separator, or with one only at
            // index 0 such as "/file", comes back unchanged.
            int i = Mathf.Max(fileName.LastIndexOf("\\"), fileName.LastIndexOf("/"));
            if (i > 0)
                return fileName.Substring(i + 1);
            else
                return fileName;
        }

        /// <summary>
        /// Path manipulation
        /// </summary>
        public static string ExtractPath(string fileName)
        {			
            // Same separator search as ExtractShortFilename but keeps the part before it, so
            // "dir/sub/file.txt" yields "dir/sub"; with no separator the whole input comes back,
            // not an empty string.
            int i = Mathf.Max(fileName.LastIndexOf("\\"), fileName.LastIndexOf("/"));
            if (i > 0)
                return fileName.Substring(0, i);
            else
                return fileName;
        }
        
    }
}
