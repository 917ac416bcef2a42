/*
 * Computes and caches the probability of each wind state from a climate's percentages. Two
 * dictionaries are built together: one ignores calm periods and one scales the directions by the
 * non-calm share. The pair is shared process-wide and is rebuilt only after ClearActualWindRates
 * drops it.
 */
using System.Collections.Generic;

namespace zennoren.BaseClasses
{
    public static class IClimateExtentions
    {
        static readonly object lockObject = new object();
        static Dictionary<EWindState, double> _actualWindRatesWithoutWindless = null;
        static Dictionary<EWindState, double> _actualWindRatesConsideringWindless = null;
        /// <summary>
        /// The climate argument is unused; both caches are cleared, so the next ActualWindRates
        /// call rebuilds them.
        /// </summary>
        public static void ClearActualWindRates(this IClimate a)
        {
            _actualWindRatesConsideringWindless = null;
            _actualWindRatesWithoutWindless = null;
        }

        /// <summary>
        /// Once built, the cached dictionaries are returned whatever climate is passed, until they
        /// are cleared. For example, with WindlessPercent 20 and WindPercent[N] 10, N maps to 0.10
        /// without calm and 0.8 × 0.1 = 0.08 with it, while WINDLESSNESS maps to 0 and 0.2.
        /// </summary>
        public static Dictionary<EWindState, double> ActualWindRates(this IClimate climate, bool isConsideringWindless)
        {
            lock (lockObject)
                if (_actualWindRatesWithoutWindless == null || _actualWindRatesConsideringWindless == null)
                {
                    _actualWindRatesWithoutWindless = new Dictionary<EWindState, double>();
                    _actualWindRatesConsideringWindless = new Dictionary<EWindState, double>();

                    var windlessPercent = climate.WindlessPercent / 100.0;
                    _actualWindRatesWithoutWindless.Add(EWindState.WINDLESSNESS, 0.0);
                    _actualWindRatesConsideringWindless.Add(EWindState.WINDLESSNESS, windlessPercent);

                    // If the direction percentages sum to 100, the considering-windless rates sum
                    // to 1. The windless share takes windlessPercent and the directions share the
                    // remaining fraction.
                    var remainder = 1 - windlessPercent;

                    foreach (EWindDirection dir in EWindDirectionExtensions.WindDirectionsOrdered)
                    {
                        double v = climate.WindPercent[dir] / 100.0;
                        _actualWindRatesWithoutWindless.Add((EWindState)dir, v);
                        _actualWindRatesConsideringWindless.Add((EWindState)dir, remainder * v);
                    }
                }
            return isConsideringWindless ? _actualWindRatesConsideringWindless : _actualWindRatesWithoutWindless;
        }
    }
}
