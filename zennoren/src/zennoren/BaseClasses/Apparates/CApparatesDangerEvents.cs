/*
 * Type that holds, for each IObjectWithSubstance, a list of incidents, each paired with its own
 * list of IDangerEvent items; the class adds no members.
 */
using telrara;
using telrara.Buses;
using telrara.Objects;
using Microsoft.Win32;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Objects;
using System.Collections.Generic;

namespace zennoren.BaseClasses.Apparates
{
  public class CApparatesDangerEvents: List<(IObjectWithSubstance,
    List<
      (
        IIncident,       // факел
        List<IDangerEvent> // все события с дозы на аппарат
      )
    >)>
  {
  }
}
