/*
 * Represents one map bitmap layer kept under a CMapTerritoryManager, with a hidden Order and a
 * visibility switch. Order sets the layer's Z offset through GetTranslateZ. When notifications are
 * on, an Order change reruns UpdateEntities on the main thread, and an IsEnabled change toggles
 * the picture entity and asks the viewport to recreate all entities. Cloning copies the bitmap and
 * resets Order to -1, the value the manager treats as unassigned.
 */
using System.Drawing.Imaging;
using System.IO;
using telrara.Buses;
using telrara.Common;
using telrara.Helpers;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.Maps;
using zennoren.Properties;

namespace zennoren.Objects
{
    public class CMapTerritory : CMapBitmap, IMapTerritory
    {
        /// <summary>
        /// -1 means not yet placed; CMapTerritoryManager.afterAddChild replaces it with one more
        /// than the highest order among its children.
        /// </summary>
        protected int _order = -1;
        private bool _IsEnabled = true;
        public string ImageName => "globus.png";

        public override void initialize()
        {
            base.initialize();
            CIntProperty property = new CIntProperty("Order", this, nameof(_order))
            {
                Category = nameof(Order),
                DisplayName = nameof(Order),
                IsVisible = false,
                OnChange = _ =>
                {
                    // RunInMainThreadWait blocks the caller until UpdateEntities has run on the
                    // main thread.
                    if (IsChangeNotificationEnabled)
                        ThreadHelper.RunInMainThreadWait(() => { UpdateEntities(); });
                }
            };
            addProperty(property);
            CBoolProperty property1 = new CBoolProperty(nameof(IsEnabled), this, nameof(_IsEnabled))
            {
                DisplayName = Resources.IsVisible,
                Category = "View",
                OnChange = _ =>
                {
                    if (!IsChangeNotificationEnabled || this._picture_entity == null)
                        return;
                    ConfigBus.getParameter<bool>("MapVisible", true);
                    _picture_entity.Visible = _IsEnabled;
                    telrara.Buses.MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES);
                }
            };
            addProperty(property1);
        }

        public int Order
        {
            get => _order;
            set
            {
                setPropertyValue(nameof(Order), value);
                _order = value;
            }
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            set
            {
                setPropertyValue(nameof(IsEnabled), value);
                telrara.Buses.MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
            }
        }

        public override object cloneSelf()
        {
            IMapInterface clone = base.cloneSelf() as IMapInterface;
            IObject obj = clone as IObject;
            // Notifications stay off while the clone's Order, parent and bitmap are reset, so
            // those changes trigger no entity updates; they are switched back on before returning.
            obj.IsChangeNotificationEnabled = false;
            obj.setPropertyValue("Order", -1);
            // The clone is detached and re-attached to this object's parent.
            getParent().removeChild(obj);
            obj.setParent(getParent());
            if (_MapBitmap != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // Saving to PNG, reloading, and then copying the loaded Bitmap gives the clone
                    // its own image. A Bitmap read from a stream depends on that stream, and the
                    // copy removes that tie before the stream is disposed.
                    _MapBitmap.Save(stream, ImageFormat.Png);
                    stream.Seek(0, SeekOrigin.Begin);
                    using (var source = new System.Drawing.Bitmap(stream))
                        obj.setPropertyValue("MapBitmap", new System.Drawing.Bitmap(source));
                }
            }
            obj.IsChangeNotificationEnabled = true;
            return clone;
        }

        public override void Destroy()
        {
            ClearEntity();
            base.Destroy();
        }

        public override string getDefaultName()
        {
            return Resources.MapSubstrate;
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override IObject castToParent(IObject obj)
        {
            if (obj == null)
                return null;
            return obj.getObject<CMapTerritoryManager>();
        }

        public override void SetSelectedEntity(bool selected)
        {
            if (_picture_entity == null) return;
            // Alpha 127 makes the blue tint half transparent.
            _picture_entity.Color = System.Drawing.Color.FromArgb(127, System.Drawing.Color.Blue);
            _picture_entity.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
            _picture_entity.DrawEdge = selected;
            var mapVisible = ConfigBus.getParameter<bool>("MapVisible", true);
            // A selected layer is always shown; otherwise it needs both the MapVisible setting and
            // IsEnabled.
            _picture_entity.Visible = selected || (mapVisible && _IsEnabled);
        }

        /// <summary>
        /// Z grows with order: order 0 gives the base offset, order 2 gives three times it, and the
        /// unassigned -1 gives 0.
        /// </summary>
        public override double GetTranslateZ() => (_order + 1) * base.GetTranslateZ();
    }
}
