/*
 * Base for Eyeshot control instruments with an on/off state kept in ConfigBus under
 * _parameterName, with _IsChecked as the fallback. A click copies the button's Pushed value into
 * IsChecked before select runs.
 */
using telrara.Buses;
using System;

namespace zennoren.Instruments.EyeshotControlInstruments
{
    public abstract class CEyeshotToggleInstrument : CEyeshotControlInstrument
    {
		protected bool _IsChecked = false;

		/// <summary>
		/// Empty until setParameterName is called; every read and write of IsChecked uses this key.
		/// </summary>
		protected string _parameterName = String.Empty;

		protected override void LinkedButtonClick(object sender, EventArgs e)
		{
			IsChecked = _button.Pushed;
			select();
		}

		public virtual void setParameterName(string paramName)
		{
			_parameterName = paramName;
		}

		public override void UpdateState()
		{
			base.UpdateState();
			// Reading and then setting writes the stored value back and syncs the button's Pushed
			// state with it.
			IsChecked = ConfigBus.getParameter(_parameterName, _IsChecked);
		}

		public bool IsChecked
		{
			get
			{
				return ConfigBus.getParameter(_parameterName, _IsChecked);
			}
			set
			{
				_IsChecked = value;
				ConfigBus.setParameter(_parameterName, _IsChecked);
				if (_button != null)
					_button.Pushed = value;
			}
		}
	}
}
