/*
 * Converts between the editor's transparency percent and an alpha byte, rounding both ways: alpha
 * 128 gives 50%, and 50% gives 128 because Math.Round sends 127.5 to the even 128.
 */
using System;

namespace Tumbleweed.Helpers
{
    /// <summary>
    /// The color editor's Transparency control is a percent while Color stores
    /// alpha from 0 to 255. Keep the round trip in this small unit-testable helper.
    /// </summary>
    internal static class ColorTransparency
    {
        public static double ToPercent(byte alpha)
        {
            return Math.Round((1d - alpha / 255d) * 100d);
        }

        public static byte ToAlpha(double percent)
        {
            return (byte)Math.Round(255d * (1d - percent / 100d));
        }
    }
}
