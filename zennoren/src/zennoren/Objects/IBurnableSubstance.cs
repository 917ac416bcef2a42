using System.Collections.Generic;
using telrara.Objects;
using zennoren.Objects;
using devDept.Graphics;
using devDept.Eyeshot;

namespace zennoren.Objects
{
  public interface IBurnableSubstance : ISubstance
  {
    /// <summary>
    /// Shared substance fields and the method used to compute Ef.
    /// </summary>
    double H { get; set; }
		double psi {get;set;}
		ECalcEfMethod CalcEfMethod {get;set;}
		/// <summary> проверяет правильность всех неиспользованных свойств, если правильность найдена - true иначе false</summary>
		bool CheckProperties(ref List<string> checkLst);
    /// <summary>
    /// Overwrites the substance properties with their default values.
    /// </summary>
    void SetDefaultSubstanceProperties();
  }
}
