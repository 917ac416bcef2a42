using System.Collections.Generic;
using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Objects;
using zennoren.BaseClasses.Zones;

namespace zennoren.BaseClasses.People
{
  /// <summary> менеджер групп людей </summary>
  public interface IPeopleManager : ICalculatingObject, IReportingObject, IChartObject, IManager, IDeactivatableObject
  {
    /// <summary> индивидуальный риск для персонала от выбранных событий </summary>
    double PersonalRiskInIndustrialZone { get; }
    /// <summary> индивидуальный риск для населения от выбранных событий </summary>
    double PersonalRiskInCivilianZone { get; }
		/// <summary> социальный риск </summary>
		double SocialRisk {get;}
		/// <summary> F-N диаграмма </summary>
		Dictionary<int, double> FN {get;}
	}
}
