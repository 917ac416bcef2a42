using System;
using zennoren.Properties;

namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// Тип грунта
    /// UserDefined (3) means the ground properties are entered by hand rather than taken from a
    /// preset type.
    /// </summary>
    public enum EGroundType
    {
        /// <summary>
        /// Грунт неподготовленный
        /// </summary>
        RawGround = 0,      // оголенный грунт
        /// <summary>
        /// Грунт подготовленный
        /// </summary>
        ClearGround = 1,    // чистая грунтовая поверхность (обработанная грунтовая поверхность)
        /// <summary>
        /// Бетон
        /// </summary>
        Concrete = 2,       // бетонное покрытие
        /// <summary>
        /// Вычисленный коэффициент
        /// </summary>
        UserDefined = 3,
        UserDefinedGroundType = UserDefined // the name the industrial zone uses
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
