using System;

namespace zennoren.BaseClasses.Calculation
{
  /// <summary>
  /// Реализация для расчета защиты от горения факела в виде светоэкрана
  /// </summary>
  public static class BurnerShieldProtection
  {
    /// <summary>
    /// Рост человека в метрах
    /// </summary>
    public const double ManHeight = 1.7;

    /// <summary>
    /// Половина угла факела в градусах
    /// </summary>
    public const double BurnerHalfAngleDeg = 15.0;

    #region Проверка защиты (булев результат)

    /// <summary>
    /// Проверка, защищает ли экран: высота экрана не меньше минимально необходимой
    /// (результат расчёта).
    /// </summary>
    /// <param name="apparateHeight">Высота хранимого аппарата, м</param>
    /// <param name="shieldHeight">Высота экрана, м</param>
    /// <param name="distanceToIncident">Расстояние от экрана до очага горения, м</param>
    /// <param name="distanceToCalcPoint">Расстояние от экрана до человека, м</param>
    /// <returns>true — защищён, false — не защищён</returns>
    public static bool IsShieldProtecting(
        double apparateHeight,
        double shieldHeight,
        double distanceToIncident,
        double distanceToCalcPoint)
    {
      // The shield height is checked separately, because GetRequiredShieldHeight does not take it.
      ValidateCommon(apparateHeight, distanceToIncident, distanceToCalcPoint);
      if (shieldHeight < 0.0)
        throw new ArgumentOutOfRangeException(nameof(shieldHeight), "Высота экрана должна быть ≥ 0.");

      double requiredHeight = GetRequiredShieldHeight(apparateHeight,
          distanceToIncident, distanceToCalcPoint);

      return shieldHeight >= requiredHeight;
    }

    #endregion

    #region Вычисление требуемой высоты экрана

    /// <summary>
    /// Вычисление требуемой высоты экрана для защиты факела.
    /// Три случая в зависимости от соотношения высоты аппарата и роста человека.
    /// </summary>
    /// <param name="apparateHeight">Высота хранимого аппарата, м</param>
    /// <param name="distanceToIncident">Расстояние от экрана до очага горения, м</param>
    /// <param name="distanceToCalcPoint">Расстояние от экрана до человека, м</param>
    /// <returns>Минимально необходимая высота экрана, м</returns>
    public static double GetRequiredShieldHeight(
        double apparateHeight,
        double distanceToIncident,
        double distanceToCalcPoint)
    {
      ValidateCommon(apparateHeight, distanceToIncident, distanceToCalcPoint);

      // Example: apparate 5, distances 2 and 3. The total is 5 and delta is 5·tan15° ≈ 1.34. Since
      // 5 ≥ 1.7+1.34, case 1 gives 1.7+3·0.268 ≈ 2.50.
      double totalDist = distanceToIncident + distanceToCalcPoint;
      double delta = totalDist * Tan15; // смещение луча от конца аппарата за суммарное расстояние

      // Случай 1: аппарат высоко — луч под 15° от конца аппарата не достигает уровня головы человека
      if (apparateHeight >= ManHeight + delta)
        return ManHeight + distanceToCalcPoint * Tan15;

      // Случай 3: аппарат низко — луч под 15° из аппарата не достигает верхней точки роста человека
      if (apparateHeight <= ManHeight - delta)
        return apparateHeight + distanceToIncident * Tan15;

      // Случай 2: линейная интерполяция между высотой аппарата и ростом человека
      return apparateHeight * distanceToCalcPoint / totalDist
           + ManHeight      * distanceToIncident  / totalDist;
    }

    /// <summary>
    /// Проверка защиты с учётом высоты очага горения.
    /// Использует геометрию конуса факела от очага к человеку.
    /// </summary>
    /// <param name="incidentHeight">Высота очага горения, м</param>
    /// <param name="shieldHeight">Высота экрана, м</param>
    /// <param name="distanceToIncident">Расстояние от экрана до очага горения, м</param>
    /// <param name="distanceToCalcPoint">Расстояние от экрана до человека, м</param>
    /// <returns>true — защищён, false — не защищён</returns>
    public static bool IsShieldProtectingAtHeight(
        double incidentHeight,
        double shieldHeight,
        double distanceToIncident,
        double distanceToCalcPoint)
    {
      // This variant does its own checks and does not use ValidateCommon. Any negative input
      // throws, and so does a total distance of zero.
      if (incidentHeight < 0.0) throw new ArgumentOutOfRangeException(nameof(incidentHeight));
      if (shieldHeight < 0.0) throw new ArgumentOutOfRangeException(nameof(shieldHeight));
      if (distanceToIncident < 0.0) throw new ArgumentOutOfRangeException(nameof(distanceToIncident));
      if (distanceToCalcPoint < 0.0) throw new ArgumentOutOfRangeException(nameof(distanceToCalcPoint));

      double dist = distanceToIncident + distanceToCalcPoint;
      if (dist <= 0.0) throw new ArgumentException("Суммарное расстояние должно быть > 0.");

      double upperEdge = incidentHeight + dist * Tan15;
      double lowerEdge = incidentHeight - dist * Tan15;

      // The cone is clipped to the range from ground up to the height of a man.
      double topLimited = Math.Min(upperEdge, ManHeight);
      double botLimited = Math.Max(lowerEdge, 0.0);

      // Точка очага уже выше роста человека — защита не нужна
      if (botLimited > topLimited) return true;

      // Weighted the same way as case 2 of GetRequiredShieldHeight, but using the clipped top of
      // the cone instead of ManHeight.
      double requiredShieldHeight =
          incidentHeight     * distanceToCalcPoint / dist +
          topLimited         * distanceToIncident  / dist;

      return requiredShieldHeight <= shieldHeight;
    }

    #endregion

    #region Private helpers

    /// <summary>
    /// Evaluates to about 0.2679. It is computed once from BurnerHalfAngleDeg.
    /// </summary>
    private static readonly double Tan15 = Math.Tan(BurnerHalfAngleDeg * Math.PI / 180.0);

    private static void ValidateCommon(double apparateHeight, double distanceToIncident, double distanceToCalcPoint)
    {
      if (apparateHeight < 0.0)
        throw new ArgumentOutOfRangeException(nameof(apparateHeight), "Высота аппарата должна быть ≥ 0.");

      if (distanceToIncident < 0.0)
        throw new ArgumentOutOfRangeException(nameof(distanceToIncident), "Расстояние до экрана должно быть ≥ 0.");

      if (distanceToCalcPoint < 0.0)
        throw new ArgumentOutOfRangeException(nameof(distanceToCalcPoint), "Расстояние до человека должно быть ≥ 0.");

      // A zero total distance is rejected because the formulas divide by it.
      if (distanceToIncident + distanceToCalcPoint <= 0.0)
        throw new ArgumentException("Сумма distanceToIncident + distanceToCalcPoint должна быть > 0.");
    }

    #endregion
  }
}
