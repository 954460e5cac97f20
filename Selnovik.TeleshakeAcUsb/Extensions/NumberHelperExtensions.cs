/*
 * Clamps numbers into a range and rounds them up to a step.
 */
using System;

namespace Selnovik.TeleshakeAcUsb.Extensions
{
    public static class NumberHelperExtensions
    {
        public static int Clamp(this int value, int min, int max)
        {
            // If min exceeds max, min is returned whatever the value.
            return Math.Max(min, Math.Min(max, value));
        }

        public static float Clamp(this float value, float min, float max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static double Clamp(this double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static int StepRound(this int oldValue, int step)
        {
            // Always moves to the next multiple strictly above the value: 10 with step 5 gives 15,
            // and 7 with step 5 gives 10.
            return (int)(Math.Floor(1.0 * oldValue / step + 1) * step);
        }

        public static double StepRound(this double oldValue, double step)
        {
            return Math.Floor(oldValue / step + 1) * step;
        }
    }
}
