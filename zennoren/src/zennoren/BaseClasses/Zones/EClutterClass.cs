using System;
using zennoren.Properties;

namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// Класс загроможденности
    /// Explicit values from 1 to 4 let the class number be used directly; there is no member for 0.
    /// </summary>
    public enum EClutterClass
    {
        /// <summary>
        /// Класс пространства 1
        /// </summary>
        cc1 = 1,
        /// <summary>
        /// Класс пространства 2
        /// </summary>
        cc2 = 2,
        /// <summary>
        /// Класс пространства 3
        /// </summary>
        cc3 = 3,
        /// <summary>
        /// Класс пространства 4
        /// </summary>
        cc4 = 4,
        // Names the industrial zone's editor uses for the four classes.
        Open = cc1,
        LowGrowingandScientificPlants = cc2,
        ClutterClassesForest = cc3,
        DenseForest = cc4
    }

    public static class EClutterClassExtensions
    {
        /// <summary>
        /// Maps each clutter class to its resource caption.
        /// </summary>
        public static string ToLocalizedString(this EClutterClass me)
        {
            switch (me)
            {
                case EClutterClass.cc1:
                    return Resources.ClutterClass1;
                case EClutterClass.cc2:
                    return Resources.ClutterClass2;
                case EClutterClass.cc3:
                    return Resources.ClutterClass3;
                case EClutterClass.cc4:
                    return Resources.ClutterClass4;
                default:
                    // A value cast from an undefined integer throws rather than returning a
                    // caption.
                    throw new ArgumentException();
            }
        }
    }
}
