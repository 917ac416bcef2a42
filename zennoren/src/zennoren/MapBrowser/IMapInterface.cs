/*
 * Reads latitude, longitude and z from a map address given as a Uri or a string. It also removes
 * page controls from a WebBrowser or supplies the script that does so.
 */
using System;
using CefSharp.Wpf;
using System.Windows.Controls;

namespace zennoren.MapBrowser
{
	public interface IMapInterface
	{
		bool ParseCoords(Uri uri, out double latitude, out double longitude, out double z);
		bool ParseCoords(string url, out double latitude, out double longitude, out double z);
		void RemoveControls(System.Windows.Controls.WebBrowser webBrowser);
		string GetRemovalControlsScript();
	}
}
