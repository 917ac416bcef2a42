/*
 * Fixed-roof gas tank with a height property, drawn in the scene as a cylinder of radius D/2 and
 * height H. A manual edit of H runs the geometry change handling and redraws the scene.
 * UpdateEntities rebuilds the entity from scratch, keeps its selection, adds it to the scene and
 * asks a flexible-connection parent to refresh as well. Destroy disposes both the entity and the
 * block 3D model and clears their references.
 */
using telrara.Objects;
using telrara.Buses;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.Properties;
namespace zennoren.Objects
{
    /// <summary>
    /// Резервуар с крышей (распространение жидкого продукта)
    /// </summary>
    class CTankFixedCoverGas : CTankGas, ITankFixedCover
    {
        public CTankFixedCoverGas()
            : base()
        {
            _V = 1000; // нижняя граница подходит под вертикальный резервуар
            _H = 12;
            _D = 10.5; // Согласно поэтажному плану заданы размеры резервуара со всем оборудованием: примерно 18,5х10,5х12,0 - примем диаметр 10,5
        }

        public override string getDefaultName()
        {
            return Resources.TankFixedCover;
        }

        public override void initialize()
        {
            base.initialize();

            (this.getProperty("D") as telrara.Objects.ILimitedProperty).MinValue = 0.2;

            #region Высота
            {
                // H is limited to 0.2..30, the same lower bound given to D above, and starts at 12
                // from the constructor.
                CDoubleProperty prop = new CDoubleProperty("H", this, "_H")
                {
                    DisplayName = Resources.Height,
                    Category = "10_Calc",
                    isInReport = true,
                    Format = "0.##",
                    MeasureUnit = telrara.Properties.Resources.muMeter,
                    MinValue = 0.2,
                    MaxValue = 30,
                    isAffectsTheResult = true,
                    OnChangedByUser = _ =>
                    {
                        OnGeometryChange();
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.RedrawScene);
                    }
                };
                addProperty(prop);
            }
            #endregion

            UpdatePropertiesCondition();
        }


        public override void Destroy()
        {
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
            // R is half the diameter; with the defaults D = 10.5 and H = 12, this gives R = 5.25
            // and H = 12.
            R = D * 0.5;
            H = _H;
        }

        public override string ImageName
        {
            get { return "TankFixedCover.png"; }
        }

        protected double _H;
        /// <summary>
        /// Высота
        /// </summary>
        public double H
        {
            get { return _H; }
            set { _H = value; }
        }


        private void RecreateEntity()
        {
            // Selection is read before ClearEntity discards the old entity and is reapplied to the
            // new one, so a rebuild keeps the user's selection.
            bool sel = _entity != null && _entity.Selected;
            ClearEntity();
            CreateEntity();
            if (sel)
                SetSelectedEntity(sel);
            AddToScene();
        }

        private void CreateEntity()
        {
            // 3D 
            if(IsDrawOverride3DModel)
            {
                // When an override model is drawn and CreateOverride3DModel succeeds, the entity
                // is a block reference named by this object's id; otherwise a 30-segment cylinder
                // mesh is built.
                if(CreateOverride3DModel())
                {
                    _entity = new devDept.Eyeshot.Entities.BlockReference(getId());
                }
                else
                {
                    _entity = devDept.Eyeshot.Entities.Mesh.CreateCylinder(D * 0.5, H, 30);
                    (_entity as devDept.Eyeshot.Entities.Mesh).LightWeight = true;
                    _entity.LineWeight = float.NaN;
                }
            }
            else
            {

                _entity = devDept.Eyeshot.Entities.Mesh.CreateCylinder(D * 0.5, H, 30);
                (_entity as devDept.Eyeshot.Entities.Mesh).LightWeight = true;
                _entity.LineWeight = float.NaN;
            }
            // Only the X and Y of the location are applied, so the cylinder base stays at z = 0.
            _entity.Translate(_Location.X, _Location.Y, 0);
            // Links the scene entity back to this tank so the entity can be mapped to its object.
            _entity.EntityData = this;
        }


        public override void UpdateEntities()
        {
            RecreateEntity();
            // The parent is refreshed only after this tank's own entity has been rebuilt.
            IFlexibleConnection fcparent = _parent as IFlexibleConnection;
            if (fcparent != null)
            {
                fcparent.UpdateEntities();
            }
            UpdateVisible();
        }

        public override void SetSelectedEntity(bool selected)
        {
            if (_entity == null)
                return;
            _entity.Selected = selected;
            // A disabled tank stays visible only while it is selected.
            _entity.Visible = selected || IsEnabled;
            base.SetSelectedEntity(selected);
        }

    }
}
