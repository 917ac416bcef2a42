/*
 * Extension methods decide whether an IShield obstacle lies between the start point P0 and the
 * test point P1 of a 2D segment, and how much it shields that point. IsIntersects finds the shield
 * edge crossing nearest to P1. GetProtectRate and IsProtectFromBurner both short-circuit for a
 * test point inside a building's footprint. Otherwise they call IsIntersects and pass the two
 * distances from the crossing, along with the heights, to separate calculation routines.
 */
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;

namespace zennoren.BaseClasses
{
    public static class IShieldExtentions
    {
        /// <summary>
        /// Проверяет пересекает ли прямая от пример-фрейм до точки тестирования препятствие.
        /// </summary>
        /// <param name="intersectionPoint">Полученная точка пересечения</param>
        public static bool IsIntersects(this IShield me, Segment2D pathFromFlameToTestpoint, out Point2D intersectionPoint)
        {
            // Stays null if no edge crosses the segment, which makes the method return false.
            Point2D closestIntersectionPt = null;
            double minimalDistance = double.MaxValue;
            
            // A polygon is closed, so it has as many edges as vertices; an open chain has one
            // fewer. With 4 vertices, a polygon checks 4 edges, the last one being 3→0, while a
            // chain checks 3. With no vertices the loop does not run.
            var shieldEdges = me is IPolygonObject ? me.Vertices.Count : me.Vertices.Count - 1;
            for (int i = 0; i < shieldEdges; i++)
            {
                var p0 = me.Vertices[i];
                var p1 = me is IPolygonObject ? me.Vertices[(i + 1) % me.Vertices.Count] : me.Vertices[i + 1];
                var shieldEdge = new Segment2D(p0, p1);
                Point2D intPt1;
                Point2D intPt2;
                if (Segment2D.Intersection(pathFromFlameToTestpoint, shieldEdge, out intPt1, out intPt2, 0.01) == segmentIntersectionType.Intersecting)
                {
                    // Distance is measured from P1, the test point, so the crossing kept is the
                    // one closest to the test point rather than to P0.
                    var dist = pathFromFlameToTestpoint.P1.DistanceTo(intPt1);
                    if (dist < minimalDistance)
                    {
                        minimalDistance = dist;
                        closestIntersectionPt = intPt1;
                    }
                }
            }

            intersectionPoint = closestIntersectionPt;
            return intersectionPoint != null;

        }

        /// <summary>
        /// Рассчитывает степень защиты препятствием от пример-фрейма
        /// </summary>
        /// <param name="pathFromFlameToTestpoint">Прямая от пример-фрейма до точки</param>
        /// <param name="flameHeight">Высота пример-фрейма</param>
        public static double GetProtectRate(this IShield me, Segment2D pathFromFlameToTestpoint, double flameHeight)
        {
            // A test point inside or on the boundary of a building's polygon (any result but
            // Outside) counts as fully protected, and no intersection test is done.
            if(me is IBuilding building && building.Polygon.IsPointInside(pathFromFlameToTestpoint.P1, 0d) != devDept.Geometry.enumContains.Outside)
                    return 1;

            Point2D intersectionPoint;
            if (!me.IsIntersects(pathFromFlameToTestpoint, out intersectionPoint))
                return 0;

            // The two distances split the segment at the crossing: one from the crossing to the
            // test point, the other from the crossing to P0.
            var distToIntersectionPoint = intersectionPoint.DistanceTo(pathFromFlameToTestpoint.P1);
            var distToFlamePoint = intersectionPoint.DistanceTo(pathFromFlameToTestpoint.P0);
            return CalcHelperDLL.GetProtectRate(distToIntersectionPoint, distToFlamePoint, me.Height, flameHeight);
        }

        /// <summary>
        /// Защищается ли препятствием от горелки.
        /// </summary>
        /// <param name="pathFromFlameToTestpoint">Прямая от пример-фрейма до точки</param>
        /// <param name="apparateHeight">Высота пример-фрейма</param>
        public static bool IsProtectFromBurner(this IShield me, Segment2D pathFromFlameToTestpoint, double apparateHeight)
        {
            // As in GetProtectRate, a test point inside or on a building's outline is protected
            // without further checks.
            if(me is IBuilding building && building.Polygon.IsPointInside(pathFromFlameToTestpoint.P1, 0d) != devDept.Geometry.enumContains.Outside)
                    return true;

            Point2D intersectionPoint;
            if (!me.IsIntersects(pathFromFlameToTestpoint, out intersectionPoint))
                return false;

            var distToFlamePoint = intersectionPoint.DistanceTo(pathFromFlameToTestpoint.P0);
            var distToIntersectionPoint = intersectionPoint.DistanceTo(pathFromFlameToTestpoint.P1);
            // The argument order differs from GetProtectRate: the distance to P0 comes before the
            // distance to the test point.
            return BurnerShieldProtection.IsShieldProtecting(apparateHeight, me.Height, distToFlamePoint, distToIntersectionPoint);
        }
    }
}
