using System;
using telrara.Objects;
using zennoren.BaseClasses.ConfigBusBuffers;
using zennoren.Objects;
using zennoren.Calculation;

namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// Метод определения размеров зон
    /// </summary>
    public enum BuildingSystemOptions
    {
        /// <summary>
        /// Определить с учетом требований норм
        /// </summary>
        Standard,

        /// <summary>
        /// Определить по заданным пользователем значениям
        /// </summary>
        UserDefined
    }

    /// <summary>
    /// Localization helpers for the zone-size method option.
    /// </summary>
    public static class BuildingSystemOptionsExt
    {
        /// <summary>
        /// Локализовать значения параметра "Метод определения размеров зон"
        /// </summary>
        /// <param name="me">Параметр, подлежащий локализации</param>
        /// <returns>Локализованная строка</returns>
        public static string ToLocalizedString(this BuildingSystemOptions me)
        {
            // The resource key is the enum member name, so renaming a member breaks its lookup.
            var resString = Properties.Resources.ResourceManager.GetString(me.ToString());
            // When a resource is missing, the raw member name is shown instead.
            return resString ?? me.ToString();
        }
    }

    /// <summary>
    /// Взаимосвязь закрываемых объектов
    /// </summary>
    public enum BuildingSystemDependencies
    {
        /// <summary>
        /// Принимать зоны последней стадии разрушения зданий равными 0,15 от их фактического геометрического объема
        /// </summary>
        AccountDependence,

        /// <summary>
        /// Принимать последнюю стадию полного разрушения всех зданий
        /// </summary>
        IndependentProcessing,

        // The ways the building's systems are joined (CIndustrialBuilding's D formula for each).
        Serial,
        SmokeParallel,
        FireSensorParallel,
        SupressParallel
    }

    /// <summary>
    /// Localization helpers for the building-dependency option.
    /// </summary>
    public static class BuildingSystemDependenciesExt
    {
        /// <summary>
        /// Локализовать значения параметра "Взаимосвязь закрываемых объектов"
        /// </summary>
        /// <param name="me">Параметр, подлежащий локализации</param>
        /// <returns>Локализованная строка</returns>
        public static string ToLocalizedString(this BuildingSystemDependencies me)
        {
            // As above, this looks the resource up by the member name and falls back to that name.
            var resString = Properties.Resources.ResourceManager.GetString(me.ToString());
            return resString ?? me.ToString();
        }
    }

    /// <summary>
    /// Selects which evacuation formula is used: Formula6 or Formula78.
    /// </summary>
    public enum EvacFormula
    {
        Formula6,
        Formula78,
        // The names the building's option uses: simple is formula 6, complex formulas 7 and 8.
        Simple = Formula6,
        Complex = Formula78
    }

    public static class EvacFormulaExt
    {
        /// <summary>
        /// These captions are hard-coded rather than taken from resources, so they are not
        /// localized.
        /// </summary>
        public static string ToLocalizedString(this EvacFormula me)
        {
            switch (me)
            {
                case EvacFormula.Formula6: return "По формуле 6";
                case EvacFormula.Formula78: return "По формулам 7 и 8 - для помещений категорий В3, В4, Г и Д, входящих в состав зданий или пожарных отсеков, площадь которых соответствует требованиям нормативных документов";
                // Any value outside the two defined members throws.
                default: throw new ArgumentException();
            }
        }
    }
}
