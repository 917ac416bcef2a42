/*
 * Named substance with an alias and a description, and a way to clear its used-property flags.
 */
using telrara.Objects;

namespace zennoren.Objects
{
  public interface ISubstance : IObject
  { 
    string SubstanceName { get; set; }
    string Alias { get; set; }
    string Description { get; set; }
		void ClearUsedPropertiesFlag();
	}
}
