/*
 * Runs full risk calculations on small plants and checks their results: spill areas and pool
 * fires, gas-tank explosions and fire balls, event-tree probabilities and their LaTeX text,
 * pipeline and main-line risk, polyline and point results, and people's risk. Most tests build the
 * plant with plant, run calculate, and then walk the apparatus's children by interface to find
 * incidents, calculation tasks and tree events. Where a test changes inputs after one calculation,
 * it clears the factory and calculates again. Values whose exact numbers are not fixed are checked
 * only for their trend through assertFallsWithDistance.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.LaTeX;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Zones;
using zennoren.Info;
using zennoren.Objects;
using zennoren.Tests.Executors;
using Xunit;

namespace zennoren.Tests.Objects
{
    /// <summary>
    /// The calculations as the program runs them: a plant with its climate and zone,
    /// an apparatus with the substance manager's substance and its standard incidents and event
    /// trees, then the full calculation query to its executor.
    /// </summary>
    public class CalculationJobsTests
    {
        /// <summary> A plant zone of 400 m around the origin, in St Petersburg's climate, with one apparatus at the origin. </summary>
        public static IObjectWithSetSubstance plant(ExecutorsModel m, string apparatusClass, System.Action<IObject> edit = null)
        {
            m.setClimate("Санкт-Петербург");
            var zone = m.add<IPolygonZone>("CFactoryZone", m.manager<IZonesManager>());
            zone.Vertices = new List<Point3D> { new Point3D(-200, -200, 0), new Point3D(200, -200, 0), new Point3D(200, 200, 0), new Point3D(-200, 200, 0) };
            var apparatus = m.add<IObjectWithSetSubstance>(apparatusClass, m.manager<IApparatesManager>());
            apparatus.CreateDefaultSubstance();
            // The edit runs after the default substance exists and before the standard event trees
            // are set, so a test can change a property such as the gas state first.
            edit?.Invoke(apparatus);
            apparatus.SetStandardEventsTree();
            return apparatus;
        }

        private static void calculate(ExecutorsModel m)
        {
            // Both the query's own success and the factory's calculated flag must hold; a query
            // that returns true while leaving the factory uncalculated still fails the test.
            Assert.True(ExecutorsModel.sendAndWait(ZennoRenQueryCode.UPDATE_CALCULATION));
            Assert.True(m.Factory.IsCalculated);
        }

        /// <summary>
        /// Sorts the pairs by distance, requires the nearest value to be positive, and requires
        /// each following value to be no greater than the one before. For example, (10,5), (20,3),
        /// (30,3) passes, while (10,5), (20,6) fails. An empty input fails at ordered[0].
        /// </summary>
        private static void assertFallsWithDistance(IEnumerable<(double distance, double value)> values)
        {
            var ordered = values.OrderBy(v => v.distance).ToList();
            Assert.True(ordered[0].value > 0);
            Assert.All(ordered.Zip(ordered.Skip(1), (a, b) => (a, b)), p => Assert.True(p.b.value <= p.a.value));
        }

        [Fact]
        public void ALeakFromALiquidTankSpillsAPoolWhoseFireGivesADangerZone()
        {
            var m = new ExecutorsModel();
            var tank = plant(m, "CTankFixedCoverLiquid");

            calculate(m);

            var leak = tank.getChildsCast<IFlowingIncident>().First();
            Assert.True(leak.FlowingSquare > 0);
            // The spill is treated as a circle around the tank at the origin: for an area of 100π
            // the radius is 10. Every point of the risk polygon must lie at that distance from the
            // origin.
            var radius = System.Math.Sqrt(leak.FlowingSquare / System.Math.PI);
            Assert.All(leak.RiskPolygon.Points, p => Assert.Equal(radius, System.Math.Sqrt(p.X * p.X + p.Y * p.Y), 6));
            var fire = ((IObject)leak).GetAllChildsCast<ILiquidFireCalcTask>().First();
            // Heat flux is read under the key equal to the climate's wind velocity, as distance X
            // and flux Q pairs.
            assertFallsWithDistance(fire.HeatFluxValuesByWind[m.Factory.getObjectCast<IClimate>().WindVelocity].Select(v => (v.X, v.Q)));
            Assert.Contains(((IRiskObject)fire.getParent()).RiskValuesInPoints, r => r > 0);

            // A liquid of low vapour pressure: the flash zone's radius is raised to the spill's,
            // and its height still follows the evaporated mass, under the raised R/30.
            var custom = EVaporPressureFormulaType.vpUser;
            Assert.True(((IObject)tank.Substance).getProperty("VaporPressureFormulaType").setValue(new KeyValuePair<string, int>(custom.ToLocalizedString(), (int)custom)));
            Assert.True(((IObject)tank.Substance).setPropertyValue("Pn", 0.5));
            // The factory is cleared before the second calculation so that the changed vapour
            // pressure takes effect.
            m.Factory.Clear();
            calculate(m);
            var flash = ((IObject)leak).GetAllChildsCast<zennoren.Calculation.IFlashCalcTask>().First();
            // The flash task is looked up under the same leak object as before the recalculation.
            Assert.Equal(radius, flash.R, 6);
            Assert.True(flash.Z < 0.9 * flash.R / 30);
        }

        [Fact]
        public void AGasTankGivesItsExplosionOverpressureAndItsFireBall()
        {
            var m = new ExecutorsModel();
            var liquefied = new KeyValuePair<string, int>(EGasState.Liquified.ToLocalizedString(), (int)EGasState.Liquified);
            var tank = plant(m, "CTankSphericalGas", t => Assert.True(t.getProperty("GasState").setValue(liquefied)));

            calculate(m);

            var explosion = ((IObject)tank).GetAllChildsCast<zennoren.Calculation.IExplosionCalcTask>().First();
            // Item1 is read as the distance and Item2 as the overpressure, which must fall with
            // distance.
            assertFallsWithDistance(explosion.DPValues.Select(v => (v.Item1, v.Item2)));
            var fireBall = ((IObject)tank).GetAllChildsCast<zennoren.Calculation.IFireSphereCalcTask>().First();
            Assert.True(fireBall.Ds > 0);
            Assert.Contains(((IRiskObject)fireBall.getParent()).RiskValuesInPoints, r => r > 0);
        }
    
        [Fact]
        public void AnEventTwoBranchingsDeepPrintsThePItComputed()
        {
            var m = new ExecutorsModel();
            var tank = plant(m, "CTankFixedCoverLiquid");

            calculate(m);

            var events = new List<ITreeEvent>();
            ((IObject)tank).getAllChildsCast(events, e => e.getParent() is ITreeBranching branching && branching.getParent() is ITreeBranching);
            Assert.NotEmpty(events);
            // Each kept event's LaTeX must contain " = ", then its ConditionalProbability
            // formatted by StrF, then a period.
            Assert.All(events, e => Assert.Contains(" = " + ((IObject)e).StrF("ConditionalProbability") + ".", ((zennoren.Objects.TreeEvents.CTreeEvent)e).LatexCode));
            Assert.Contains(events, e => e.P > 0);
        }

        [Fact]
        public void AnEventOnTheNoSideOfItsIncidentsBranchingPrintsItsOwnP()
        {
            var m = new ExecutorsModel();
            ((IClimate)m.Factory).WindlessPercent = 0; // no calm: the gas forms no cloud
            var tank = m.add<IObjectWithSetSubstance>("CTankSphericalGas", m.manager<IApparatesManager>());
            tank.CreateDefaultSubstance();
            // The incident is added by hand and its tree is made by the ADDINCIDENTEVENTSTREE
            // query instead of SetStandardEventsTree; UPDATE_EVENTSTREE_STATE then computes the
            // probabilities.
            var incident = m.add("CDestructionIncident", tank);
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.ADDINCIDENTEVENTSTREE), "Incident", incident);

            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.UPDATE_EVENTSTREE_STATE), "CurrentObject", incident);

            // Exactly one direct event of the incident's tree may be off the positive branch;
            // Single fails on none or several.
            var safety = incident.getChildCast<ITreeElement>().getChildsCast<zennoren.Objects.TreeEvents.CTreeEvent>().Single(e => !e.IsOnPositiveBranch);
            Assert.Contains("$P = " + ((IObject)safety).StrF("ConditionalProbability") + "$.", safety.LatexCode);
        }

        [Fact]
        public void APoolFireOnASiteWithNoWindIsCalculatedUnderTheOneWindlessKey()
        {
            var m = new ExecutorsModel();
            var tank = plant(m, "CTankFixedCoverLiquid");
            ((IClimate)m.Factory).WindVelocity = 0;

            calculate(m);

            var fire = ((IObject)tank).GetAllChildsCast<ILiquidFireCalcTask>().First();
            Assert.Equal(0.0, Assert.Single(fire.HeatFluxValuesByWind.Keys));
            Assert.Contains(((IRiskObject)fire.getParent()).RiskValuesInPoints, r => r > 0);
        }

        [Fact]
        public void APipelinesIncidentsFollowItsLengthAndTheirEventTreesGetTheirProbabilities()
        {
            var m = new ExecutorsModel();
            var tank = plant(m, "CTankFixedCoverLiquid");
            var pipe = m.add<IObjectWithSubstance>("CPipelineLiquid", tank);
            // The pipeline runs from (0,0) to (60,80), a 3-4-5 triangle scaled by 20, so L must
            // come out as 100.
            pipe.setPropertyValue("Vertices", new List<Point3D> { new Point3D(0, 0, 0), new Point3D(60, 80, 0) });
            pipe.setPropertyValue("d", 100.0);
            pipe.setPropertyValue("IsUsingStandardEventsTree", true);

            pipe.SetStandardEventsTree();

            var length = pipe.getPropertyValue<double>("L");
            Assert.Equal(100, length, 6);
            var incidents = pipe.getChildsCast<IIncident>();
            Assert.NotEmpty(incidents);
            foreach (var incident in incidents)
            {
                // Each incident's frequency Q must equal its rate Qrate times the length times
                // QLive, to 15 decimals.
                Assert.Equal(incident.Qrate * length * pipe.getPropertyValue<double>("QLive"), incident.Q, 15);
                ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.UPDATE_EVENTSTREE_STATE), "CurrentObject", incident);
                var outcomes = new List<ITreeEvent>();
                ((IObject)incident).getAllChildsCast(outcomes, e => e.getChildCount() == 0);
                Assert.Equal(1, outcomes.Sum(e => e.P), 9);
            }
        }
    
        [Fact]
        public void APipelineAndAMainLineTakePartInTheCalculationAndShowTheirRisk()
        {
            var m = new ExecutorsModel();
            var tank = plant(m, "CTankFixedCoverLiquid");
            var pipe = m.add<IObjectWithSubstance>("CPipelineLiquid", tank);
            var line = m.add<IObjectWithSetSubstance>("CMagistralLiquid", m.manager<IApparatesManager>());
            line.CreateDefaultSubstance();
            pipe.setPropertyValue("QLive", 1.0);
            // The pipeline's diameter property is named d and the main line's is named D, so each
            // object is paired with its own name.
            foreach (var (o, diameter) in new[] { (pipe, "d"), ((IObjectWithSubstance)line, "D") })
            {
                o.setPropertyValue("Vertices", new List<Point3D> { new Point3D(0, 0, 0), new Point3D(60, 80, 0) });
                o.setPropertyValue(diameter, 100.0);
                o.setPropertyValue("IsUsingStandardEventsTree", true);
                o.SetStandardEventsTree();
                ((IRiskObject)o).SetSelectedEntity(true); // selected before any calculation: nothing to show yet
            }

            calculate(m);

            foreach (var o in new IObject[] { pipe, line })
            {
                var risk = (IRiskObject)o;
                Assert.Contains(risk.RiskValuesInPoints, r => r > 0);
                // Selecting again after the calculation must now fill the field points.
                risk.SetSelectedEntity(true);
                Assert.False(risk.FieldPoints.IsEmpty());
            }
        }

        [Fact]
        public void APolylineResultDrawnAcrossThePlantGetsItsRiskValues()
        {
            var m = new ExecutorsModel();
            plant(m, "CTankFixedCoverLiquid");
            var result = m.add("CPolylineResult", m.manager<IResultsManager>());
            // The result is drawn as a 50 m line from the tank at the origin along X, through the
            // plant zone.
            Assert.IsAssignableFrom<IPolylineObject>(result).Vertices = new List<Point3D> { new Point3D(0, 0, 0), new Point3D(50, 0, 0) };

            calculate(m);

            Assert.Contains(((zennoren.Objects.Results.CPolylineResult)result).PotentialRiskValues, r => r > 0);
        }

        [Fact]
        public void PeopleInTheZoneGetTheirIndividualRiskAndAPointResultItsPotentialRisk()
        {
            var m = new ExecutorsModel();
            plant(m, "CTankFixedCoverLiquid");
            var staff = m.add<IPeopleGroup>("CPeopleGroup", m.manager<IPeopleManager>());
            var point = m.add<IPointResult>("CPointResult", m.manager<IResultsManager>());
            point.Location = new Point3D(30, 0, 0);
            // This query is expected to create exactly one zone distribution for the staff group,
            // which Single checks.
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.VALIDATE_PEOPLE_DISTRIBUTION_OBJECTS));
            var inZone = staff.getChildsCast<IPeopleZoneDistribution>().Single();
            inZone.setPropertyValue("Qim", 0.25);

            calculate(m);

            Assert.True(inZone.Rim > 0);
            // With a single distribution the group's risk equals its Rim, and with a single group
            // the manager's risk equals the group's.
            Assert.Equal(inZone.Rim, staff.PersonalRiskInIndustrialZone, 15);
            Assert.Equal(staff.PersonalRiskInIndustrialZone, m.manager<IPeopleManager>().getObjectCast<IPeopleManager>().PersonalRiskInIndustrialZone, 15);
            var apparatesRisk = ((IRiskObject)m.manager<IApparatesManager>()).RiskValuesInPoints;
            Assert.True(point.PotentialRisk > 0);
            // The point result at (30,0) must carry the apparatus manager's risk value at its own
            // calculation point.
            Assert.Equal(apparatesRisk[point.CalcPoint], point.PotentialRisk);

            // Ten civilians, half of their time in each of two areas within every flash of the
            // tank and within its largest pool fire: each counts the ten once among its dead.
            var civilians = m.add<IPeopleGroup>("CPeopleGroup", m.manager<IPeopleManager>());
            Assert.True(civilians.getProperty("PeopleCategory").setValue(new KeyValuePair<string, int>(EPeopleCategory.Civilian.ToLocalizedString(), (int)EPeopleCategory.Civilian)));
            civilians.PeopleCount = 10;
            foreach (var x in new[] { 10.0, -20.0 })
            {
                var area = m.add<IPolygonZone>("CCivilianSubZone", m.manager<IZonesManager>());
                // The two areas are 10 by 10 squares spanning x from 10 to 20 and from -20 to -10,
                // with y from -5 to 5. Their shares of 0.5 add up to 0.5·10 + 0.5·10 = 10 people.
                area.Vertices = new List<Point3D> { new Point3D(x, -5, 0), new Point3D(x + 10, -5, 0), new Point3D(x + 10, 5, 0), new Point3D(x, 5, 0) };
                var share = m.add<IPeopleZoneDistribution>(area.PeopleZoneDistributionClassName, civilians);
                share.LinkedZone = area;
                share.Qim = 0.5;
            }
            m.Factory.Clear();
            calculate(m);
            var flashes = ((IObject)m.manager<IApparatesManager>()).GetAllChildsCast<zennoren.Objects.Calculation.CFlashDanger>();
            Assert.NotEmpty(flashes);
            Assert.All(flashes, f => Assert.Equal(10, f.CiviliansDeadCount, 6));
            var fires = ((IObject)m.manager<IApparatesManager>()).GetAllChildsCast<zennoren.Objects.Calculation.CLiquidFireDanger>();
            // For pool fires the largest value across fires and winds is checked, since smaller
            // fires may not reach both areas.
            Assert.Equal(10, fires.Max(f => f.CiviliansDeadCountByWind.Values.Max()), 6);
        }
    }
}
