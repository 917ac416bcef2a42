/*
 * Handles two queries: a global scale change, and the re-linking of pipelines after an object or
 * pipeline has moved. A scale change clears the factory, rescales every graphic object and asks
 * the viewport to rebuild its entities. Pipeline correction treats the object tree as the
 * connection map: a pipeline's parent is where it starts and its children sit at its end. When a
 * point object moves, the pipelines it belongs to and the pipelines it feeds are snapped onto it.
 * When a pipeline moves, each end is checked against what it is attached to, and it may be
 * re-parented to an apparatus or fuel station found under that end.
 */
using zennoren.BaseClasses.Calculation;
using System.Collections.Generic;
using zennoren.Objects;
using System;
using telrara.Buses;
using telrara.Executors;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.People;
using zennoren.Calculation;
using Point2D = devDept.Geometry.Point2D;
using Point3D = devDept.Geometry.Point3D;

namespace zennoren.Executors
{
    public class CGeometryChangeExecutor : CExecutor
    {
        
        public override void initialize()
        {
            base.initialize();
            // Both codes must be registered here for execute to receive them; execute ignores any
            // other code.
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.GEOMETRY_CHANGE);
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.CORRECT_PIPELINES);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void execute(IQuery query)
        {
            if (query == null)
                return;
            switch (query.OperationCode)
            {
                case (int)zennoren.Info.ZennoRenQueryCode.GEOMETRY_CHANGE:
                    OnScaleChanged(query);
                    break;
                case (int)zennoren.Info.ZennoRenQueryCode.CORRECT_PIPELINES:
                    CorrectPipelines(query);
                    break;
            }
        }

