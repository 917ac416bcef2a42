/*
 * Models a liquid pump as a scene object. It registers editable calculation properties: pressure,
 * flow, outlet diameter, usage fraction and switch-off settings. It keeps some of these in step
 * with attached pipelines and the chosen switch-off method, draws itself as a box or an override
 * 3D model, and builds a standard set of leak and destruction incidents. initialize must run
 * before the other members, because UpdatePropertiesCondition and SetStandardEventsTree look
 * properties up by name. Adding or removing a child pipeline recomputes the outlet diameter, and
 * that diameter limits which breach sizes SetStandardEventsTree creates.
 */
using telrara.Objects;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects.Incidents;
using zennoren.Objects.Properties;
using System.Collections.Generic;
using System.Linq;
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using zennoren.BaseClasses;

namespace zennoren.Objects
{
    /// <summary>
    /// Насос, перекачивающий жидкость по трубопроводу.
    /// </summary>
    class CPumperLiquid : COutdoorInstallationLiquid, IPumperLiquid
    {
        /// <summary>
        /// Starts at the shared undefined location. The public setter goes through
        /// setPropertyValue, so the property's OnChange rebuilds the scene entity.
        /// </summary>
        protected Point3D _Location = zennoren.Utils.UndefinedLocation;
        protected double _Orientation;
        /// <summary>
        /// Defaults are in the units the properties below display: kPa for dP, m3/h for Q and mm
        /// for the outlet diameter.
        /// </summary>
        protected double _dP = 1000;
        protected double _Q = 36;
        protected double _OutletDiameter = 100;
        /// <summary>
        /// Fraction of the year the pump runs. OnQLiveChange turns it into the hidden hour and day
        /// counts below.
        /// </summary>
        protected double _QLive = 1;
        protected double _hoursInDay = 24;
        protected double _daysInYear = 365;
        protected double _hoursInYear = 8760;
        /// <summary>
        /// Stored as a pair of localized text and enum integer, the form the combo box property
        /// reads and writes. The SwitchOffMethod getter casts Value back to the enum.
        /// </summary>
        protected KeyValuePair<string, int> _SwitchOffMethod = new KeyValuePair<string, int> (ESwitchOffMethod.soManual.ToLocalizedString (), (int)ESwitchOffMethod.soManual);
        /// <summary>
        /// 5 * 60 gives a default of 300 seconds, matching the single dictionary entry below.
        /// </summary>
        protected double _SwitchOffTime = 5 * 60;
        /// <summary>
        /// Maps flow (kg/s, per the column captions passed to the dictionary property) to
        /// switch-off time in seconds. It starts with one entry: 0 maps to 300.
        /// </summary>
        protected CloneableDictionary<double, double> _SwitchOffTimeDict = new CloneableDictionary<double, double>
        {
            { 0, 5*60 }
        };


