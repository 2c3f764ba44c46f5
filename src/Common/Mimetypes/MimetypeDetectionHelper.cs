using System.IO;
using System.Text;

namespace QuaraNo.Common.Mimetypes
{
    /// <summary>
    /// Detects properties of a file's content.
    /// </summary>
    public class MimetypeDetectionHelper
    {
        /// <summary>The number of bytes read from the start of a file to detect its encoding.</summary>
        private const int SampleSize = 65536;

        /// <summary>
        /// Detects the encoding of a file from its start. A byte order mark gives UTF-8, UTF-16 LE or BE,
        /// or UTF-32 LE. Without one, the file is UTF-8 when its bytes are valid UTF-8, else Latin-1.
        /// </summary>
        public Encoding DetectEncoding(FileInfo file)
        {
            var buffer = new byte[SampleSize];
            int length;
            using (var fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
            {
                length = fs.ReadAtLeast(buffer, buffer.Length, false);
            }
            if (length >= 3 && buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
            {
                return Encoding.UTF8;
            }
            if (length >= 4 && buffer[0] == 0xFF && buffer[1] == 0xFE && buffer[2] == 0 && buffer[3] == 0)
            {
                return Encoding.UTF32;
            }
            if (length >= 2 && buffer[0] == 0xFF && buffer[1] == 0xFE)
            {
                return Encoding.Unicode;
            }
            if (length >= 2 && buffer[0] == 0xFE && buffer[1] == 0xFF)
            {
                return Encoding.BigEndianUnicode;
            }
            try
            {
                // A character cut off at the end of the sample is not an error, as flush is false.
                new UTF8Encoding(false, true).GetDecoder().GetCharCount(buffer, 0, length, false);
                return Encoding.UTF8;
            }
            catch (DecoderFallbackException)
            {
                return Encoding.Latin1;
            }
        }
    }
}
