/*
 * Base for Eyeshot control instruments whose linked button click just calls select, keeping no
 * checked state.
 */
using System;
using devDept.Eyeshot.Entities;
using System.Windows.Controls;
using devDept.Eyeshot;
using System.Windows;

namespace zennoren.Instruments.EyeshotControlInstruments
{
    public abstract class CEyeshotPushInstrument : CEyeshotControlInstrument
    {
		protected override void LinkedButtonClick(object sender, EventArgs e)
		{
			select();
		}
	}
}
