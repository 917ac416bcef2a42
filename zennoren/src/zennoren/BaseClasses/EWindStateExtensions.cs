/*
 * Adds localized names and a display order to EWindState, which extends the eight wind directions
 * with a windless state.
 */
namespace zennoren.BaseClasses
{
    public static class EWindStateExtensions
    {
        /// <summary>
        /// The cast relies on each non-windless EWindState having the same underlying value as the
        /// EWindDirection of the same name. Any other value throws in the direction extension.
        /// </summary>
        public static string ToLocalizedString(this EWindState me) => (
            (me == EWindState.WINDLESSNESS) ? Properties.Resources.Windless :
            ((EWindDirection)me).ToLocalizedString());

        public static string ToLocalizedShort(this EWindState me) => (
            (me == EWindState.WINDLESSNESS) ? Properties.Resources.Windless :
            ((EWindDirection)me).ToLocalizedShort());

        /// <summary>
        /// Puts the windless state first, followed by the directions in the same order as
        /// WindDirectionsOrdered.
        /// </summary>
        public static EWindState[] WindStatesOrdered { get; } = new EWindState[]
        {
                EWindState.WINDLESSNESS,
                EWindState.N,
                EWindState.NW,
                EWindState.W,
                EWindState.SW,
                EWindState.S,
                EWindState.SE,
                EWindState.E,
                EWindState.NE
        };
    }
}