        public override void initialize()
        {
            base.initialize();
            // These inherited properties are removed from this pump's property set.
            removeProperty("V");
            removeProperty("Hliquid");
            removeProperty("FillRate");


            // Hidden but marked as affecting the result. Any change rebuilds the drawn entity.
            CPoint3DProperty pLocation = new zennoren.Objects.Properties.CPoint3DProperty("Location", this, "_Location")
            {
                IsVisible = false,
                isAffectsTheResult = true,
                OnChange = _ => UpdateEntities()
            };
            addProperty(pLocation);


            // Hidden and rebuilds the entity on change, but unlike Location it is not marked as
            // affecting the result.
            CDoubleProperty pOrientation = new CDoubleProperty("Orientation", this, "_Orientation")
            {
                IsVisible = false,
                OnChange = _ => UpdateEntities()
            };
            addProperty(pOrientation);



            // Points the inherited model-file list at the "Other" subfolder. The folder comes from
            // ConfigBus, with the ParameterBus value passed as the second argument of that lookup.
            getProperty<CComboBoxFileListProperty>().Path =
                System.IO.Path.Combine (
                ConfigBus.getParameter<string> ("Library3DModelsFolder",
                    ParameterBus.getParameter<string> ("Library3DModelsFolder")),
                    "Other");


            // Each "iOrd += 10" yields the running total, so dP, Q, OutletDiameter and QLive get
            // display orders 10, 20, 30 and 40.
            int iOrd = 0;
            CDoubleProperty pdP = new CDoubleProperty("dP", this, "_dP")
            {
                DisplayName = zennoren.Properties.Resources.Overpressure,
                Category = "10_Calc",
                Format = "0", MeasureUnit = telrara.Properties.Resources.mukPa,
                MinValue = 10,
                Order = iOrd += 10,
                isAffectsTheResult = true,
                isInReport = true
            };
            addProperty(pdP);

            CDoubleProperty pQ = new CDoubleProperty("Q", this, "_Q")
            {
                DisplayName = zennoren.Properties.Resources.Productivity,
                Category = "10_Calc",
                Format = "0.#", MeasureUnit = telrara.Properties.Resources.muM3PerHour,
                MinValue = 0.1,
                Order = iOrd += 10,
                isAffectsTheResult = true,
                isInReport = true
            };
            addProperty(pQ);

            CDoubleProperty pOutletDiameter = new CDoubleProperty("OutletDiameter", this, "_OutletDiameter")
            {
                DisplayName = zennoren.Properties.Resources.OutletDiameter,
                Category = "10_Calc",
                Format = "0.###", MeasureUnit = telrara.Properties.Resources.muMM,
                MinValue = 12.5,
                Order = iOrd += 10,
                isAffectsTheResult = true,
                isInReport = true
            };
            addProperty(pOutletDiameter);

            // OnChangedByUser means OnQLiveChange runs only for user edits, not for values set
            // from code.
            CDoubleProperty pQLive = new CDoubleProperty("QLive", this, "_QLive")
            {
                DisplayName = zennoren.Properties.Resources.QLive,
                Category = "10_Calc",
                EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PIndustryValuePropertyEditor",
                isInReport = true,
                Format = "0.#####",
                MinValue = 1e-7,
                Order = iOrd += 10,
                OnChangedByUser = _ => OnQLiveChange(),
                isAffectsTheResult = true,
            };
            addProperty(pQLive);

            // These three hidden values are derived from QLive and are not meant to be edited
            // directly.
            CDoubleProperty pHoursInDay = new CDoubleProperty("HoursInDay", this, "_hoursInDay") { Format = "0.#####", IsVisible = false };
            addProperty(pHoursInDay);

            CDoubleProperty pDaysInYear = new CDoubleProperty("DaysInYear", this, "_daysInYear") { IsVisible = false };
            addProperty(pDaysInYear);

            CDoubleProperty pHoursInYear = new CDoubleProperty("HoursInYear", this, "_hoursInYear") { IsVisible = false };
            addProperty(pHoursInYear);

            CComboBoxProperty pSwitchOffMethod = new CComboBoxProperty("SwitchOffMethod", this, "_SwitchOffMethod")
            {
                DisplayName = zennoren.Properties.Resources.SwitchOffMethod,
                Category = "20_Calc",
                isAffectsTheResult = true,
                OnChange = obj =>
                {
                    // Reads the newly chosen enum from the combo box value.
                    var sel = (ESwitchOffMethod)(obj as CComboBoxProperty).getValue().Value;
                    // For fixed-time methods, the method's preset SwitchOffTime() is written into
                    // the SwitchOffTime property. Not-defined and by-expense leave the stored time
                    // untouched.
                    if (sel != ESwitchOffMethod.soNotDefined
                        && sel != ESwitchOffMethod.soByExpense)
                        getProperty(nameof(SwitchOffTime)).setValue(sel.SwitchOffTime());
                    // Runs after the time is written so read-only and visibility flags match the
                    // new method.
                    UpdatePropertiesCondition();
                }
            };

            // Only four methods are offered; soNotDefined is never listed.
            pSwitchOffMethod.Items.Add(ESwitchOffMethod.soManual.ToLocalizedString(),
                (int)ESwitchOffMethod.soManual);
            pSwitchOffMethod.Items.Add(ESwitchOffMethod.soAutomatic120.ToLocalizedString (),
                (int)ESwitchOffMethod.soAutomatic120);
            pSwitchOffMethod.Items.Add(ESwitchOffMethod.soAutomaticX.ToLocalizedString (),
                (int)ESwitchOffMethod.soAutomaticX);
            pSwitchOffMethod.Items.Add(ESwitchOffMethod.soByExpense.ToLocalizedString (),
                (int)ESwitchOffMethod.soByExpense);
            addProperty(pSwitchOffMethod);

            // Limited to 0–3600 s. It starts read-only, and UpdatePropertiesCondition makes it
            // editable only for soAutomaticX.
            CDoubleProperty pSwitchOffTime = new CDoubleProperty("SwitchOffTime", this, "_SwitchOffTime")
            {
                DisplayName = zennoren.Properties.Resources.SwitchOffTime,
                IsReadOnly = true,
                Category = "20_Calc",
                Format = "0.###", MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0, MaxValue = 3600,
                isAffectsTheResult = true,
                isInReport = true
            };
            addProperty(pSwitchOffTime);

            // Receives the current dictionary instance as its last argument. It stays hidden until
            // the by-expense method is chosen.
            CDictionaryDoublesProperty pSwitchOffTimeDict = 
                new telrara.Objects.CDictionaryDoublesProperty(
                    "SwitchOffTimeDict", this, "_SwitchOffTimeDict",
                    "Время отключения в зависимости от расхода", "Q, кг/с", "t, с", SwitchOffTimeDict)
                {
                    DisplayName = zennoren.Properties.Resources.SwitchOffTimeDict,
                    Category = "20_Calc",
                    MeasureUnit = telrara.Properties.Resources.muSeconds,
                    isAffectsTheResult = true,
                    IsVisible = false
                };
            addProperty(pSwitchOffTimeDict);
        }

