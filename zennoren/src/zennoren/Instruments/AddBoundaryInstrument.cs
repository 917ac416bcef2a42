/*
 * Creates a CBoundary object and always places it under the first IFactoryZone in the model,
 * whatever object is current. After creation, when the new object is an IIndustrialZone whose
 * parent is also an IIndustrialZone, it copies six of the parent's parameters into it. When linked
 * to a button, it rebuilds the button's tooltip each time the tooltip opens. The tooltip shows the
 * resource text plus the hotkey when the tool is enabled, or a separator and a warning when it is
 * disabled.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using telrara.Buses;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Zones;
using BView = zennoren.Properties.Resources;

namespace zennoren.Instruments
{
	/// <summary>Добавить границу предприятия.</summary>
	public class AddBoundaryInstrument : CZennoRenLoopCCWCreateObjectInstrument
	{
		/// <summary>
		/// Calls base.initialize first, then registers the created class name, the two component
		/// names and the tooltip resource key.
		/// </summary>
		public override void initialize()
		{
			base.initialize();

			addClassName("CBoundary");
			addComponentName("btnAddBoundary");
			addComponentName("mnuAddBoundary");
			setToolTip("AddBoundary");
			
			setCheckCursor(true);
		}    


		#region Обработка событий

		/// <summary>
		/// Линкование инструмента с кнопкой
		/// </summary>
		public override void linkWithControl(object control)
		{
			base.linkWithControl(control);

			if (control is ButtonBase linkedButton)
			{
				((System.Windows.Controls.Primitives.ButtonBase)_linkedButton).ToolTipOpening += OnLinkedButtonToolTipOpening;
			}
		}

		private void OnLinkedButtonToolTipOpening(object sender, ToolTipEventArgs e)
		{
			// _toolTipText is looked up as a resource key each time the tooltip opens, so the text
			// follows the current enabled state.
			string szToolTip = BView.ResourceManager.GetString(_toolTipText);
			if (_isEnabled)
			{
				if (!string.IsNullOrWhiteSpace(_hotKeyToolTip))
				{
					// Example: with text "Add boundary" and hotkey "Ctrl+B" the tooltip becomes
					// "Add boundary (Ctrl+B)"; a blank or whitespace hotkey adds nothing.
					szToolTip += $" ({_hotKeyToolTip})";
				} 
			}
			else
			{
				// When the tool is disabled, a line break and a separator line are appended,
				// followed directly by the warning text with no further break.
				szToolTip += "\n―――";
				szToolTip += BView.Warn_PleaseCreateBoundaryFirst;
			}
			
			((System.Windows.Controls.Primitives.ButtonBase)_linkedButton).ToolTip = szToolTip;
		}
		#endregion
		#region переопределение методов базового класса
		/// <summary>
		/// После создания объекта 
		/// </summary>
		protected override void afterObjectCreate(IObject obj)
		{
			base.afterObjectCreate(obj);

			if(obj.getParent() is IIndustrialZone parent)
			{ // если границу добавляем в зону, то копируем параметры зоны во вновь созданную границу
				// If the new object is not an IIndustrialZone, nothing is copied even when the
				// parent is one.
				if(obj is IIndustrialZone zone)
				{
					zone.ClutterClass = parent.ClutterClass;
					zone.GroundType = parent.GroundType;
					zone.FlowingRate = parent.FlowingRate;
					zone.PanC = parent.PanC;
					zone.PanLambda = parent.PanLambda;
					zone.PanRo = parent.PanRo;
				}
			}
		}

		/// <summary>Всегда чертим только границу.</summary>
		public override bool isCreatable() => true;

		/// <summary>пусть зона предприятия всегда будет родителем</summary>
		protected override IObject castToParent(IObject obj) => findParent();

		/// <summary>пусть зона предприятия всегда будет родителем</summary>
		protected override IObject findParent() => _model.getFirstObject<IFactoryZone>();


		#endregion
	}
}
