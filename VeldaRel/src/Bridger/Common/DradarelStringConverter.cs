using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Text conversions between .NET strings and the UTF-8 text the engine and the web server use.
    /// </summary>
    public static class DradarelStringConverter
    {
        /// <summary>
        /// URL-encodes the text as UTF-8, for query strings and form values.
        /// </summary>
        public static string GetUrlUtf8String(this string text)
        {
            return HttpUtility.UrlEncode(text, Encoding.UTF8);
        }

        /// <summary>
        /// Reads a zero-terminated UTF-8 string; null for a zero pointer.
        /// </summary>
        public static string Utf8IntPtrToUnicodeString(IntPtr ptr)
        {
            return Marshal.PtrToStringUTF8(ptr);
        }

        /// <summary>
        /// Fills a fixed native buffer of size bytes. Longer text is cut so that the last byte stays
        /// zero.
        /// </summary>
        public static byte[] UnicodeStringToUtf8Bytes(string text, int size)
        {
            var result = new byte[size];
            if (string.IsNullOrEmpty(text)) return result;
            var bytes = Encoding.UTF8.GetBytes(text);
            Array.Copy(bytes, result, Math.Min(bytes.Length, size - 1));
            return result;
        }

        /// <summary>
        /// Reads a fixed native buffer up to its first zero byte.
        /// </summary>
        public static string Utf8BytesToUnicodeString(byte[] bytes)
        {
            if (bytes == null) return null;
            var length = Array.IndexOf(bytes, (byte)0);
            return Encoding.UTF8.GetString(bytes, 0, length < 0 ? bytes.Length : length);
        }
    }
}
