/*
 * Models a flexible connection that carries pipe diameter, maximum flow, operations per year and a
 * switch-off method with its time, and exposes them as named, report-ready properties registered
 * in initialize. Property change handlers keep SwitchOffTime and the visibility of the time fields
 * in step with the chosen switch-off method through UpdatePropertiesCondition. For the 3D scene,
 * the object is rebuilt from an override model or an embedded STL mesh and lifted onto a
 * supporting child point object, with a line drawn to that support. SetStandardEventsTree creates
 * two standard depressurization incidents and one destruction incident, and
 * IsIncidentsQrateModified compares their rates against the same constants. initialize must run
 * first, because later code looks properties up by name and uses the SwitchOffTimeDict lookup
 * without a null check.
 */
#region Usings

using zennoren.Objects.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using telrara.Common;
using telrara.Objects;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects.Incidents;
using Resources = zennoren.Properties.Resources;

#endregion

namespace zennoren.Objects
{
    abstract class CFlexibleConnection : COutdoorInstallationVapor, IFlexibleConnection
    {
        #region protected Fields

        /// <summary>
        /// Passed unchanged to Rotate about the Z axis in CreateEntity, after the height shift and
        /// before the X/Y shift.
        /// </summary>
        protected double _Orientation;
        /// <summary>
        /// CreateEntity overwrites Z with the top height of the support whenever a support entity
        /// exists.
        /// </summary>
        protected Point3D _Location = new Point3D();
        protected double _D;
        /// <summary>
        /// Default maximum flow; its property shows it with the cubic-metres-per-hour unit and a
        /// minimum of 1.
        /// </summary>
        protected double _Q = 36;
        protected int _OperationsPerYear = 52;
        /// <summary>
        /// Kept as a pair of localized display text and enum integer, the shape the combo box
        /// property binds to; the SwitchOffMethod getter casts Value back to the enum.
        /// </summary>
        protected KeyValuePair<string, int> _SwitchOffMethod = new KeyValuePair<string, int>(ESwitchOffMethod.soAutomatic120.ToLocalizedString(), (int) ESwitchOffMethod.soAutomatic120);
        /// <summary>
        /// Default switch-off time in seconds, inside the property's 0 to 3600 range.
        /// </summary>
        protected double _SwitchOffTime = 300;
        /// <summary>
        /// Maps flow to switch-off time and starts with a single entry, flow 0 giving 300 s; it is
        /// only shown when the method is soByExpense.
        /// </summary>
        protected CloneableDictionary<double, double> _SwitchOffTimeDict = new CloneableDictionary<double, double>() { { 0, 300 } };

        #endregion

        #region Constructor

        /// <summary>
        /// Sets the inherited volume _V to 8, which initialize relabels as the autocistern volume,
        /// and a pipe diameter of 125 inside the 32 to 250 range.
        /// </summary>
        public CFlexibleConnection() : base()
        {
            _V = 8;
            _D = 125;
        }

        #endregion

        #region public virtual Methods / Свойства / Функции

        /// <summary>
        /// Each property's Order grows by 10 through the shared counter, so D gets 10 and
        /// OperationsPerYear gets 20; Q has no category or order of its own.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            getProperty("V").DisplayName = Resources.AutoCisternVolume;

            int order = 0;
            // The locals shadow the fields, so the getter lambdas name this._D and similar
            // explicitly to read the field instead of the local property object.
            CDoubleProperty _D = new CDoubleProperty("D", this, () => this._D) { DisplayName = Resources.DiameterOfPipe, Category = "10_Calc", Order = order += 10, isInReport = true, Format = "0", MeasureUnit = telrara.Properties.Resources.muMM, MinValue = 32, MaxValue = 250, isAffectsTheResult = true };
            addProperty(_D);

            CIntProperty _OperationsPerYear = new CIntProperty("OperationsPerYear", this, () => this._OperationsPerYear) { DisplayName = Resources.OperationsPerYear, Category = "10_Calc", Order = order += 10, isInReport = true, MinValue = 1, isAffectsTheResult = true };
            addProperty(_OperationsPerYear);

            CDoubleProperty _Q = new CDoubleProperty("Q", this, () => this._Q) { DisplayName = "Максимальный расход", isInReport = true, Format = "0.###", MeasureUnit = telrara.Properties.Resources.muM3PerHour, MinValue = 1, isAffectsTheResult = true };
            addProperty(_Q);

