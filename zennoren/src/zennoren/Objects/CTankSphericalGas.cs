/*
 * Models a spherical gas tank on top of the gas tank base. When no override model is drawn, it
 * owns a Block holding a sphere and eight support cylinders, shown through a BlockReference with
 * the same id. The block is created in CreateEntity, added to the model in AddToScene ahead of the
 * base, and disposed in ClearEntity and Destroy. UpdateEntities rebuilds everything while keeping
 * the selection.
 */
using telrara.Objects;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Windows;

namespace zennoren.Objects
{
    class CTankSphericalGas : CTankGas
    {
        /// <summary>
        /// Holds the sphere and the pillars; it stays null when the override model is drawn.
        /// </summary>
        Block _block;

        public CTankSphericalGas()
        {
            _V = 600;
            _D = 10.5;
            _Hliquid = 10;
        }

        override public string getDefaultName()
        {
            return Properties.Resources.TankSpherical;
        }

        override public void initialize()
        {
            base.initialize();

            IProperty prop = getProperty("D");
            if (prop != null)
                prop.setOnChangedByUser((_) =>
                {
                    OnGeometryChange(); telrara.Buses.MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE, null); if (_D < _Hliquid) { Hliquid = _D; telrara.Buses.MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this); }
                });

            // Removes any file filter, so the override list is not restricted to a cylinder type.
            if (getProperty("Override3DModel") is CComboBoxFileListProperty p3dm)
                p3dm.SpecificFilter = null;

            UpdatePropertiesCondition();
        }

        override public void Destroy()
        {
            base.Destroy();

            _block?.DisposeAndRemove();
            _block = null;

            _entity?.DisposeAndRemove();
            _entity = null;

            _block_3DModel?.DisposeAndRemove();
            _block_3DModel = null;
        }

        override public void GetRH(out double R, out double H)
        {
            R = _D / 2;
            // For a sphere the height equals the diameter; D = 10.5 gives R = 5.25 and H = 10.5.
            H = _D;
        }

        override public string ImageName => "TankSpherical.png";

        void RecreateEntity()
        {
            bool selected = _entity != null && _entity.Selected;
            ClearEntity();
            CreateEntity();
            if (selected)
                SetSelectedEntity(selected);
            AddToScene();
        }

        public override void ClearEntity()
        {
            // The block's entities are disposed first, then the block itself.
            _block?.Entities.ForEach(e => { e.DisposeAndRemove(); });
            _block?.DisposeAndRemove();
            _block = null;

            base.ClearEntity();
        }

        void CreateEntity()
        {
            if (IsDrawOverride3DModel && CreateOverride3DModel())
            {
                _entity = new BlockReference(getId());
                // The override model is placed by location only; orientation is not applied here.
                _entity.Translate(_Location.X, _Location.Y, 0);
                _entity.EntityData = this;
            }
            else
            {
                System.Drawing.Color col = Color;
                _block = new Block(getId());

                Mesh tank_main = Mesh.CreateSphere(_D / 2, 16, 16, Mesh.natureType.RichSmooth);
                // Raising the sphere by D/2 puts its bottom at z = 0. Each mesh is moved to
                // _Location inside the block, so the reference created below stays at the origin.
                tank_main.Translate(0, 0, _D / 2);
                tank_main.LightWeight = true;
                tank_main.LineWeight = float.NaN;
                tank_main.ColorMethod = colorMethodType.byLayer;
                tank_main.Color = col;
                tank_main.EntityData = this;
                tank_main.Translate(_Location.X, _Location.Y, 0);
                _block.Entities.Add(tank_main);

                const double numValveCyl = 8;
                // Each pillar has radius D/20 and height D/2, is pushed out 0.8·D/2 along X, and
                // is then turned about Z by i·45°. With D = 10.5 this gives radius 0.525, height
                // 5.25 and ring radius 4.2.
                for (int i = 0; i < numValveCyl; i++)
                {
                    Mesh supportPillarOne = Mesh.CreateCylinder(_D / (2 * 10), _D / 2, 12);
                    supportPillarOne.Translate(0.8 * _D / 2, 0, 0);
                    supportPillarOne.Rotate((2 * Math.PI / numValveCyl) * i, Vector3D.AxisZ);

                    supportPillarOne.LightWeight = true;
                    supportPillarOne.LineWeight = float.NaN;
                    supportPillarOne.ColorMethod = colorMethodType.byLayer;
                    supportPillarOne.Color = col;
                    supportPillarOne.EntityData = this;
                    supportPillarOne.Translate(_Location.X, _Location.Y, 0);
                    _block.Entities.Add(supportPillarOne);
                }

                _entity = new BlockReference(getId()) { EntityData = this };
            }
        }

        public override void UpdateEntities()
        {
            RecreateEntity();
            (_parent as zennoren.BaseClasses.Apparates.IFlexibleConnection)?.UpdateEntities();
            UpdateVisible();
        }

        protected override void AddToScene()
        {
            // The block is added before the base adds the reference that names it by id.
            _block?.AddToModel();
            base.AddToScene();
        }

        public override void SetSelectedEntity(bool selected)
        {
            if (_entity == null)
                return;

            _entity.Selected = selected;
            // Unlike the cistern, there is no underground case: the tank is visible when selected
            // or enabled.
            _entity.Visible = selected || IsEnabled;

            base.SetSelectedEntity(selected);
        }
    }
}
