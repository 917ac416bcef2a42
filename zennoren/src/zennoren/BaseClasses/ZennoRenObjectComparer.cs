using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Common;
using telrara.Objects;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.Zones;
using zennoren.Objects;

namespace zennoren.BaseClasses
{
    /// <summary>
    /// Сортировщик СКО. Условия сортировки:
    /// 1) Сортировка по порядку (Order);
    /// 2) Объекты сценария сортируются по следующему приоритету (при прочих равных): населенный пункт, здание, НФЭС, кожухи ВО;
    /// 3) Населенные пункты (и другие элементы) сортируются по алфавиту
    /// </summary>
    public class ZennoRenObjectComparer : IComparer<IObject>
    {
        /// <summary>
        /// Shared by all comparisons so that names with embedded numbers sort in natural order
        /// rather than character by character.
        /// </summary>
        private readonly AlphanumericStringComparer _alphabeticalStringComparer = new AlphanumericStringComparer();

        public int Compare(IObject x, IObject y)
        {
            // Covers both nulls too, so two null arguments compare equal before the null checks
            // below.
            if (ReferenceEquals(x, y))
                return 0;

            // A null sorts ahead of any non-null object.
            if (x is null)
                return -1;

            if (y is null)
                return 1;

            // Сортировка распределения людей по зоне
            if (x is IPeopleZoneDistribution peopleX && y is IPeopleZoneDistribution peopleY)
            {
                // People distributions sort by the zone they are linked to, which goes back
                // through this same comparer.
                return Compare(peopleX.LinkedZone, peopleY.LinkedZone);
            }

            // Сортировка веществ
            if (x is ISubstance substanceX && y is ISubstance substanceY)
            {
                return CompareSubstances(substanceX, substanceY);
            }

            // Сортировка результатов
            if (x is IResult resultX && y is IResult resultY)
            {
                return CompareResults(resultX, resultY);
            }

            // Объекты с свойством Order ставим перед всеми остальными
            if (x is IOrderedObject && !(y is IOrderedObject))
            {
                return -1;
            }

            if (!(x is IOrderedObject) && y is IOrderedObject)
            {
                return 1;
            }

            // Если у обоих объектов нет Order, считаем их равными
            if (!(x is IOrderedObject) || !(y is IOrderedObject))
            {
                return 0;
            }

            int result = 0;

            // Обычное сравнение для объектов с Order
            if (x is IOrderedObject objectX && y is IOrderedObject objectY)
                result = objectX.Order.CompareTo(objectY.Order);

            // Сортировка по категории объекта территории
            if (IsTerritoryObject(x) && IsTerritoryObject(y))
            {
                // The territory category overrides the Order result only when the categories
                // differ; otherwise the Order result stands.
                int sc = CompareTerritoryObjects(x, y);
                if (sc != 0)
                    result = sc;
            }

            // Сортировка персонала
            if (x is IPeopleGroup peopleGroupX && y is IPeopleGroup peopleGroupY)
            {
                // Staff sorts above civilians, and this overrides both the Order and the territory
                // results when the categories differ.
                int peopleCompareResult = ComparePeople(peopleGroupX, peopleGroupY);
                if (peopleCompareResult != 0)
                    result = peopleCompareResult;
            }

            // Names are compared only when Order, category and people category all tie.
            if (result == 0)
                result = _alphabeticalStringComparer.Compare(x.getName(), y.getName());

            return result;
        }

        // Позиционируем более тяжелые вещества вниз
        private int CompareSubstances(ISubstance x, ISubstance y)
        {
            // Gas sorts first, then liquid, then dust, then any other substance.
            var result = GetSubstanceKind(x).CompareTo(GetSubstanceKind(y));
            if (result == 0)
                result = _alphabeticalStringComparer.Compare(x.SubstanceName, y.SubstanceName);

            return result;
        }

        // Сравниваем результаты по типу, затем по имени
        private int CompareResults(IResult x, IResult y)
        {
            // Point results sort before parametric results, and other results come last.
            var result = GetResultsKind(x).CompareTo(GetResultsKind(y));
            if (result == 0)
                result = _alphabeticalStringComparer.Compare(x.Name, y.Name);

            return result;
        }

        // Генерируем порядковый номер типа вещества для сортировки
        internal static int GetSubstanceKind(ISubstance obj)
        {
            if (obj is IGas) return 0;
            if (obj is ILiquid) return 1;
            if (obj is IDust) return 2;
            return 3;
        }

        // Генерируем порядковый номер типа результатов для сортировки
        internal static int GetResultsKind(IResult obj)
        {
            if (obj is IPointResult) return 0;
            if (obj is IParametricResult) return 1;
            return 2;
        }

        // Проверим, объект является объектом территории
        private bool IsTerritoryObject(IObject obj)
        {
            return obj is IFactoryZone || obj is IShield || obj is IRoad || obj is ICivilianBuilding || obj is ICivilianSubZone;
        }

        // Сравним объекты территории
        private int CompareTerritoryObjects(IObject x, IObject y)
        {
            // Factory zones sort first, then civilian buildings, shields and civilian sub-zones;
            // roads fall to the last rank alongside anything else.
            return GetTerritoryObjectKind(x).CompareTo(GetTerritoryObjectKind(y));
        }

        // Генерируем порядковый номер объектов территории для сортировки
        internal static int GetTerritoryObjectKind(IObject obj)
        {
            if (obj is IFactoryZone) return 0;
            if (obj is ICivilianBuilding) return 1;
            if (obj is IShield) return 2;
            if (obj is ICivilianSubZone) return 3;
            return 4;
        }

        // Генерируем порядковый номер объекта ПЕРСОНАЛ для сортировки (позиционируем его выше любого населенного пункта)
        internal static int GetPeopleCategory(IPeopleGroup obj)
        {
            // Any category other than Staff ranks after staff.
            if(obj.PeopleCategory == EPeopleCategory.Staff)
                return 0;
            else
                return 1;
        }

        // Сравним ПЕРСОНАЛ
        private int ComparePeople(IPeopleGroup x, IPeopleGroup y)
        {
            return GetPeopleCategory(x).CompareTo(GetPeopleCategory(y));
        }
    }
}
