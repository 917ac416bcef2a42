// CalcHelper: the program's native calculation helper, loaded through [DllImport("CalcHelper.dll")]
// in CalcHelperDLL.cs (cdecl; AddRow with CharSet.Unicode). The behaviour of each function is
// worked out from its callers, names and comments in the program. Built by
// zennoren/CalcHelper.targets with g++ into libCalcHelper.so beside the program (Mono strips
// ".dll" and probes lib<name>.so in the assembly's folder).
#include <cmath>

// The standard normal distribution function Φ(x) = 1/√(2π) ∫_{-∞}^{x} exp(-u²/2) du.
// CIndustrialBuilding takes E = 1 - NormalCDF(-γ) = Φ(γ), e.g. γ ≈ 0.333 gives E ≈ 0.63.
extern "C" double NormalCDF(double x)
{
    return 0.5 * std::erfc(-x / std::sqrt(2.0));
}

// Probit Pr -> probability: Q_d = 1/√(2π) ∫_{-∞}^{Pr-5} exp(-U²/2) dU = Φ(Pr - 5), as the reports
// write it beside every call (Pr = 5 gives 0.5, Pr = -∞ gives 0). Utils.Qd calls it the integral
// Laplace function; the normalisation is the one of the report formula, not Laplace's Φ0.
extern "C" double Qd(double Pr)
{
    return NormalCDF(Pr - 5.0);
}

// Linear interpolation (and extrapolation) of y at x on the line through (x1, y1) and (x2, y2);
// e.g. the distance where the heat flux is 4 kW/m² from the two neighbouring table rows. Equal x1
// and x2 give y1.
extern "C" double Interpolate(double x, double x1, double x2, double y1, double y2)
{
    if (x1 == x2)
        return y1;
    return y1 + (x - x1) * (y2 - y1) / (x2 - x1);
}

// Share of the flame hidden by a shield from a person at the test point (0 = no protection,
// 1 = full); the heat flux behind the shield is multiplied by (1 - rate).
// Geometry, in the vertical plane through the flame point, the shield crossing and the test point:
// the flame is a vertical radiator from the ground up to flameHeight, distanceToFlame behind the
// shield; the shield is a wall of shieldHeight; the person stands distanceToTestPoint in front of
// it and is judged at head height, ManHeight = 1.7 m as in BurnerShieldProtection (the head sees
// the most flame, so this is the conservative choice). The sight line from the head over the top
// of the shield meets the flame at
//     z = h + (shieldHeight - h) * (distanceToTestPoint + distanceToFlame) / distanceToTestPoint,
// and the flame below z is hidden: rate = clamp(z / flameHeight, 0, 1). Full protection
// (z >= flameHeight) means shieldHeight >= h * dF / (dT + dF) + flameHeight * dT / (dT + dF), the
// same line as case 2 of BurnerShieldProtection.GetRequiredShieldHeight. A shield lower than the
// head hides only the foot of the flame (nothing once the sight line reaches the ground before
// the flame); a person standing at the shield is fully covered by a shield above his head.
extern "C" double GetProtectRate(double distanceToTestPoint, double distanceToFlame, double shieldHeight, double flameHeight)
{
    const double h = 1.7;
    if (distanceToTestPoint <= 0)
        return shieldHeight > h ? 1.0 : 0.0;
    double z = h + (shieldHeight - h) * (distanceToTestPoint + distanceToFlame) / distanceToTestPoint;
    if (flameHeight <= 0)
        return z > 0 ? 1.0 : 0.0;
    return std::fmin(1.0, std::fmax(0.0, z / flameHeight));
}

// One LaTeX longtable row, "c1 & c2 & ... & cn \\ \hline", as CLatexTable writes its header row
// and CReportGenerator its custom rows (the table has vertical rules and no closing \hline, so
// every row ends with its own). Strings are UTF-16 (CharSet.Unicode; char16_t, since wchar_t is
// 32-bit on Linux); a null column is empty. buffer holds length characters including the
// terminating zero. Returns the number of characters written, or -1 (and an empty string) when
// the row does not fit.
extern "C" int AddRow(const char16_t* const* cols, int col_count, char16_t* buffer, int length)
{
    static const char16_t sep[] = u" & ";
    static const char16_t end[] = u" \\\\ \\hline";
    if (buffer == nullptr || length <= 0)
        return -1;
    int pos = 0;
    auto put = [&](const char16_t* s) {
        for (; s != nullptr && *s != 0; ++s, ++pos)
            if (pos < length - 1)
                buffer[pos] = *s;
    };
    for (int i = 0; i < col_count; ++i)
    {
        if (i > 0)
            put(sep);
        put(cols[i]);
    }
    put(end);
    if (pos > length - 1)
    {
        buffer[0] = 0;
        return -1;
    }
    buffer[pos] = 0;
    return pos;
}
