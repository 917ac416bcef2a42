/*
 * Extends the flowing-incident contract with one settable value, d, for depressurization
 * incidents.
 */
using zennoren.Objects;

namespace zennoren.BaseClasses.Incidents
{
	public interface IDepressurizationIncident : IFlowingIncident
	{ 
	  /// <summary> диаметр дроссельного отверстия</summary>
    double d { get; set; }		
	}
	
}
