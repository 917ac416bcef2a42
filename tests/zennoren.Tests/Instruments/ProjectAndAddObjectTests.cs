/*
 * Tests the project that NewProjectInstrument makes and the add, delete and open actions in it.
 * xUnit makes a new instance for each test, so the constructor runs each time. It publishes the
 * model, points the 3D library at the temp folder, clears the changed flag, registers components
 * with the program's instrument controller and starts a new project. Dispose empties the model
 * afterwards. Most tests act through instruments found by type name and check the tree under the
 * factory.
 */
using System.Collections.Generic;
using System.Linq;
using telrara.Buses;
using telrara.Controllers;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.People;
using zennoren.Objects;
using Xunit;

namespace zennoren.Tests.Instruments
{
    /// <summary>
    /// The new project the start and NewProjectInstrument make, and the add-object and delete
    /// instruments working in it, driven by select() as the program registers them (with the
    /// program's instrument controller, which refreshes their enabled states).
    /// </summary>
    public class ProjectAndAddObjectTests : System.IDisposable
    {
        /// <summary>
        /// Each test gets its own model, published as ParameterBus's Model before registration.
        /// </summary>
        private readonly zennoren.Model.CZennoRenTransactionModel _model = new zennoren.Model.CZennoRenTransactionModel();
        private readonly List<object> _created;

        public ProjectAndAddObjectTests()
        {
            ParameterBus.setParameter("Model", _model);
            ParameterBus.setParameter("Library3DModelsFolder", System.IO.Path.GetTempPath());
            ParameterBus.setParameter("IsModelChanged", false);
            // Registration comes after the parameters are set, and the first new project comes
            // after registration, since select needs the created instruments.
            _created = CComponentRegistry.register(new[] { typeof(zennoren.Info.ZennoRenQueryCode).Assembly, typeof(CTransactionModel).Assembly }, _model, new CZennoRenInstrumentController(), null);
            select("NewProjectInstrument");
        }

        /// <summary> An empty project again, so the bus's later substance checks find nothing of this test's. </summary>
        public void Dispose() => _model.newProject();

        private void select(string typeName) => ((CInstrument)_created.Single(c => c.GetType().Name == typeName)).select();

        /// <summary>
        /// Looked up each time, because a new project replaces the factory object.
        /// </summary>
        private IFactory Factory => _model.getFirstObject<IFactory>();

        /// <summary>
        /// Returns null when the parent has no child of that class; throws if it has several.
        /// </summary>
        private IObject child(IObject parent, string className) => parent.getChildsCast<IObject>().SingleOrDefault(c => c.GetType().Name == className);

        [Fact]
        public void ANewProjectHoldsTheFactoryItsManagersAndTheDefaultObjectsUnchanged()
        {
            // A second new project drops the first factory. The new one holds exactly these six
            // managers (compared sorted), is current and unchanged, and leaves nothing to undo.
            var first = Factory;
            select("NewProjectInstrument");
            Assert.False(_model.containsObject(first));
            Assert.Equal(new[] { "CApparatesManager", "CMapTerritoryManager", "CPeopleManager", "CResultsManager", "CSubstanceManager", "CZonesManager" },
                Factory.getChildsCast<IObject>().Select(c => c.GetType().Name).OrderBy(n => n));
            Assert.Same(Factory, _model.Cursor.Object);
            Assert.False(ParameterBus.getParameter("IsModelChanged", true));
            Assert.False(_model.Undo());
        }

        [Fact]
        public void ANewProjectsClimateHasItsWindTable()
        {
            // The factory is also the climate. After clearing, ActualWindRates(true) gives 9
            // rates, all zero.
            var climate = (IClimate)Factory;
            climate.ClearActualWindRates();
            var rates = climate.ActualWindRates(true);
            Assert.Equal(9, rates.Count);
            Assert.All(rates.Values, rate => Assert.Equal(0, rate));
        }

        [Fact]
        public void DeactivatingAnObjectMarksTheProjectChanged()
        {
            select("AddPeopleGroupInstrument");
            var group = (IDeactivatableObject)_model.Cursor.Object;
            // Saving leaves the project unchanged, so the later true can only come from disabling
            // the group.
            _model.saveProject(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".zrp"));

