using System;
using zennoren.Properties;

namespace zennoren.BaseClasses.People
{
    public enum EPeopleCategory
    {
        Staff = 0,
        Civilian = 1
    }

    /// <summary>
    /// Localization helpers for the people category.
    /// </summary>
    public static class EPeopleCategoryExtentions
    {
        /// <summary>
        /// Локализовать значения параметра "Категория людей"
        /// </summary>
        /// <param name="me">Параметр, подлежащий локализации</param>
        /// <returns>Локализованная строка</returns>
        public static string ToLocalizedString(this EPeopleCategory me)
        {
            switch (me)
            {
                case EPeopleCategory.Staff:
                    return Resources.Staff;
                case EPeopleCategory.Civilian:
                    return Resources.Civilian;
                default:
                    throw new ArgumentException();
            }
        }
    }
}
