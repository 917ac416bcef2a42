/*
 * Supplies temperature-dependent air properties: two come from tables sampled every 10 degrees
 * from 0 to 70 and evaluated through Utils.Interpolate, and density comes from a closed formula.
 */
namespace zennoren.Objects
{
    class CAir
    {
        public static double lambda(double t)
        {
            // The tabulated values and t are passed to Utils.Interpolate, and the result is
            // returned without scaling.
            return Utils.Interpolate(new double[] { 0, 10, 20, 30, 40, 50, 60, 70 }, new[] { 0.0244, 0.0251, 0.0259,
                0.0267, 0.0276, 0.0283, 0.0290, 0.0296 }, t);
        }

        /// <summary>
        /// Динамическая вязкость воздуха, МПа*с
        /// </summary>
        public static double v(double t)
        {
            // The result is scaled by 1e-6, so the table entry 15.06 at t = 20 becomes 1.506e-5.
            return Utils.Interpolate(new double[] { 0, 10, 20, 30, 40, 50, 60, 70 }, new[] { 13.28, 14.16, 15.06, 16.00,
                16.96, 17.95, 18.97, 20.02 }, t) * 1e-6;
        }

        /// <summary>
        /// г/дм3
        /// </summary>
        public static double Ro(double t)
        {
            // At t = 0 this gives 29.0 / 22.413 ≈ 1.294. The denominator grows by 0.00367 per
            // degree, so density falls as t rises.
            return 29.0 / (22.413 * (1 + 0.00367 * t));
        }
    }
}
