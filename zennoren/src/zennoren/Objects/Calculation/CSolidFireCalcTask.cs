/*
 * Adapts the liquid-fire calculation to a solid storage pile. When a parent is attached, it caches
 * the storage height from the COutdoorInstallationSolid obtained through getObjectCast. It adds
 * that height to every flame length the base class computes, and it writes a report equation that
 * includes the height term.
 */
using LaTeX;

namespace zennoren.Objects.Calculation
{
    [telrara.Project.NotSerializingClass]
    class CSolidFireCalcTask : CLiquidFireCalcTask
    {
        /// <summary>
        /// Set only in afterSetParent when a parent exists, so until then it stays 0 and the flame
        /// length equals the base value.
        /// </summary>
        double _storageHeight;

        public override void afterSetParent()
        {
            base.afterSetParent();

            if (_parent != null)
                _storageHeight = getObjectCast<COutdoorInstallationSolid>().StorageHeight;
        }

        /// <summary>
        /// Example: a base length of 12 m with a storage height of 3 m gives 15 m.
        /// </summary>
        protected override double GetFireLength(double u, double windVelocity, double d, double psi, double ro)
        {
            return base.GetFireLength(u, windVelocity, d, psi, ro) + _storageHeight;
        }

        protected override string GetFireLengthLog(double u, string u0, string d0, string psi0, string Roa0, string L0)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AddParagraph("Длина пламени (с учетом высоты складирования):");
            // The value of u picks which formula is printed: u >= 1 uses the 55 coefficient with
            // exponents 0.67 and -0.21, and otherwise 42 with 0.61. In both, the height is printed
            // with at most one decimal.
            if (u >= 1)
                sb.AddEquation($"L = H_{{скл.}} + 55 \\cdot d \\cdot {{\\left( \\frac{{m'}}{{\\rho_a \\cdot \\sqrt{{g \\cdot d}}}} \\right)}}^{{0{{,}}67}} \\cdot u^{{-0{{,}}21}}_* \r\n                    = {_storageHeight:0.#} + 55 \\cdot {d0} \\cdot {{\\left( \\frac{{{psi0}}}{{{Roa0} \\cdot \\sqrt{{9{{,}}81 \\cdot {d0}}}}} \\right)}}^{{0{{,}}67}} \\cdot {u0}^{{-0{{,}}21}} = {L0}~\\text{{м}}.");
            else
                sb.AddEquation($"L = H_{{скл.}} + 42 \\cdot d \\cdot {{\\left( \\frac{{m'}}{{\\rho_a \\cdot \\sqrt{{g \\cdot d}}}} \\right)}}^{{0{{,}}61}} \r\n                    = {_storageHeight:0.#} + 42 \\cdot {d0} \\cdot {{\\left( \\frac{{{psi0}}}{{{Roa0} \\cdot \\sqrt{{9{{,}}81 \\cdot {d0}}}}} \\right)}}^{{0{{,}}61}} = {L0}~\\text{{м}}.");

            return sb.ToString();
        }
    }
}
