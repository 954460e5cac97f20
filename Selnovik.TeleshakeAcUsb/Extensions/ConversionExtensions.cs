/*
 * Converts strings into typed values, and turns times and other quantities into display text. The
 * millisecond formatters split a span into days, hours, minutes, seconds and milliseconds and
 * leave out the zero parts. The SI helpers all funnel into the four-argument ToSIUnitText, which
 * chooses a metric prefix from the magnitude and rounds the scaled number.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Selnovik.TeleshakeAcUsb.Extensions
{
    public static class ConversionExtensions
    {
        public static T Convert<T>(this string input)
        {
            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(T));

                if (converter != null)
                {
                    // Parses with the invariant culture, so a dot is the decimal separator on any
                    // machine. Only NotSupportedException is turned into a default value; other
                    // exceptions reach the caller.
                    return (T)converter.ConvertFromInvariantString(input);
                }

                return default(T);
            }
            catch (NotSupportedException)
            {
                return default(T);
            }
        }

        public static double ConvertMilliSecondsToSeconds(this double milliSeconds)
        {
            return milliSeconds / 1000;
        }

        public static double ConvertSecondsToMilliSeconds(this double seconds)
        {
            return seconds * 1000;
        }

        public static string ConvertMilliSecondsToStringExact(this double milliSeconds)
        {
            var timeSpan = TimeSpan.FromMilliseconds(milliSeconds);

            // Zero parts are skipped: 3723004 ms gives "1 h 2 m 3 s 4 ms", and 0 ms gives an empty
            // string.
            string text = (timeSpan.Duration().Days > 0 ? $"{timeSpan.Days:0} d " : string.Empty) +
                           (timeSpan.Duration().Hours > 0 ? $"{timeSpan.Hours:0} h " : string.Empty) +
                           (timeSpan.Duration().Minutes > 0 ? $"{timeSpan.Minutes:0} m " : string.Empty) +
                           (timeSpan.Duration().Seconds > 0 ? $"{timeSpan.Seconds:0} s " : string.Empty) +
                           (timeSpan.Duration().Milliseconds > 0 ? $"{timeSpan.Milliseconds:0} ms" : string.Empty);

            // Trim the last space
            if (text.EndsWith(" "))
            {
                // A trailing space is left only when the millisecond part is zero, so 2000 ms ends
                // as "2 s".
                text = text.Substring(0, text.Length - 1);
            }

            return text;
        }

        public static string ConvertMilliSecondsToStringExact(this long milliSeconds)
        {
            return GetFormattedTime(TimeSpan.FromMilliseconds(milliSeconds));
        }

        public static string ConvertMilliSecondsToStringExact(this ulong milliSeconds)
        {
            return GetFormattedTime(TimeSpan.FromMilliseconds(milliSeconds));
        }

        /// <summary>
        /// Shared by the long and ulong overloads, and builds the same text as the double overload.
        /// </summary>
        private static string GetFormattedTime(TimeSpan span)
        {
            string text = (span.Duration().Days > 0 ? $"{span.Days:0} d " : string.Empty) +
                          (span.Duration().Hours > 0 ? $"{span.Hours:0} h " : string.Empty) +
                          (span.Duration().Minutes > 0 ? $"{span.Minutes:0} m " : string.Empty) +
                          (span.Duration().Seconds > 0 ? $"{span.Seconds:0} s " : string.Empty) +
                          (span.Duration().Milliseconds > 0 ? $"{span.Milliseconds:0} ms" : string.Empty);

            // Trim the last space
            if (text.EndsWith(" "))
            {
                text = text.Substring(0, text.Length - 1);
            }

            return text;
        }

        public static string SecondsToText(this double seconds)
        {
            return ToSIUnitText(seconds, "s");
        }

        public static string SecondsToText(this double seconds, int digits)
        {
            return ToSIUnitText(seconds, "s", 0, digits);
        }

        public static string MilliSecondsToText(this double milliSeconds)
        {
            // The input is in units of 10^-3, so 1500 gives an exponent of 0 and the result is
            // "1.5 s".
            return ToSIUnitText(milliSeconds, "s", -3);
        }

        public static string MilliSecondsToText(this double milliSeconds, int digits)
        {
            return ToSIUnitText(milliSeconds, "s", -3, digits);
        }

        public static string ToSIUnitText(this double value, string unit)
        {
            return ToSIUnitText(value, unit, 0);
        }

        public static string ToSIUnitText(this double value, string unit, int valueExponent)
        {
            return ToSIUnitText(value, unit, valueExponent, 3);
        }

        public static string ToSIUnitText(this double value, string unit, int valueExponent, int digits)
        {
            // Subtracting 2 lets the shown number grow to several digits before the next prefix is
            // used. For 0.05 this gives floor(-1.3) - 2 = -4, and for 5000 it gives 3 - 2 = 1.
            var exponent = value.Equals(0) ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(value)) + valueExponent) - 2;

            // normalize exponent to be a multiple of three
            exponent = (exponent / 3) * 3;
            // The clamp keeps the exponent within the prefixes handled below, so huge values show
            // in k with a large number, for example 1e9 s as "1000000 ks".
            exponent = exponent.Clamp(-15, 3);

            // the value is given in units of 10^valueExponent
            var resultingValue = Math.Round(value / Math.Pow(10, exponent - valueExponent), digits).ToString(CultureInfo.InvariantCulture);

            switch (exponent)
            {
                case -15:
                    return $"{resultingValue} f{unit}";
                case -12:
                    return $"{resultingValue} p{unit}";
                case -9:
                    return $"{resultingValue} n{unit}";
                case -6:
                    return $"{resultingValue} µ{unit}";
                case -3:
                    return $"{resultingValue} m{unit}";
                case 0:
                    return $"{resultingValue} {unit}";
                case 3:
                    return $"{resultingValue} k{unit}";
            }

            // After the clamp, the exponent is a multiple of three from -15 to 3, and each of
            // those has a case above.
            throw new Exception($"Unknown scientific Exponent '{exponent}'");
        }
    }
}