            group.IsEnabled = false;
            Assert.True(ParameterBus.getParameter("IsModelChanged", false));
        }

        [Fact]
        public void AddInstrumentsCreateUnderTheirManagersAndDeleteRemovesUndoably()
        {
            // Each add instrument creates under its own manager. The new people group becomes
            // current, so DeleteObjectInstrument acts on it and one UNDO restores it.
            select("AddMapTerritoryInstrument");
            Assert.NotNull(child(child(Factory, "CMapTerritoryManager"), "CMapTerritory"));

            select("AddPeopleGroupInstrument");
            var group = child(child(Factory, "CPeopleManager"), "CPeopleGroup");
            Assert.Same(group, _model.Cursor.Object);

            select("DeleteObjectInstrument");
            Assert.False(_model.containsObject(group));
            MessageBus.sendQuery((int)telrara.Data.CQueryType.UNDO);
            Assert.True(_model.containsObject(group));
        }

        [Fact]
        public void ThePlantItselfCannotBeDeleted()
        {
            // Right after a new project the factory is current, and deleting it leaves it in the
            // model.
            var factory = Factory;
            Assert.Same(factory, _model.Cursor.Object);
            select("DeleteObjectInstrument");
            Assert.True(_model.containsObject(factory));
        }

        [Fact]
        public void OpeningAFileThatIsNoProjectKeepsTheCurrentProject()
        {
            var factory = Factory;
            // A temp file holding plain text is no project. Opening it keeps the same factory
            // instance, and the file is deleted before the checks.
            var file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(file, "no project");
            MessageBus.sendQuery((int)telrara.Data.CQueryType.OPEN_PROJECT, "FileName", file);
            System.IO.File.Delete(file);
            Assert.True(_model.containsObject(factory));
            Assert.Same(factory, Factory);
        }

        [Fact]
        public void MapsAddedInTurnAreStackedInOrderAndSwitchedByTheirManager()
        {
            // Two maps get Order 0 and 1 in the order added; disabling their manager disables each
            // one.
            select("AddMapTerritoryInstrument");
            select("AddMapTerritoryInstrument");
            var manager = (IMapTerritoryManager)child(Factory, "CMapTerritoryManager");
            var maps = manager.getChildsCast<IMapTerritory>();
            Assert.Equal(new[] { 0, 1 }, maps.Select(map => map.Order));

            manager.IsEnabled = false;
            Assert.All(maps, map => Assert.False(map.IsEnabled));
        }

        [Fact]
        public void ANewPeopleGroupGetsADistributionForThePlantZone()
        {
            // The zone exists before the group is added, and the new group gets one distribution
            // linked to it.
            var zone = Utils.CreateObject("CFactoryZone", child(Factory, "CZonesManager"));

            select("AddPeopleGroupInstrument");

            var group = (IPeopleGroup)_model.Cursor.Object;
            Assert.Same(zone, group.getChildsCast<IPeopleZoneDistribution>().Single().LinkedZone);
        }

        [Fact]
        public void EvaporationSurfaceAndDepressurizationGoUnderTheCurrentLiquidApparatus()
        {
            // A liquid tank under the apparatus manager with a liquid from the substance manager.
            // The cursor is set before each add, because the second add makes its incident
            // current.
            var tank = Utils.CreateObject("CTankFixedCoverLiquid", child(Factory, "CApparatesManager"));
            ((IObjectWithSetSubstance)tank).Substance = (IBurnableSubstance)Utils.CreateObject("CSingleLiquid", child(Factory, "CSubstanceManager"));

            _model.Cursor.Object = tank;
            select("AddEvaporationSurfaceInstrument");
            Assert.NotNull(child(tank, "CEvaporationSurface"));

            _model.Cursor.Object = tank;
            select("AddDepressurizationIncidentInstrument");
            Assert.Same(child(tank, "CDepressurizationIncident"), _model.Cursor.Object);
        }
    }
}