            CComboBoxProperty _SwitchOffMethod = new CComboBoxProperty("SwitchOffMethod", this, () => this._SwitchOffMethod) { DisplayName = Resources.SwitchOffMethod, Category = "20_Calc", isAffectsTheResult = true };
            _SwitchOffMethod.Items.Add(ESwitchOffMethod.soAutomatic120.ToLocalizedString(), (int) ESwitchOffMethod.soAutomatic120);
            _SwitchOffMethod.Items.Add(ESwitchOffMethod.soByExpense.ToLocalizedString(), (int) ESwitchOffMethod.soByExpense);
            _SwitchOffMethod.Items.Add(ESwitchOffMethod.soManual.ToLocalizedString(), (int) ESwitchOffMethod.soManual);
            _SwitchOffMethod.Items.Add(ESwitchOffMethod.soAutomaticX.ToLocalizedString(), (int) ESwitchOffMethod.soAutomaticX);
            // For every method except soByExpense, the handler copies that method's predefined
            // time into SwitchOffTime through setValue and then refreshes read-only and visibility
            // flags.
            _SwitchOffMethod.OnChange = (obj) =>
            {
                var newSwitchOffMethod = (ESwitchOffMethod) (obj as CComboBoxProperty).getValue().Value;
                if (newSwitchOffMethod != ESwitchOffMethod.soByExpense && newSwitchOffMethod != ESwitchOffMethod.soByExpense)
                    getProperty("SwitchOffTime").setValue(newSwitchOffMethod.SwitchOffTime());

                UpdatePropertiesCondition();
            };
            addProperty(_SwitchOffMethod);

            // Starts read-only; UpdatePropertiesCondition makes it editable only for soAutomaticX.
            CDoubleProperty _SwitchOffTime = new CDoubleProperty("SwitchOffTime", this, () => this._SwitchOffTime) { DisplayName = Resources.SwitchOffTime, IsReadOnly = true, Category = "20_Calc", Format = "0.###", MeasureUnit = telrara.Properties.Resources.muSeconds, MinValue = 0, MaxValue = 3600, isAffectsTheResult = true, isInReport = true };
            addProperty(_SwitchOffTime);

            // Hidden at creation; the editor receives the same dictionary instance that
            // SwitchOffTimeDict returns, so edits land in _SwitchOffTimeDict.
            CDictionaryDoublesProperty _SwitchOffTimeDict = new CDictionaryDoublesProperty("SwitchOffTimeDict", this, () => this._SwitchOffTimeDict, "Время отключения в зависимости от расхода", "Q, кг/с", "t, с", this.SwitchOffTimeDict) { DisplayName = Resources.SwitchOffTimeDict, Category = "20_Calc", MeasureUnit = telrara.Properties.Resources.muSeconds, isAffectsTheResult = true, IsVisible = false };
            addProperty(_SwitchOffTimeDict);

            // Bound by field name; any change calls OnGeometryChange so the scene entity follows
            // the new position.
            CPoint3DProperty _Location = new CPoint3DProperty("Location", this, nameof(_Location)) { IsVisible = false, isAffectsTheResult = true, OnChange = (_) => this.OnGeometryChange() };
            addProperty(_Location);

            // Hidden like Location, and a change likewise triggers OnGeometryChange.
            CDoubleProperty _Orientation = new CDoubleProperty("Orientation", this, () => this._Orientation) { IsVisible = false, OnChange = (_) => this.OnGeometryChange() };
            addProperty(_Orientation);
        }

        #region ImageName

        public string ImageName
        {
            get
            {
                return @"FlexibleConnection.png";
            }
        }

        #endregion

        #region Destroy

        /// <summary>
        /// The connector line is owned only by this class, so it is disposed and cleared here
        /// before the base teardown runs.
        /// </summary>
        public override void Destroy()
        {
            _lineEntity?.DisposeAndRemove();
            _lineEntity = null;

            base.Destroy();
        }

        #endregion

        #region Clone()
        
        /// <summary>
        /// After the base copy is made, the returned object, when it is an IGraphicObject, is told
        /// to rebuild its geometry through OnGeometryChange.
        /// </summary>
        public override object Clone()
        {
            var ret = base.Clone();

            _Location = _Location.Clone() as Point3D;

            (ret as IGraphicObject)?.OnGeometryChange();

            return ret;
        }
        #endregion