        private void OnScaleChanged(IQuery query)
        {
            // The first factory object is dereferenced without a null check, so the model must
            // contain a factory before a scale change arrives.
            _model.getFirstObject<IFactory>().Clear();
            foreach (var graphicObject in _model.getObjectsCast<IGraphicObject>())
            {
                // The parameter is read inside the loop, but every object gets the same value.
                var scale = query.getParameter<double>("scale");
                graphicObject.ChangeScale(scale);
            }

            // The viewport is rebuilt once, after all objects have been rescaled.
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, null);
        }

       
        /// <summary>
        /// Snaps pipeline ends to the object named by the "Object" parameter and, for a pipeline,
        /// may re-parent it by position. Objects that are neither point objects nor pipelines are
        /// ignored.
        /// </summary>
        private void CorrectPipelines( IQuery query)
        {
            var obj = query.getParameter<IObject>("Object");
            if (obj == null)
                return;
            if (obj is IPointObject point)
            {
                var pipelines = new List<IPipeline>();
                // A fuel station is not itself a pipeline's child; its sections are. The pipelines
                // ending at this station are found through every section whose Station is this
                // one, by taking that section's parent pipeline.
                if (point is IFuelStation station)
                {
                    var sections = Model.getObjectsCast<IFuelStationSection>();
                    foreach (var section in sections)
                    {
                        if (section.Station != station)
                            continue;
                        if (section.getParent() is IPipeline pipeline)
                            pipelines.Add(pipeline);
                    }
                }
                else
                {
                    if (point.getParent() is IPipeline pipeline)
                        pipelines.Add(pipeline);
                }

                foreach (var pipeline in pipelines)
                {
                    // Only pipelines whose end differs are touched, so unaffected pipelines are
                    // not recomputed. The vertex gets a clone, so it does not share the point's
                    // Location object.
                    if (pipeline.Vertices[pipeline.Vertices.Count - 1] != point.Location)
                    {
                        pipeline.Vertices[pipeline.Vertices.Count - 1] = point.Location.Clone() as Point3D;
                        pipeline.OnGeometryChange();
                    }
                }

                // Child pipelines of the point start at it, so their first vertex follows the
                // point.
                var children = obj.getChildsCast<IPipeline>();
                foreach (var child in children)
                {
                    if (child.Vertices[0] != point.Location)
                    {
                        child.Vertices[0] = point.Location.Clone() as Point3D;
                        child.OnGeometryChange();
                    }
                }
            }
            else
            {
                var pipeline = obj as IPipeline;
                if (pipeline == null)
                    return;
                if (pipeline.getParent() is ITechApparate apparate)
                {
                    // This tests whether the start has left its parent: it is outside a polygon
                    // apparatus, or it is off a point apparatus's location. If the start is still
                    // attached, nothing is done in this branch.
                    if (apparate is IPolygonObject polygon &&
                        !polygon.Polygon.IsPointInside(pipeline.Vertices[0]) ||
                        apparate is IPointObject point1 &&
                        point1.Location != pipeline.Vertices[0])
                    {
                        // A liquid pipeline may only move to a liquid apparatus. A candidate is
                        // refused when IsChild finds the pipeline from it through getObject.
                        if (pipeline is IPipelineLiquid &&
                               FindApparate(pipeline.Vertices[0], out ITechApparateLiquid apparate2)&&
                               !IsChild(pipeline, apparate2))
                        {
                            pipeline.setParent(apparate2);
                            if (apparate2 is IPointObject point2)
                                pipeline.Vertices[0] = point2.Location.Clone() as Point3D;
                        }
                        else if (pipeline is IPipelineGas &&
                            FindApparate(pipeline.Vertices[0], out ITechApparateGas apparate3)&&
                            !IsChild(pipeline, apparate3))
                        {
                            pipeline.setParent(apparate3);
                            if (apparate3 is IPointObject point3)
                                pipeline.Vertices[0] = point3.Location.Clone() as Point3D;
                        }
                        else if (apparate is IPointObject point4 && pipeline.Vertices[0] != point4.Location)
                        {
                            pipeline.Vertices[0] = point4.Location.Clone() as Point3D;
                        }
                        // Whichever case applied, the end is then re-snapped to a child point or
                        // station, the geometry is recomputed and the viewport is rebuilt.
                        LinkLastPoint(pipeline);
                        pipeline.OnGeometryChange();
                        MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, null);
                    }
                }
                else if (pipeline.getParent() is IPipeline parentPipeline)
                {
                    if (parentPipeline.Vertices[parentPipeline.Vertices.Count - 1] != pipeline.Vertices[0])
                    {
                        parentPipeline.Vertices[parentPipeline.Vertices.Count - 1] = pipeline.Vertices[0].Clone() as Point3D;
                        parentPipeline.OnGeometryChange();
                    }
                    var children = parentPipeline.getChildsCast<IPipeline>();
                    foreach (var child in children)
                    {
                        if (child == pipeline || child.Vertices[0] == pipeline.Vertices[0])
                            continue;
                        child.Vertices[0] = pipeline.Vertices[0].Clone() as Point3D;
                        child.OnGeometryChange();
                    }
                }
                // The end is handled for every pipeline, whatever its parent. Only children that
                // are IObjectWithSubstance are considered.
                var objWithSubstances = pipeline.getChildsCast<IObjectWithSubstance>();
                var pipelines = objWithSubstances.FindAll(o => o is IPipeline)
                    .ConvertAll(o => o as IPipeline);
                // If the end feeds other pipelines, their starts follow it and no re-parenting is
                // tried.
                if (pipelines.Count > 0)
                {
                    foreach (var child in pipelines)
                    {
                        if (child.Vertices[0] != pipeline.Vertices[pipeline.Vertices.Count - 1])
                        {
                            child.Vertices[0] = pipeline.Vertices[pipeline.Vertices.Count - 1].Clone() as Point3D;
                            child.OnGeometryChange();
                        }
                    }
                }
                else
                {
                    var childApparate = objWithSubstances.Find(o => o is ITechApparate|| o is IFuelStationSection);

                    if (childApparate != null)
                    {
                        // The end stays attached, and the method returns, in three cases: the
                        // child is not a polygon and not a section; it is a polygon that still
                        // contains the end; or it is a section whose station is within 0.5 of the
                        // end. For example, a section whose station lies 0.3 away stays linked,
                        // while at 0.7 it is released.
                        if ((childApparate as IPolygonObject == null ||
                             ((IPolygonObject)childApparate).Polygon.IsPointInside(pipeline.Vertices[pipeline.Vertices.Count - 1]))
                            && (!(childApparate is IFuelStationSection fss) ||
                                fss.Station.Location.DistanceTo(pipeline.Vertices[pipeline.Vertices.Count - 1]) <= 0.5))
                            return;
                        // A released section is deleted through a query. A released apparatus is
                        // moved under the apparates manager. The search below then looks for a new
                        // target at the end.
                        MakePipelineFree(childApparate);
                    }
                    if (pipeline is IPipelineLiquid)
                    {
                        // An apparatus of the matching kind is tried before a fuel station. Only a
                        // point target moves the end onto its location; a polygon target leaves
                        // the end inside it as it is.
                        if (FindApparate(pipeline.Vertices[pipeline.Vertices.Count - 1], out ITechApparateLiquid liquidapparate))
                        {
                            pipeline.setParent(liquidapparate);
                            if (liquidapparate is IPointObject liquidapparate_p)
                                pipeline.Vertices[pipeline.Vertices.Count - 1] = liquidapparate_p.Location.Clone() as Point3D;
                            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, null);
                        }
                        else if (FindFuelStation(pipeline.Vertices[pipeline.Vertices.Count - 1], out ILiquidStation liquidstation))
                        {
                            pipeline.setParent(liquidstation);
                            if (liquidstation is IPointObject liquidapparate_p)
                                pipeline.Vertices[pipeline.Vertices.Count - 1] = liquidapparate_p.Location.Clone() as Point3D;
                            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, null);
                        }
                    }
                    else if (pipeline is IPipelineGas)
                    {
                        if (FindApparate(pipeline.Vertices[pipeline.Vertices.Count - 1], out ITechApparateGas gasapparate))
                        {
                            pipeline.setParent(gasapparate);
                            if (gasapparate is IPointObject gasapparate_p)
                                pipeline.Vertices[pipeline.Vertices.Count - 1] = gasapparate_p.Location.Clone() as Point3D;
                            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, null);
                        }
                        else if (FindFuelStation(pipeline.Vertices[pipeline.Vertices.Count - 1], out IGasStation gasstation))
                        {
                            pipeline.setParent(gasstation);
                            if (gasstation is IPointObject gasapparate_p)
                                pipeline.Vertices[pipeline.Vertices.Count - 1] = gasapparate_p.Location.Clone() as Point3D;
                            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, null);
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Moves the last vertex onto a child point object, or else onto the station of a child
        /// fuel station section. It returns whether either was found, and leaves the vertices
        /// unchanged if neither was.
        /// </summary>
        private bool LinkLastPoint(IPolylineObject polylineObject)
        {
            IPointObject point = polylineObject.getChild<IPointObject>() as IPointObject;
            if (point == null)
            {
                var fuelstationsection = polylineObject.getChild<IFuelStationSection>() as IFuelStationSection;
                if (fuelstationsection != null)
                    point = fuelstationsection.Station;
            }
            if (point != null)
                polylineObject.Vertices[polylineObject.Vertices.Count - 1] = point.Location.Clone() as Point3D;
            return point != null;
        }
        /// <summary>
        /// Scans every descendant of type T under the factory's apparates manager and returns the
        /// first match. A match is a polygon that contains the point, or a point object within 0.1
        /// of it. Flexible connections are skipped. With no factory the list stays empty and the
        /// result is false.
        /// </summary>
        private bool FindApparate<T>(Point2D point, out T apparate) where T : ITechApparateVapor
        {
            var apparates = new List<T>();
            var f = Model.getFirstObject<IFactory>();
            f?.getDirectChildCast<IApparatesManager>().getAllChildsCast(apparates);
            foreach (var a in apparates)
            {
                if (a is IFlexibleConnection)
                    continue;
                if (a is IPolygonObject polygon && polygon.Polygon.IsPointInside(point) ||
                    a is IPointObject point1 && point1.Location.DistanceTo(point) < 0.1)
                {
                    apparate = a;
                    return true;
                }
            }
            apparate = default(T);
            return false;
        }
        /// <summary>
        /// Like FindApparate, but it matches stations by their Location alone, with the wider
        /// tolerance of 0.5.
        /// </summary>
        private bool FindFuelStation<T>(Point2D point, out T fuelStation) where T : IFuelStation
        {
            var stations = new List<T>();
            Model.getFirstObject<IFactory>()?.getDirectChildCast<IApparatesManager>()
                .getAllChildsCast(stations);
            foreach (var s in stations)
            {
                if (s.Location.DistanceTo(point)<0.5)
                {
                    fuelStation = s;
                    return true;
                }
            }
            fuelStation = default(T);
            return false;
        }
        /// <summary>
        /// True when getObject on testObj yields an object identical to rootObj.
        /// </summary>
        internal static bool IsChild(IObject rootObj, IObject testObj)
        {
            return testObj.getObject(o => o == rootObj) != null;
        }
        /// <summary>
        /// Detaches a child from the end of a pipeline. A fuel station section is deleted through a
        /// DELETE_OBJECT query with no confirmation dialog and no cursor change. Any other object
        /// is re-parented to the factory's apparates manager.
        /// </summary>
        private void MakePipelineFree(IObject child)
        {
            if (child is IFuelStationSection)
            {
                var query = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
                query.setParameter("IsShowQueryDialog", false);
                query.setParameter("IsChangeCursorAfterDeleting", false);
                query.setParameter("Object", child);
                MessageBus.sendQuery(query);
            }
            else
            {
                child.setParent(Model.getFirstObject<IFactory>()
                    ?.getDirectChildCast<IApparatesManager>());
            }
        }
    }
}
