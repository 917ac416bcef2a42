/*
 * Builds event trees on a plant through ExecutorsModel and checks their shape and probabilities.
 * coldLiquidLeak sets up the shared case, a liquid tank 20 below its Tvsp with one
 * depressurization incident. ADDINCIDENTEVENTSTREE grows the tree under the incident, and
 * UPDATE_EVENTSTREE_STATE fills in the probabilities, which are zero until that query runs. A
 * further test checks that SetStandardEventsTree gives a gas hose and a filling station's section
 * incidents that each have a subtree.
 */
using System.Collections.Generic;
using System.Linq;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Info;
using zennoren.Objects;
using Xunit;

namespace zennoren.Tests.Executors
{
    public class EventsTreeTests
    {
        /// <summary> A tank of liquid kept below its flash point, with one leak incident. </summary>
        private static IObject coldLiquidLeak(ExecutorsModel m)
        {
            var tank = m.add<IObjectWithSetSubstance>("CTankFixedCoverLiquid", m.manager<IApparatesManager>());
            // The substance must exist before its Tvsp is read on the next line.
            tank.CreateDefaultSubstance();
            // Setting t to Tvsp minus 20 gives the below-flash-point case that the first test
            // expects to yield fire branches and no cloud.
            tank.setPropertyValue("t", ((ILiquid)tank.Substance).Tvsp - 20);
            return m.add("CDepressurizationIncident", tank);
        }

        /// <summary>
        /// Lists the class names of a node's tree children in order, so a test can compare a
        /// branch's structure as a string array.
        /// </summary>
        private static string[] names(IObject parent) => parent.getChildsCast<ITreeElement>().Select(e => e.GetType().Name).ToArray();

        [Fact]
        public void ALeakOfLiquidBelowItsFlashPointGetsFireBranchesAndNoCloud()
        {
            var m = new ExecutorsModel();
            var incident = coldLiquidLeak(m);

            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.ADDINCIDENTEVENTSTREE), "Incident", incident);

            // The tree's root is a single instant-ignition branching, whose children are the
            // liquid fire and a later-ignition branching, in that order.
            var instant = incident.getChildsCast<ITreeElement>().Single();
            Assert.Equal("CInstantIgnitionBranching", instant.GetType().Name);
            Assert.Equal(new[] { "CLiquidFireEvent", "CLaterIgnitionBranching" }, names(instant));
            var later = instant.getChildsCast<ITreeElement>()[1];
            // The later-ignition branching hangs on the negative side of the instant one.
            Assert.False(later.IsOnPositiveBranch);
            Assert.Equal(new[] { "CLiquidFireEventDuplicate", "CSafetyEvent" }, names(later));
            var duplicate = later.getChildsCast<ITreeEventDuplicate>().Single();
            // The duplicate under the later branching refers back to the fire event under the
            // instant branching, the same object rather than a copy.
            Assert.Same(instant.getChildsCast<ITreeEvent>()[0], duplicate.SourceObject);
        }

        [Fact]
        public void AFillingStationsSectionAndAGasHoseGetTheirStandardEventTrees()
        {
            var m = new ExecutorsModel();
            var hose = m.add<IObjectWithSetSubstance>("CFlexibleConnectionGas", m.manager<IApparatesManager>());
            hose.CreateDefaultSubstance();
            var tank = m.add<IObjectWithSetSubstance>("CTankFixedCoverLiquid", m.manager<IApparatesManager>());
            tank.CreateDefaultSubstance();
            var station = m.add<IFuelStation>("CLiquidStation", m.manager<IApparatesManager>());
            station.AcceptPipeline(m.add<IPipeline>("CPipelineLiquid", tank));
            // Accepting the pipeline gives the station exactly one section, and that section's
            // tree is checked below.
            var section = station.Sections.Single();

            foreach (var o in new IObjectWithSubstance[] { hose, section })
            {
                o.SetStandardEventsTree();
                Assert.NotEmpty(o.getChildsCast<IIncident>());
                Assert.All(o.getChildsCast<IIncident>(), i => Assert.NotEmpty(i.getChildsCast<ITreeElement>()));
            }
        }

        [Fact]
        public void TheProbabilitiesOfTheTreesOutcomesAreComputedAndAddUpToOne()
        {
            var m = new ExecutorsModel();
            var incident = coldLiquidLeak(m);
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.ADDINCIDENTEVENTSTREE), "Incident", incident);
            var outcomes = new List<ITreeEvent>();
            // Collects every tree event with no children, that is, the tree's outcomes.
            incident.getAllChildsCast(outcomes, e => e.getChildCount() == 0);
            Assert.All(outcomes, e => Assert.Equal(0, e.P));

            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.UPDATE_EVENTSTREE_STATE), "CurrentObject", incident);

            Assert.All(outcomes, e => Assert.InRange(e.P, 0, 1));
            // Compared to 9 decimal places, so floating-point rounding in the computed
            // probabilities does not fail the sum.
            Assert.Equal(1, outcomes.Sum(e => e.P), 9);
            var instant = incident.getChildCast<ITreeElement>();
            Assert.Equal(instant.P, instant.getChildsCast<ITreeEvent>()[0].P, 12);
        }
    }
}