        #region getDefaultName()
        public override string getDefaultName()
        {
            return Resources.FlexibleConnection;
        }
        #endregion

        #region public Properties

        /// <summary>
        /// Ориентация [град]
        /// </summary>
        public double Orientation
        {
            get
            {
                return _Orientation;
            }

            // Goes through setPropertyValue so the Orientation property's OnChange fires, whereas
            // the D, Q and OperationsPerYear setters write their fields directly.
            set
            {
                setPropertyValue("Orientation", value);
            }
        }

        /// <summary>
        /// Расположение
        /// </summary>
        public Point3D Location
        {
            get
            {
                return _Location;
            }

            set
            {
                setPropertyValue("Location", value);
            }
        }

        /// <summary>
        /// Диаметр трубы
        /// </summary>
        public double D
        {
            get
            {
                return _D;
            }

            set
            {
                _D = value;
            }
        }

        /// <summary>
        /// максимальный расход продукта (кг/c)
        /// </summary>
        public double Q
        {
            get
            {
                return _Q;
            }

            set
            {
                _Q = value;
            }
        }

        /// <summary>
        /// Число производимых отгрузок/приемов в год
        /// </summary>
        public int OperationsPerYear
        {
            get
            {
                return _OperationsPerYear;
            }
            set
            {
                _OperationsPerYear = value;
            }
        }

        /// <summary>
        /// Способ определения времени отключения
        /// </summary>
        public new ESwitchOffMethod SwitchOffMethod
        {
            get
            {
                return (ESwitchOffMethod) _SwitchOffMethod.Value;
            }

            set
            {
                // Replaces the stored pair directly, so the combo box OnChange does not run here
                // and SwitchOffTime is left as it was.
                _SwitchOffMethod = new KeyValuePair<string, int>(value.ToLocalizedString(), (int) value);
            }
        }
        
        /// <summary>
        /// Время, в течение которого трубопровод отключается в случае разгерметизации, секунд
        /// </summary>
        public double SwitchOffTime
        {
            get
            {
                return _SwitchOffTime;
            }
        }

        /// <summary>
        /// Оперделите время отключения для некоторых расходов
        /// </summary>
        public CloneableDictionary<double, double> SwitchOffTimeDict
        {
            get
            {
                return _SwitchOffTimeDict;
            }
        }

        #endregion

