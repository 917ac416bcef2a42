using System;
using zennoren.Properties;

namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// Тип грунта
    /// </summary>
    public enum EGroundType
    {
        /// <summary>
        /// Грунт неподготовленный
        /// </summary>
        RawGround,
        /// <summary>
        /// Грунт подготовленный
        /// </summary>
        ClearGround,
        /// <summary>
        /// Бетон
        /// </summary>
        Concrete,
        /// <summary>
        /// Вычисленный коэффициент
        /// </summary>
        UserDefined
    }

    public static class EGroundTypeExtensions
    {
        /// <summary>
        /// Takes a nullable value, so a null argument reaches the default branch.
        /// </summary>
        public static string ToLocalizedString(this EGroundType? me)
        {
            switch (me)
            {
                case EGroundType.RawGround:
                    return Resources.RawGround;
                case EGroundType.ClearGround:
                    return Resources.ClearGround;
                case EGroundType.Concrete:
                    return Resources.Concrete;
                case EGroundType.UserDefined:
                    return Resources.UserDefinedGroundType; 
                default:
                    // A null or undefined value throws, so callers must check for null before
                    // calling.
                    throw new ArgumentException();
            }
        }
    }
}
