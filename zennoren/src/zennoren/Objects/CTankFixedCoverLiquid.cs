/*
 * Models a liquid storage tank with a fixed roof, which is drawn in the 3D scene and carries a
 * standard tree of accident incidents. It starts with preset dimensions and adds a user-editable
 * wall height. Edits to that height redraw the tank and lower the liquid level so it never exceeds
 * the wall. The incident frequencies are defined once as volume-dependent properties. They are
 * read both when the standard tree is built and when checking whether the user has since changed
 * any frequency.
 */
using System.Linq;

using telrara;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects.Incidents;
using zennoren.Objects.TreeEvents;
using telrara.Executors;
using telrara.Buses;
using zennoren.BaseClasses;

namespace zennoren.Objects
{
    using BaseClasses.Calculation;

    /// <summary>
    /// Резервуар со стационарной крышей с жидкостью
    /// </summary>
    internal class CTankFixedCoverLiquid : CTankLiquid, ITankFixedCover
    {
        /// <summary>
        /// Высота стенки
        /// </summary>
        protected double _H;
       
        /// <summary>
        /// Конструктор
        /// </summary>
        public CTankFixedCoverLiquid()
        {
            // Defaults are volume 1000, wall height 12 and diameter 10.5, and the liquid level
            // starts equal to the wall height, so a new tank is full.
            _V = 1000;
            _H = 12;
            _D = 10.5;
            _Hliquid = _H;
        }

        /// <summary>
        /// Имя объекта по умолчанию
        /// </summary>
        public override string getDefaultName()
        {
            return Properties.Resources.TankFixedCover;
        }

        /// <summary>
        /// Сообщение объекту, что нужно проинициализировать все поля своими начальными значениями
        /// Переопределяет метод базового класса CObject
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            // Relies on base.initialize having already registered D as a limited property, which
            // is why this runs after the base call.
            var pd = getProperty("D") as telrara.Objects.ILimitedProperty;
            pd.MinValue = 0.2;