        #region UpdatePropertiesCondition()
        /// <summary>
        /// Resulting states: soAutomaticX gives an editable, visible time; soByExpense hides the
        /// time and shows the dictionary; every other method shows a read-only time.
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);

            var switchOffTimeProperty = getProperty("SwitchOffTime");
            if (switchOffTimeProperty != null)
            {
                switchOffTimeProperty.IsReadOnly = this.SwitchOffMethod != ESwitchOffMethod.soAutomaticX;
                switchOffTimeProperty.IsVisible = this.SwitchOffMethod != ESwitchOffMethod.soByExpense;
            }
            // Unlike SwitchOffTime, this lookup is not null-checked, so the call needs initialize
            // to have registered SwitchOffTimeDict.
            getProperty("SwitchOffTimeDict").IsVisible = this.SwitchOffMethod == ESwitchOffMethod.soByExpense;

            _t = t;
            // The t property is locked whenever _T_by_atm is set.
            var tProperty = getProperty("t");// if !_T_by_atm
            if (tProperty != null)
                tProperty.IsReadOnly = _T_by_atm;
        }
        #endregion 
        
        #region SetStandardEventsTree()

        #region StandardDepressurizationIncidentDict
        /// <summary>
        /// Standard rates for the incidents with d 5 and d 15; SetStandardEventsTree assigns them
        /// and IsIncidentsQrateModified compares against them.
        /// </summary>
        private double StandardQrateOfDepressurizationIncident_5 => 1.3e-5;
        private double StandardQrateOfDepressurizationIncident_15 => 1e-6;
        #endregion

        #region StandardDestructionIncident
        /// <summary>
        /// Standard rate for the destruction incident, used the same way as the depressurization
        /// constants.
        /// </summary>
        private double StandardQrateOfDestructionIncident => 4e-5;
        #endregion

        /// <summary>
        /// The tree is cleared first, so repeated calls do not stack incidents, and it stays empty
        /// when standard trees are off. Each incident gets its d and name, then its rate, then its
        /// dependence on the OperationsPerYear property, before UpdateQ recomputes it. An incident
        /// whose CreateObject call returns null is skipped without error.
        /// </summary>
        public override void SetStandardEventsTree()
        {
            this.ClearEventsTree();
            if (!IsUsingStandardEventsTree)
                return;

            // This one property instance is shared as the dependency of all three incidents.
            var operationsPerYear = getProperty("OperationsPerYear") as CIntProperty;

            var di5 = Utils.CreateObject("CDepressurizationIncident", this, null) as CDepressurizationIncident;
            if (di5 != null)
            {
                di5.d = 5;
                di5.SetCorrespondingName();
                di5.Qrate = StandardQrateOfDepressurizationIncident_5;
                di5.PropertyOnWhichDepends = operationsPerYear;
                di5.UpdateQ();

                // ADDINCIDENTEVENTSTREE is sent with the new incident after it is fully configured;
                // each incident sends its own query.
                var query = new telrara.Executors.CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", di5);
                telrara.Buses.MessageBus.sendQuery(query);
            }

            var di15 = Utils.CreateObject("CDepressurizationIncident", this, null) as CDepressurizationIncident;
            if (di15 != null)
            {
                di15.d = 15;
                di15.SetCorrespondingName();
                di15.Qrate = StandardQrateOfDepressurizationIncident_15;
                di15.PropertyOnWhichDepends = operationsPerYear;
                di15.UpdateQ();

                var query = new telrara.Executors.CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", di15);
                telrara.Buses.MessageBus.sendQuery(query);
            }

            var destr = Utils.CreateObject("CDestructionIncident", this, null) as CDestructionIncident;
            if (destr != null)
            {
                destr.Qrate = StandardQrateOfDestructionIncident;
                destr.PropertyOnWhichDepends = operationsPerYear;
                destr.UpdateQ();

                var query = new telrara.Executors.CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", destr);
                telrara.Buses.MessageBus.sendQuery(query);
            }
        }
        #endregion

        #region IsIncidentsQrateModified
        /// <summary>
        /// Returns true as soon as any present standard incident has a rate that differs, for
        /// example a d 5 incident at 2e-5 against 1.3e-5. Absent incidents count as unmodified.
        /// When several depressurization incidents share a d, only the first is checked.
        /// </summary>
        public override bool IsIncidentsQrateModified 
        {
            get 
            {
                var depressurizationIncidents = getChildsCast<CDepressurizationIncident>();
                foreach (var tuple in new[] { (5.0, StandardQrateOfDepressurizationIncident_5), (15.0, StandardQrateOfDepressurizationIncident_15) }) 
                {
                    var diameter = tuple.Item1;
                    var Qrate = tuple.Item2;
                    var depressurizationIncident = depressurizationIncidents.FirstOrDefault(i => i.d == diameter);
                    if (depressurizationIncident != null && !telrara.Common.CCommonFunctions.EqualsApproximately(depressurizationIncident.Qrate, Qrate))
                        return true;
                }

                var destructionIncident = getDirectChildCast<CDestructionIncident>();
                if (destructionIncident != null && !telrara.Common.CCommonFunctions.EqualsApproximately(destructionIncident.Qrate, StandardQrateOfDestructionIncident))
                    return true;

                return false;
            }
        }
        #endregion

        #region RecreateEntity()
        /// <summary>
        /// Selection is read before ClearEntity discards the old entity, then restored on the new
        /// one before it is added to the scene.
        /// </summary>
        private void RecreateEntity()
        {
            bool bWasEntitySelected = _entity != null && _entity.Selected;

            ClearEntity();

            CreateEntity();
            if (bWasEntitySelected)
                SetSelectedEntity(true);

            AddToScene();
        }
        #endregion

        #region ClearEntity()
        public override void ClearEntity()
        {
            _lineEntity?.DisposeAndRemove();
            _lineEntity = null;

            base.ClearEntity();
        }
        #endregion

        #region CreateEntity()
        private void CreateEntity()
        {
            // A successful override model is shown through a block reference named by this
            // object's id.
            if (IsDrawOverride3DModel && this.CreateOverride3DModel())
            {
                _entity = new BlockReference(getId());
            }
            else
            {
                // Otherwise the embedded STL resource is parsed, and its first entity becomes a
                // lightweight mesh.
                using (MemoryStream ms = new MemoryStream(Properties.Resources.FlexibleConnectionLiquid))
                {
                    ReadSTL importer = new ReadSTL(ms);
                    importer.DoWork();
                    _entity = importer.Entities[0];
                    ((Mesh) _entity).LightWeight = true;

                    _entity.LineWeight = float.NaN;
                }
            }

            // The support is the child point object, if any, and its entity supplies the reference
            // heights.
            Entity supportEntity = null;
            if (getChild<IPointObject>() is IPointObject supportObject)
                supportEntity = supportObject.GetEntity();
            if (supportEntity != null)
            {
                // The default height is the top of the support's bounding box, refined below when
                // the support is a block whose support geometry can be found.
                double supportObjectEntityHeight = supportEntity.BoxMax.Z;
                if (supportEntity is BlockReference supportEntityBlockReference && supportEntityBlockReference.TryGetValue(out var block) && EyeShotEntityHelper.FindSupportObjectGeometry(block.Entities.ToList(), out var supportObjectGeometry) == 0)
                {
                    // Shape type 0 uses the diameter and type 1 the height; for example R = 1.5
                    // with type 0 gives 3, and a BoxMin.Z of 0.2 then gives 3.2.
                    var shapeType = Utils.GetCylinderRH(supportObjectGeometry, out var radius, out var height);
                    if (getChild<IPointObject>() is COutdoorInstallation installation)
                    {
                        // For an outdoor installation, R and H come from the installation itself
                        // instead of from the measured geometry.
                        installation.GetRH(out var R, out var H);
                        if (shapeType == 0)
                            supportObjectEntityHeight = 2 * R;
                        else if (shapeType == 1)
                            supportObjectEntityHeight = H;
                    }
                    else
                    {
                        if (shapeType == 0)
                            supportObjectEntityHeight = 2 * radius;
                        else if (shapeType == 1)
                            supportObjectEntityHeight = height;
                    }
                    supportObjectEntityHeight += supportEntity.BoxMin.Z;
                }
                _Location.Z = supportObjectEntityHeight;
            }
            // The order matters: lift first, rotate about the Z axis through the origin, then
            // shift in X and Y, so the model turns about its own origin instead of swinging around
            // the world origin.
            _entity.Translate(0, 0, _Location.Z);
            _entity.Rotate(_Orientation, Vector3D.AxisZ);
            _entity.Translate(_Location.X, _Location.Y);
            _entity.EntityData = this;

            // The connector runs at the support's top height from this object's location to the
            // support's location.
            if (supportEntity != null && getChildCast<IPointObject>() is IPointObject pointObject)
                _lineEntity = new LinearPath(new Point3D(Location.X, Location.Y, supportEntity.BoxMax.Z), new Point3D(pointObject.Location.X, pointObject.Location.Y, supportEntity.BoxMax.Z)) { LineWeightMethod = colorMethodType.byLayer };
        }
        #endregion

        #region UpdateEntities()

        /// <summary>
        /// A full rebuild, followed by refreshing visibility.
        /// </summary>
        public override void UpdateEntities()
        {
            RecreateEntity();
            UpdateVisible();
        }

        #endregion
        #region AddToScene
        /// <summary>
        /// The connector line, when present, is added after the base entities and drawn in black.
        /// </summary>
        protected override void AddToScene()
        {
            base.AddToScene();
            if (_lineEntity == null)
                return; 
            Color customColor = Color.Black;
            _lineEntity.AddToModel(customColor);
        }
        #endregion


        #endregion

        #region public override SetSelectedEntity()
        /// <summary>
        /// The body is visible when it is selected or the object is enabled. The line shows only
        /// when it is selected, or when the cursor is on the support and the object is enabled.
        /// </summary>
        public override void SetSelectedEntity(bool selected)
        {
            if (_entity == null)
                return;

            _entity.Selected = selected;
            _entity.Visible = selected || IsEnabled;

            if (_lineEntity != null)
            {
                _lineEntity.Visible = selected || (getChildCast<IPointObject>() is IPointObject pointObject && Model.Cursor.Object == pointObject && IsEnabled);
            }

            base.SetSelectedEntity(selected);
        }
        #endregion

        #region IsTreeNodeExpandByDefault
        public override bool IsTreeNodeExpandByDefault => true;
        #endregion

        #region Private Fields

        /// <summary>
        /// Created in CreateEntity and disposed in both ClearEntity and Destroy.
        /// </summary>
        private Entity _lineEntity;

        #endregion
    }
}
