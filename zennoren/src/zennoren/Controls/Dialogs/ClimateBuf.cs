/*
 * Plain IClimate implementation whose auto-properties only hold values (region, city, T, Tmean,
 * Ro, wind percentages by direction, wind velocity, windless percent), with no logic or checks of
 * its own.
 */
using System.Collections.Generic;
using zennoren.BaseClasses;

namespace zennoren.Controls.Dialogs
{
	internal class ClimateBuf : IClimate
	{
		public string Region { get; set; }

		public string City { get; set; }

		public double T { get; set; }

		public double Tmean { get; set; }

		public double Ro { get; set; }

		public Dictionary<EWindDirection, int> WindPercent { get; set; }

		public double WindVelocity { get; set; }

		public int WindlessPercent { get; set; }
	}
}