        public override string getDefaultName()
        {
            return telrara.Properties.Resources.PumperLiquid;
        }

        public override string ImageName { get { return "PumperLiquid.png"; } }

        public Point3D Location
        {
            get { return _Location; }
            set { setPropertyValue("Location", value); }
        }

        public double Orientation
        {
            get { return _Orientation; }
            set { setPropertyValue("Orientation", value); }
        }

        /// <summary>
        /// Избыточное давление, кПа.
        /// </summary>
        public double dP { get => _dP; set => _dP = value; }


        /// <summary>
        /// Производительность насоса, м3/ч
        /// По умолчанию 36 м3/ч.
        /// </summary>
        public double Q { get => _Q; set => _Q = value; }


        /// <summary>
        /// Диаметр выхода из насоса d, мм
        /// </summary>
        public double OutletDiameter { get => _OutletDiameter; set => _OutletDiameter = value; }

        /// <summary>
        /// Adding a child may attach a pipeline, so the outlet diameter and flags are re-evaluated.
        /// </summary>
        protected override void afterAddChild(IObject child)
        {
            base.afterAddChild(child);
            UpdatePropertiesCondition();
        }

        public override void afterRemoveChild()
        {
            base.afterRemoveChild();
            // Removing a child may detach the last pipeline, which makes the outlet diameter
            // editable again.
            UpdatePropertiesCondition();
        }

        /// <summary>
        /// Коэффициент использования насоса
        /// </summary>
        public double QLive => _QLive;

        /// <summary>
        /// Example: QLive 0.5 gives 4380 h/year, and with 365 days that is 12 h/day. If days were
        /// 100, 4380 / 100 = 43.8 &gt; 24, so days become ceil(4380 / 24) = 183 and hours 4380 /
        /// 183 ≈ 23.93. The 365 * 24 here is fixed and does not use _daysInYear.
        /// </summary>
        protected void OnQLiveChange()
        {
            _hoursInYear = _QLive * 365 * 24;
            _hoursInDay = 0;
            // With zero or negative days, hours per day stays 0 instead of dividing by a
            // non-positive count.
            if (_daysInYear > 0)
            {
                _hoursInDay = _hoursInYear / _daysInYear;
                if (_hoursInDay > 24)
                {
                    _daysInYear = System.Math.Ceiling(_hoursInYear / 24);
                    _hoursInDay = _hoursInYear / _daysInYear;
                }
            }
        }

