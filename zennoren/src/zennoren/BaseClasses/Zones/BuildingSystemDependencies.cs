/*
 * Four building-system dependency options, each ending in _FromSps; Soue_FromSps is zero.
 */
namespace zennoren.BaseClasses.Zones
{
	public enum BuildingSystemDependencies
	{
		  Soue_FromSps,
		  PdzSoue_FromSps,
		  AupSoue_FromSps,
		  All_FromSps
	}
}
