/*
 * Three building system options; values follow declaration order from zero.
 */
namespace zennoren.BaseClasses.Zones
{
	public enum BuildingSystemOptions
	{
	  BuildingOtherIncidents, 
	  BuildingEquippedWithSystem, 
	  BuildingSystemEfficiency
	}
}
