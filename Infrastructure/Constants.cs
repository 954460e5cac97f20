/*
 * Colors of the plots.
 */
using OxyPlot;

namespace Infrastructure;

public static class Constants
{
    /// <summary>
    /// Fixed plot colours, built once from RGB bytes when the class is first used and then shared
    /// by all plots.
    /// </summary>
    public static class OXY_COLORS
    {
        public static readonly OxyColor SELNOVIK_BLUE = OxyColor.FromRgb(0x00, 0x4B, 0x87);
        public static readonly OxyColor SELNOVIK_SILVER = OxyColor.FromRgb(0xA8, 0xA9, 0xAD);
        public static readonly OxyColor SELNOVIK_RED = OxyColor.FromRgb(0xC8, 0x10, 0x2E);
    }
}
