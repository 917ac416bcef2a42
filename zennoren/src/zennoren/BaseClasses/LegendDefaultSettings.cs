/*
 * Defines the default legend colour gradients, threshold levels and smoothing flags for each map
 * type, and resolves them by setting name. Each legend is built by pairing a gradient's colours
 * with a level array in order. All of them are static, so every caller shares the same instances.
 */
using System.Linq;
using telrara.Data;
using telrara.Buses;

namespace zennoren.BaseClasses
{
    public static class LegendDefaultSettings
    {
        /// <summary>
        /// Any unrecognised name, including null, falls back to the danger legend.
        /// </summary>
        public static LegendRangesList GetLegendRangesByName(string name)
        {
            switch (name)
            {
                case "FireLegendRanges": return FireLegendRanges;
                case "ExplosionLegendRanges": return ExplosionLegendRanges;
                case "FlashLegendRanges": return FlashLegendRanges;
                case "DangerLegendRanges": return DangerLegendRanges;
                case "PotentialRiskLegendRanges": return PotentialRiskLegendRanges;
                case "PersonalRiskLegendRanges": return PersonalRiskLegendRanges;
                default: return DangerLegendRanges;
            }
        }

        /// <summary>
        /// An unrecognised name falls back to the danger smoothing flag, which is true.
        /// </summary>
        public static bool GetLegendSmoothByName(string name)
        {
            switch(name)
            {
                case "IsFireLegendSmooth": return IsFireLegendSmooth;
                case "IsExplosionLegendSmooth": return IsExplosionLegendSmooth;
                case "IsFlashLegendSmooth": return IsFlashLegendSmooth;
                case "IsDangerLegendSmooth": return IsDangerLegendSmooth;
                case "IsPotentialRiskLegendSmooth": return IsPotentialRiskLegendSmooth;
                case "IsPersonalRiskLegendSmooth": return IsPersonalRiskLegendSmooth;
                default: return IsDangerLegendSmooth;
            }
        }

        /// <summary> An opaque colour as the ARGB int the legend ranges hold. </summary>
        private static int FromRgb(byte r, byte g, byte b) => System.Drawing.Color.FromArgb(r, g, b).ToArgb();

        /// <summary>
        /// These gradients are ARGB ints running from blue through cyan, green and yellow to red.
        /// The longer arrays add intermediate steps, and the 10-colour version adds a darker colour
        /// at each end.
        /// </summary>
        public static int[] Gradient_5_Colors { get; } = new int[] {
            FromRgb(0, 0,0xFF), FromRgb(0, 0xFF, 0xFF), FromRgb(0, 0xFF, 0),
            FromRgb(0xFF, 0xFF, 0), FromRgb(0xFF, 0, 0)    
        };

        public static int[] Gradient_6_Colors { get; } = new int[] {
            FromRgb(0, 0, 0xFF), FromRgb(0, 127, 0xFF), FromRgb(0, 0xFF, 0xFF), FromRgb(0, 0xFF, 0),
            FromRgb(0xFF, 0xFF, 0), FromRgb(0xFF, 0, 0)    
        };

        public static int[] Gradient_7_Colors { get; } = new int[] {
            FromRgb(0, 0, 0xFF), FromRgb(0, 127, 0xFF), FromRgb(0, 0xFF, 0xFF), FromRgb(0, 0xFF, 0),
            FromRgb(0xFF, 0xFF, 0), FromRgb(0xFF, 127, 0), FromRgb(0xFF, 0, 0)    
        };

        public static int[] Gradient_8_Colors { get; } = new int[] {
            FromRgb(0, 0, 0xFF), FromRgb(0, 127, 0xFF), FromRgb(0, 0xFF, 0xFF), FromRgb(0, 0xFF, 150),
            FromRgb(0xB4, 0xFF, 0), FromRgb(0xFF, 0xFF, 0), FromRgb(0xFF, 127, 0), FromRgb(0xFF, 0, 0)    
        };

        public static int[] Gradient_10_Colors { get; } = new int[] {
            FromRgb(100, 0,0xE1), FromRgb(0, 0,0xFF), FromRgb(0, 127, 0xFF), FromRgb(0, 0xFF, 0xFF),
            FromRgb(0, 0xFF, 150), FromRgb(0xB4, 0xFF, 0), FromRgb(0xFF, 0xFF, 0), FromRgb(0xFF, 127, 0),
            FromRgb(0xFF, 0, 0), FromRgb(200, 0, 0)    
        };

        /// <summary>
        /// Zip pairs the first colour with the first level and stops at the shorter array. This is
        /// why each level array has exactly as many entries as its gradient: here, five.
        /// </summary>
        private static readonly double[] FireLegendLevels5 = new double[] { 4, 7, 10, 13.9, 30 };
        public static LegendRangesList FireLegendRanges { get; } = new LegendRangesList(
            Gradient_5_Colors.Zip(FireLegendLevels5, (c, l) => new LegendRange(c, l)));
        public static readonly bool IsFireLegendSmooth = false;

        private static readonly double[] ExplosionLegendLevels7 = new double[] { 5, 12, 28, 53, 70, 100, 125 };
        public static LegendRangesList ExplosionLegendRanges { get; } = new LegendRangesList(
            Gradient_7_Colors.Zip(ExplosionLegendLevels7, (c, l) => new LegendRange(c, l)));
        public static readonly bool IsExplosionLegendSmooth = false;

        /// <summary>
        /// The flash legend has a single red range at level 1, with no gradient.
        /// </summary>
        public static LegendRangesList FlashLegendRanges { get; } = new LegendRangesList(
            new LegendRange[] { new LegendRange(System.Drawing.Color.Red.ToArgb(), 1) });

        public static readonly bool IsFlashLegendSmooth = false;

        /// <summary>
        /// These are ten evenly spaced levels from 0.1 to 1.0, matched to the ten-colour gradient.
        /// </summary>
        private static readonly double[] DangerLegendLevels10 = new double[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };
        public static LegendRangesList DangerLegendRanges { get; } = new LegendRangesList(
            Gradient_10_Colors.Zip(DangerLegendLevels10, (c, l) => new LegendRange(c, l)));
        public static readonly bool IsDangerLegendSmooth = true;

        /// <summary>
        /// These are eight integer levels from -12 to -5, matched to the eight-colour gradient. The
        /// personal-risk legend below uses the same levels, but its smoothing flag is on.
        /// </summary>
        static readonly double[] PotentialRiskLegendLevels8 = new double[] { -12, -11,-10, -9, -8,-7, -6, -5 };
        public static LegendRangesList PotentialRiskLegendRanges { get; } = new LegendRangesList(
            Gradient_8_Colors.Zip(PotentialRiskLegendLevels8, (c, l) => new LegendRange(c, l)));
        public static readonly bool IsPotentialRiskLegendSmooth = false;

        static readonly double[] PersonalRiskLegendLevels8 = new double[] { -12, -11, -10, -9, -8, -7, -6, -5 };
        public static LegendRangesList PersonalRiskLegendRanges { get; } = new LegendRangesList(
    Gradient_8_Colors.Zip(PersonalRiskLegendLevels8, (c, l) => new LegendRange(c, l)));
        public static readonly bool IsPersonalRiskLegendSmooth = true;
    }
}
