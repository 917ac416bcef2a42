/*
 * Holds results as a container object whose parent is the factory. It cannot be deleted by the
 * user, and its name is hidden. Clearing, point preparation and calculation are each passed to its
 * children through helper methods that receive this manager. Selecting the manager makes the
 * factory's field points visible, and creates them first if there are none.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Results;

namespace zennoren.Objects.Results
{
    class CResultsManager : CObject, IResultsManager
    {

        public CResultsManager() {
            // Name indexing is turned off for this object when it is constructed, before
            // initialize runs.
            IsNameIndexEnabled = false;
        }       

        public override string getDefaultName() {
            return Properties.Resources.ResultsManager;
        }

        public override bool isCreatable() {
            return true;
        }

        public string ImageName => "ResultsManager.png";

        /// <summary>
        /// Finds the parent by asking the given object for its CFactory. A null object gives no
        /// parent.
        /// </summary>
        public override IObject castToParent(IObject obj) {
            if (obj == null) {
                return null;
            }
            return obj.getObject<CFactory>();
        }

        public override void initialize() {
            base.initialize();
            setCanBeDeletedByUser(false);
            getProperty("Name").IsVisible = false;
        }

        public void Clear() {
            this.ClearChilds(this);
        }

        /// <summary>
        /// The given mesh and cancellation token are passed unchanged to the children's
        /// preparation.
        /// </summary>
        public async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            await this.PrepareCalculationPointsOfChilds(this, calcMesh, cancellationToken);
        }

        public async Task Calculate(CancellationToken cancellationToken)
        {
            await this.CalculateChilds(this, cancellationToken);
        }
       
        /// <summary>
        /// Deselecting does nothing, so the field points stay visible after selection moves away.
        /// When selected, the points are built only when the factory exists, has a field-points
        /// object, and that object is empty.
        /// </summary>
        public void SetSelectedEntity(bool selected) {
            if(selected) {
                CFactory factory = _model.getFirstObject<CFactory>();
                if(factory != null && factory.FieldPoints != null) {
                    if(factory.FieldPoints.IsEmpty()) {
                        factory.CreateFieldPoints();
                    }
                    factory.FieldPoints.Visible = true;
                }
            }
        }
    }
}
