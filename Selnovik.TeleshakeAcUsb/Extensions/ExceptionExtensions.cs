using System;
using System.Text.RegularExpressions;

namespace Selnovik.TeleshakeAcUsb.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Make a readable exception message with only the first sentence
        /// (at most 100 characters. If that's not possible, it returns the
        /// first hundred characters from the message).
        /// </summary>
        /// <returns>The exception messqage</returns>
        public static string ToSimpleMessage(this Exception ex)
        {
            if (ex == null)
            {
                return "An unknown error occurred.";
            }

            var text = ex.Message;
            var m = Regex.Match(text, @"^(.*?)[.?!]");

            string result;
            if (m.Success && m.Value.Length <= 100)
            {
                result = m.Value;
            }
            else
            {
                if (text.Length > 100)
                {
                    result = text.Substring(0, 100) + "...";
                }
                else
                {
                    result = text;
                }
            }

            return result;
        }
    }
}
