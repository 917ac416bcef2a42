/*
 * Creates a ring subzone (CSubZone) whose parent is always the model's first factory zone,
 * whatever object is selected. After creation the subzone takes its terrain and surface parameters
 * from its parent zone. The button tooltip explains that a boundary must exist first when the
 * instrument is disabled.
 */
using System.Linq;
using zennoren.Controls;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using telrara.Instruments;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using zennoren.BaseClasses.Zones;
using telrara.Objects;

namespace zennoren.Instruments
{
    /// <summary>
    /// Инструмент AddSubZoneInstrument - добавление к проекту кольцевой подзоны предприятия
    /// </summary>
    public class AddSubZoneInstrument : CZennoRenLoopCCWCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CSubZone");
            addComponentName("btnAddSubZone");
            addComponentName("mnuAddSubZone");

            // The tooltip key is resolved through resources when the tooltip opens, with the
            // hotkey shown in parentheses.
            setToolTip("AddSubZone");
            setCheckCursor(true);
        }

        /**
         * Установка зависимостей рассредоточенных в разных файлах компонентов пользовательского интерфейса
         */
        public override void linkWithControl(object control)
        {
            base.linkWithControl(control);

            // Задание кнопкам всплывающей подсказки
            if (control is ButtonBase)
            {
                ((System.Windows.Controls.Primitives.ButtonBase)_linkedButton).ToolTipOpening += OnLinkedButtonToolTipOpening;
            }
        }

        // Установка всплывающей подсказки при наведении указателя мыши на кнопку
        private void OnLinkedButtonToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The text is rebuilt on each opening, so it follows the current enabled state.
            string toolTip = telrara.Properties.Resources.ResourceManager.GetString(_toolTipText);
            if (_isEnabled)
            {
                if (!string.IsNullOrWhiteSpace(_hotKeyToolTip))
                {
                    toolTip = string.Concat(toolTip, " (",_hotKeyToolTip,")");
                }
            }
            else
            {
                toolTip += "\n―――";
                // Disabled state gets a hint to define the object's boundary first.
                toolTip += "\nСначала необходимо указать границу объекта";
            }

            ((System.Windows.Controls.Primitives.ButtonBase)_linkedButton).ToolTip = toolTip;
        }

        // Действия после создания объекта
        protected override void afterObjectCreate(IObject obj)
        {
            // Задание местности зоны (как в родительской зоне)
            base.afterObjectCreate(obj);
            // Terrain settings are copied only when both the parent and the new object are
            // industrial zones; otherwise the new zone keeps its defaults.
            var parent = obj.getParent() as IIndustrialZone;
            if (parent != null)
            {
                if (obj is IIndustrialZone zone)
                {
                    zone.ClutterClass = parent.ClutterClass;
                    zone.GroundType = parent.GroundType;
                    zone.FlowingRate = parent.FlowingRate;

                    // The three Pan parameters are copied together with the clutter class, ground
                    // type and flowing rate, so the subzone starts with the same surface values as
                    // its parent.
                    zone.PanC = parent.PanC;
                    zone.PanLambda = parent.PanLambda;
                    zone.PanRo = parent.PanRo;
                }
            }
        }

        public override bool isCreatable()
        {
            return true;
        }

        /// <summary>
        /// The selected object is ignored; the parent always comes from findParent.
        /// </summary>
        protected override IObject castToParent(IObject obj)
        {
            // Родителем является главная зона
            return findParent();
        }

        protected override IObject findParent()
        {
            // The first factory zone in the model is used as the parent.
            return _model.getFirstObject<IFactoryZone>();
        }
    }
}