        /// <summary>
        /// метод определения времени отключения
        /// </summary>
        public ESwitchOffMethod SwitchOffMethod
        {
            get { return (ESwitchOffMethod)_SwitchOffMethod.Value; }
            // Rebuilds the pair so the combo box text matches the enum value.
            set { _SwitchOffMethod = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value); }
        }


        /// <summary>
        /// Время отключения
        /// </summary>
        public double SwitchOffTime => _SwitchOffTime;

        /// <summary>
        /// Словарь времен отключения в зависимости от расхода
        /// </summary>
        public CloneableDictionary<double, double> SwitchOffTimeDict => _SwitchOffTimeDict;



        /// <summary>
        /// Обновляет определённые свойства в зависимости от текущего состояния.
        /// </summary>
        /// <param name="bWithChilds"></param>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);

            IProperty pProp_OutletDiameter = getProperty("OutletDiameter");
            // Checked for null because the lookup is by name and may find nothing.
            if (pProp_OutletDiameter != null)
            {
                // With pipelines attached, the diameter is taken as their largest d and locked.
                // Example: pipes of 50 and 80 give 80. Without pipelines, the last stored value
                // stays and becomes editable.
                var aPipes = getChildsCast<IPipeline>();
                pProp_OutletDiameter.IsReadOnly = aPipes.Any();
                if (aPipes.Any())
                    _OutletDiameter = aPipes.Max(p => p.d);
            }

            // These lookups have no null check, so initialize must already have added both
            // properties.
            getProperty(nameof(SwitchOffTime)).IsReadOnly =
                !(SwitchOffMethod == ESwitchOffMethod.soAutomaticX);
            getProperty(nameof(SwitchOffTime)).IsVisible =
                !(SwitchOffMethod == ESwitchOffMethod.soByExpense);
            getProperty(nameof(SwitchOffTimeDict)).IsVisible =
                SwitchOffMethod == ESwitchOffMethod.soByExpense;

