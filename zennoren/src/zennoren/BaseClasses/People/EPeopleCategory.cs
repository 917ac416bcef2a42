using System;
using zennoren.Properties;

namespace zennoren.BaseClasses.People
{
    /// <summary>
    /// Explicit values keep Staff at 0 and Civilian at 1, so saved data and numeric comparisons stay
    /// stable if members are reordered.
    /// </summary>
    public enum EPeopleCategory
    {
        Staff = 0,
        Civilian = 1,
        // Other names the code uses for the same two categories (the group's editor offers only these two).
        Worker = Staff,
        SpecialTeamStuff = Civilian, // the report shows its head count, which only civilian groups have
        Visitors = Civilian,
        Civilians = Civilian,
        Static = Civilian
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
