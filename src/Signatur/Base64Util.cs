using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Registrierkassa.Signatur
{
    public class Base64Util
    {
        public static string Base64Encode(string text, bool urlEncode)
        {
            return Base64Encode(Encoding.UTF8.GetBytes(text), urlEncode);
        }

        /// <summary>urlEncode: das Alphabet für URLs ("-" und "_" statt "+" und "/").</summary>
        public static string Base64Encode(byte[] daten, bool urlEncode)
        {
            string base64 = Convert.ToBase64String(daten);
            return urlEncode ? base64.Replace('+', '-').Replace('/', '_') : base64;
        }

        public static byte[] Base64DecodeToByteArray(string base64)
        {
            return Convert.FromBase64String(base64);
        }

        /// <summary>
        /// Eine ganze Dezimalzahl ergibt ihre Hex-Ziffern, anderer Text das Hex seiner UTF-8-Bytes.
        /// </summary>
        public static string ToHex(string text)
        {
            long zahl;
            if (long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out zahl))
                return zahl.ToString("x");
            return String.Concat(Encoding.UTF8.GetBytes(text).Select(b => b.ToString("x2")));
        }
    }
}
