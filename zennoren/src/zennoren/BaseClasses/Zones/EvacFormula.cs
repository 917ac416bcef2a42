/*
 * Chooses one of two evacuation formulas; Formula6 is the zero default.
 */
namespace zennoren.BaseClasses.Zones
{
	public enum EvacFormula
	{
	  Formula6, Formula78
	}
}