            // The property is bound to the _H field by name and accepts 0.2 to 30 meters, the same
            // lower bound just set on D.
            telrara.Objects.CDoubleProperty H = new telrara.Objects.CDoubleProperty(
                "H", this, "_H")
            {
                DisplayName = Properties.Resources.Height, //"Высота",
                Category = "20_Calc",
                isInReport = true,
                // формат числа
                Format = "0.##",
                // единицы измерения
                MeasureUnit = telrara.Properties.Resources.muMeter,
                // минимальное и максимальное допустимые значения
                MinValue = 0.2,
                MaxValue = 30,
                isAffectsTheResult = true,
                // действия при одобрении изменения свойства
                OnChangedByUser = (_) =>
                {
                    OnGeometryChange();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);

                    // If the wall is lowered below the liquid, the level is clamped to the new
                    // height; e.g. H changed from 12 to 8 with liquid at 12 sets the liquid to 8,
                    // and a second message reports that property change.
                    if (_H < _Hliquid)
                    {
                        Hliquid = _H;
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                    }
                }
            };
            addProperty(H);
            UpdatePropertiesCondition(false);
        }

        public override void Destroy()
        {
            // Base cleanup runs first, then both the scene entity and any override block are
            // removed and nulled so later entity code sees nothing left to update.
            base.Destroy();

            if (_entity != null)
                EyeShotEntityHelper.DisposeAndRemove(_entity);
            _entity = null;
            if (_block_3DModel != null)
                EyeShotEntityHelper.DisposeAndRemove(_block_3DModel);
            _block_3DModel = null;
        }

        public override void GetRH(out double R, out double H)
        {
            // R is half the diameter and H the wall height; with the defaults this gives R = 5.25
            // and H = 12.
            R = D / 2;
            H = this.H;
        }

        public override string ImageName
        {
            get { return "TankFixedCover.png"; }
        }

        #region Properties
        public double H
        {
            get { return this._H; }
            set
            {
                // Assigns the field only; redrawing and clamping the liquid level happen only in
                // the property's OnChangedByUser handler.
                _H = value;
            }
        }
        #endregion

        #region Entity

        private void RecreateEntity()
        {
            // The selection state is read before ClearEntity discards the old entity, so the
            // rebuilt one can be reselected.
            bool isSelected = _entity != null && _entity.Selected;
            ClearEntity();
            CreateEntity();

            if (isSelected)
                SetSelectedEntity(isSelected);

            AddToScene();
        }

        private void CreateEntity()
        {
            // CreateOverride3DModel is called only when override drawing is requested; if it
            // returns false, the plain cylinder is used instead.
            if (IsDrawOverride3DModel && CreateOverride3DModel())
            {
                _entity = new BlockReference(this.getId());
            }
            else
            {
                // Cylinder of radius D/2 and height H with 30 segments around its side, built at
                // the origin and then moved.
                Mesh entity = Mesh.CreateCylinder(D / 2, H, 30);
                entity.LightWeight = true;
                entity.LineWeight = float.NaN;
                _entity = entity;
            }
            // Only X and Y of the location are applied, so the tank base always sits at Z = 0.
            _entity.Translate(_Location.X, _Location.Y, 0);
            // Lets code that holds the scene entity get back to this tank object.
            _entity.EntityData = this;
        }

        public override void UpdateEntities()
        {
            RecreateEntity();
            // A parent that implements IFlexibleConnection has its entities rebuilt after the
            // tank's.
            if (_parent is IFlexibleConnection flex)
                flex.UpdateEntities();

            UpdateVisible();
        }

        public override void SetSelectedEntity(bool selected)
        {
            if (_entity == null)
                return;

            _entity.Selected = selected;
            // A disabled tank stays visible while selected and is hidden again when deselected.
            _entity.Visible = selected || IsEnabled;

            base.SetSelectedEntity(selected);
        }
        #endregion

        #region Incidents
        /// <summary>
        /// Frequencies switch on volume: below 450 the small-tank values apply, otherwise the
        /// large-tank ones; the default V of 1000 gives 8.8e-05 here and 1.2e-05 for the 100
        /// diameter.
        /// </summary>
        double StandardQrateOfDepressurizationIncident_25
        {
            get { return V < 450 ? 5.0e-04 : 8.8e-05; }
        }
        double StandardQrateOfDepressurizationIncident_100
        {
            get { return V < 450 ? 5.0e-05 : 1.2e-05; }
        }
        double StandardQrateOfDestructionIncident
        {
            get { return V < 450 ? 0.8e-05 : 0.5e-05; }
        }
        double StandardQrateOfArmatureFireIncident
        {
            get { return 9.0e-05; }
        }
        double StandardQrateOfAllSquareFireIncident
        {
            get { return 9.0e-05; }
        }
        public override void SetStandardEventsTree()
        {
            // Clearing first keeps repeated calls from stacking duplicate incidents, and when the
            // standard tree is off, the tank is left with no incidents.
            this.ClearEventsTree();

            if (!IsUsingStandardEventsTree) return;

            // Every incident is tied to the QLive property, and UpdateQ is called after its rate
            // and dependency are set.
            var mode = (getProperty("QLive") as telrara.Objects.CDoubleProperty);

            Incidents.CDepressurizationIncident d25 = Utils.CreateObject(nameof(Incidents.CDepressurizationIncident), this) as Incidents.CDepressurizationIncident;
            if (d25 != null)
            {
                // The diameter is set before naming, and IsIncidentsQrateModified later finds
                // these incidents again by d equal to 25 or 100.
                d25.d = 25;
                d25.SetCorrespondingName();
                d25.Qrate = StandardQrateOfDepressurizationIncident_25;
                d25.PropertyOnWhichDepends = mode;
                d25.UpdateQ();
                // Depressurization and destruction incidents are handed to the event tree through
                // a bus query, while the two fire incidents get their event objects created
                // directly with the incident as owner.
                CQuery query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", d25);
                MessageBus.sendQuery(query);
            }

            Incidents.CDepressurizationIncident d100 = Utils.CreateObject(nameof(Incidents.CDepressurizationIncident), this) as Incidents.CDepressurizationIncident;
            if (d100 != null)
            {
                d100.d = 100;
                d100.SetCorrespondingName();
                d100.Qrate = StandardQrateOfDepressurizationIncident_100;
                d100.PropertyOnWhichDepends = mode;
                d100.UpdateQ();
                CQuery query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", d100);
                MessageBus.sendQuery(query);
            }

            Incidents.CDestructionIncident destr = Utils.CreateObject(nameof(Incidents.CDestructionIncident), this) as Incidents.CDestructionIncident;
            if (destr != null)
            {
                destr.Qrate = StandardQrateOfDestructionIncident;
                destr.PropertyOnWhichDepends = mode;
                destr.UpdateQ();
                CQuery query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", destr);
                MessageBus.sendQuery(query);
            }

            Incidents.CArmatureFireIncident fire = Utils.CreateObject(nameof(Incidents.CArmatureFireIncident), this) as Incidents.CArmatureFireIncident;
            if (fire != null)
            {
                fire.Qrate = StandardQrateOfArmatureFireIncident;
                fire.PropertyOnWhichDepends = mode;
                fire.UpdateQ();
                Utils.CreateObject(nameof(CArmatureFireEvent), fire, null);
            }

            Incidents.CAllSquareFireIncident allSquare = Utils.CreateObject(nameof(Incidents.CAllSquareFireIncident), this) as Incidents.CAllSquareFireIncident;
            if (allSquare != null)
            {
                allSquare.Qrate = StandardQrateOfAllSquareFireIncident;
                allSquare.PropertyOnWhichDepends = mode;
                allSquare.UpdateQ();
                Utils.CreateObject(nameof(CAllSquareFireEvent), allSquare, null);
            }

        }
        /// <summary>
        /// Returns true at the first existing incident whose rate differs approximately from the
        /// current standard value, and incidents that are absent are skipped. Depressurization
        /// incidents are searched by diameter among all children returned by getChildsCast, while
        /// the others are looked up only as direct children. Because the standards depend on V, a
        /// tree built at V = 1000 (8.8e-05 for 25) and then left unchanged reports true once V is
        /// set to 300, since the standard becomes 5.0e-04.
        /// </summary>
        public override bool IsIncidentsQrateModified
        {
            get
            {
                var depressurizationIncidents = getChildsCast<Incidents.CDepressurizationIncident>();

                (double diameter, double qrate)[] Deprs = new (double diameter, double qrate)[]
                {
                    (25, StandardQrateOfDepressurizationIncident_25),
                    (100, StandardQrateOfDepressurizationIncident_100)
                };

                foreach ((double diameter, double qrate) in Deprs)
                {
                    var depr = (depressurizationIncidents.FirstOrDefault(i => i.d == diameter));
                    if (depr != null && !telrara.Common.CCommonFunctions.EqualsApproximately(depr.Qrate, qrate))
                        return true;
                }

                var destr = getDirectChildCast<Incidents.CDestructionIncident>();
                if (destr != null && !telrara.Common.CCommonFunctions.EqualsApproximately(destr.Qrate, StandardQrateOfDestructionIncident))
                    return true;

                var fire = getDirectChildCast<Incidents.CArmatureFireIncident>();
                if (fire != null && !telrara.Common.CCommonFunctions.EqualsApproximately(fire.Qrate, StandardQrateOfArmatureFireIncident))
                    return true;

                var allSquare = getDirectChildCast<Incidents.CAllSquareFireIncident>();
                if (allSquare != null && !telrara.Common.CCommonFunctions.EqualsApproximately(allSquare.Qrate, StandardQrateOfAllSquareFireIncident))
                    return true;

                return false;
            }
        }
        #endregion

    }
}