            // Notifies listeners only while change notification is enabled, so batch updates stay
            // quiet.
            if (IsChangeNotificationEnabled)
                telrara.Buses.MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
        }

        public override void GetRH(out double R, out double H)
        {
            // Returns fixed values of 1 regardless of the pump's properties.
            R = 1;
            H = 1;
        }

        /// <summary>
        /// The empty override means box bounds never write back into the pump's properties.
        /// </summary>
        protected override void UpdateGeomertyPropertyByBox(Point3D boxMin, Point3D boxMax)
        {
        }

        public override void UpdateEntities()
        {
            RecreateEntity();
        }

        /// <summary>
        /// The box is 1 × 2 × 1. CreateEntity shifts it by (-0.5, -1, 0), which centres it in X and
        /// Y over its origin with its base at z = 0.
        /// </summary>
        private const double entityBoxWidth = 1, entityBoxDepth = 2, entityBoxHeight = 1;

        private void RecreateEntity()
        {
            // Selection is captured before the old entity is cleared and reapplied to the new one.
            bool IsSelected = (_entity != null) && _entity.Selected;
            ClearEntity();
            CreateEntity();

            if (IsSelected)
                SetSelectedEntity(IsSelected);

            AddToScene();
        }

        private void CreateEntity()
        {
            double minZ = 0;

            // CreateOverride3DModel is only called when overriding is enabled. If it returns
            // false, the plain box is drawn instead.
            if (IsDrawOverride3DModel && CreateOverride3DModel())
            {
                // The block reference is named by this object's id.
                var blockRef = new BlockReference(getId());
                _entity = blockRef;
            }
            else
            {
                var entity = Mesh.CreateBox(entityBoxWidth, entityBoxDepth, entityBoxHeight);
                entity.Translate(-0.5, -1, 0);
                entity.LightWeight = true;
                entity.LineWeight = float.NaN;
                _entity = entity;
            }

            // Rotation about Z comes before translation, so the shape turns around its own origin.
            // Z is forced to minZ (0) and the location's Z is ignored.
            _entity.Rotate(_Orientation, Vector3D.AxisZ);
            _entity.Translate(_Location.X, _Location.Y, minZ);
            _entity.EntityData = this;
        }

        public override void SetSelectedEntity(bool selected)
        {
            // Does nothing until an entity exists.
            if (_entity == null) return;

            _entity.Selected = selected;
            // A disabled pump is hidden unless it is selected.
            _entity.Visible = selected || IsEnabled;
            base.SetSelectedEntity(selected);
        }

        /// <summary>
        /// Standard rates for breaches of 5, 12.5, 25 and 50 mm, plus the destruction rate.
        /// </summary>
        private const double StandardQrate_5 = 0.0043;
        private const double StandardQrate_12_5 = 0.00061;
        private const double StandardQrate_25 = 0.00051;
        private const double StandardQrate_50 = 0.0002;
        private const double StandardQrate_D = 0.0001;
        public override bool IsIncidentsQrateModified
        {
            get
            {
                // Compared against every depressurization child found by getChildsCast. A diameter
                // missing from the table counts as modified.
                var standards = new Dictionary<double, double>
                {
                    { 5.0, StandardQrate_5 },
                    { 12.5, StandardQrate_12_5 },
                    { 25.0, StandardQrate_25 },
                    { 50.0, StandardQrate_50 }
                };

                foreach (var inc in getChildsCast<CDepressurizationIncident>())
                {
                    if (!standards.TryGetValue(inc.d, out double iResult))
                        return true;

                    if (!CCommonFunctions.EqualsApproximately(inc.Qrate, iResult))
                        return true;
                }

                // Only a direct destruction child is checked. With no incidents at all, the result
                // is false.
                var destrInc = getDirectChildCast<CDestructionIncident>();
                if ((destrInc != null) && (!CCommonFunctions.EqualsApproximately(destrInc.Qrate, StandardQrate_D)))
                    return true;

                return false;
            }
        }


        public override void SetStandardEventsTree()
        {
            // Clearing comes first, so when the standard tree is off the pump ends up with no
            // incidents.
            this.ClearEventsTree();

            if (!IsUsingStandardEventsTree)
                return;

            Dictionary<double, double> aBreaches = new Dictionary<double, double>
            {
                {5, StandardQrate_5},
                {12.5, StandardQrate_12_5},
                {25, StandardQrate_25},
                {50, StandardQrate_50},
            };

            // Each incident is tied to the QLive property before UpdateQ.
            CDoubleProperty pPropObject_QLive = getProperty("QLive") as CDoubleProperty;

            // Entries are in ascending diameter, and the loop stops at the first breach not
            // smaller than the outlet. Example: outlet 25 mm gives 5 and 12.5; the default 100 mm
            // gives all four.
            foreach (var pair in aBreaches)
            {
                if (pair.Key >= _OutletDiameter)
                    break;

                // Created with this pump as parent. A null result is skipped.
                CDepressurizationIncident incident =
                    zennoren.Utils.CreateObject("CDepressurizationIncident", this, null) as CDepressurizationIncident;
                if (incident != null)
                {
                    incident.d = pair.Key;
                    incident.SetCorrespondingName();
                    incident.Qrate = pair.Value;
                    incident.PropertyOnWhichDepends = pPropObject_QLive;
                    incident.UpdateQ();
                    // Each configured incident is sent as an add-to-events-tree query.
                    CQuery query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                    query.setParameter("Incident", incident);
                    MessageBus.sendQuery(query);
                }
            }

            // The destruction incident is created whatever the outlet diameter.
            CDestructionIncident destructionIncident =
                zennoren.Utils.CreateObject("CDestructionIncident", this, null) as CDestructionIncident;
            if (destructionIncident != null)
            {
                destructionIncident.Qrate = StandardQrate_D;
                destructionIncident.PropertyOnWhichDepends = pPropObject_QLive;
                destructionIncident.UpdateQ();
                CQuery query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", destructionIncident);
                MessageBus.sendQuery(query);
            }
        }
    }
}
