using System;
using System.Linq;
using System.Text;

namespace Selnovik.TeleshakeAcUsb.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Converts a byte array into hex.
        /// </summary>
        public static string ByteArrayToString(this byte[] byteArray)
        {
            if (byteArray.Length == 0)
            {
                return string.Empty;
            }

            return byteArray.Select(x => string.Format("{0:X2}", x)).Aggregate((current, next) => current + "  " + next);
        }

        /// <summary>
        /// Converts a hex string into a byte array.
        /// Drops every "space symbol" from the string.
        /// If string.Length > 1 && odd number -> last Symbol will be dropped.
        /// </summary>
        public static byte[] StringToByteArray(this string hex)
        {
            hex = hex.Replace(" ", string.Empty);

            if (hex.Length == 0)
            {
                return new byte[0];
            }

            if (hex.Length == 1)
            {
                return new[]
                {
                    Convert.ToByte(hex, 16)
                };
            }

            return Enumerable.Range(0, hex.Length - hex.Length % 2).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        /// <summary>
        /// Adds space between every 2 bytes.
        /// </summary>
        public static string FormatHex(this string hex)
        {
            hex = hex.Replace(" ", string.Empty);

            if (hex.Length > 1)
            {
                var stringBuilder = new StringBuilder();

                for (var i = 0; i < hex.Length; i += 2)
                {
                    stringBuilder.Append(hex.Substring(i, hex.Length - 1 == i ? 1 : 2) + " ");
                }

                return stringBuilder.ToString().TrimEnd();
            }

            return hex;
        }

        public static string SingleValueToHexString<T>(this T val) where T : struct
        {
            return string.Format("0x{0:x}", Convert.ToByte(val));
        }
    }
}
