/*
 * Report settings kept as a config option group; the constructor calls Load after the property
 * initializers have set the defaults listed here. Integer and boolean properties hold the stored
 * state. Properties marked NotSerializingConfigProperty are views over them, such as boolean pairs
 * over ReportOption and ReportGroupingOption and an enum view of the wind direction.
 */
using zennoren.BaseClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zennoren.BaseClasses.ConfigBusBuffers
{
  public class ReportOptions: OptionsGroup
  {
    public ReportOptions() => Load();

    public int ReportOption
    {
      get;
      set;
    } = 0;

    /// <summary>
    /// Only the values 0 and 1 select short or full; any other stored value makes both views read
    /// false. Grouping follows the same rule.
    /// </summary>
    [NotSerializingConfigProperty]
    public bool IsReportShort
    {
      get => ReportOption == 0;
      set { if (value) ReportOption = 0; }
    }

    [NotSerializingConfigProperty]
    public bool IsReportFull
    {
      get => ReportOption == 1;
      set { if (value) ReportOption = 1; }
    }


    ///Дополнительные рисунки и графики по аварии
    public bool IsIncludeIncidentScreenshots
    {
      get;
      set;
    }= true;

    public bool IsIncludeCalcTaskCharts
    {
      get;
      set;
    } = true;

    public bool IsIncludeCalcTaskScreenshots
    {
      get;
      set;
    } = true;

    ///Дополнительные рисунки по опасному фактору
    [NotSerializingConfigProperty]
    public IEnumerable<KeyValuePair<EWindDirection, string>> WindDirections
    {
      // Built fresh on each read, in WindDirectionsOrdered order, with short localized names; it
      // is not stored.
      get => EWindDirectionExtensions.WindDirectionsOrdered.Select(x=> new KeyValuePair<EWindDirection, string>(x, x.ToLocalizedShort()));
    }

    /// <summary>
    /// Stored as the integer value of EWindDirection; the default 135 is cast as it is, so
    /// WindDirection has a named value only if a member equals it.
    /// </summary>
    public int WindDirectionForLiquidFire
    {
      get;
      set;
    } = 135;

    [NotSerializingConfigProperty]
    public EWindDirection WindDirection
    {
      get => (EWindDirection)WindDirectionForLiquidFire;
      set => WindDirectionForLiquidFire = (int)value;
    }

    public bool IsIncludeDangerCharts
    {
      get;
      set;
    } = true;

    public bool IsIncludeDangerScreenshots
    {
      get;
      set;
    } = true;

    ///Дополнительные рисунки и графики по риску
    public bool IsIncludeEveryApparateRiskScreenshots
    {
      get;
      set;
    } = true;

    /// <summary>
    /// Настройка группировки данных в расчётном листе
    /// </summary>
    public int ReportGroupingOption
    {
      get;
      set;
    } = 0;



    [NotSerializingConfigProperty]
    public bool IsReportGroupingByMethodic
    {
      get => ReportGroupingOption == 0;
      set { if (value) ReportGroupingOption = 0; }
    }

    [NotSerializingConfigProperty]
    public bool IsReportGroupingByApparates
    {
      get => ReportGroupingOption == 1;
      set { if (value) ReportGroupingOption = 1; }
    }

    public bool IsReportScreenShot2D
    {
      get;
      set;
    } = false;

    /// <summary>
    /// Inverse of IsReportScreenShot2D; unlike the other pairs, setting false here sets 2D to true.
    /// </summary>
    [NotSerializingConfigProperty]
    public bool IsReportScreenShot3D
    {
      get => !IsReportScreenShot2D;
      set { IsReportScreenShot2D = !value; }
    }
    public bool IsDetailedParametricResults
    {
      get;
      set;
    } = true;

    public bool IsIncludePolylineResultsCharts
    {
      get;
      set;
    } = true;

    ///Титульный лист
    public string ReportOrganizationName
    {
      get;
      set;
    } = "/наименование организации-исполнителя/";

    public string ReportApprovePost
    {
      get;
      set;
    } = "/должность/";

    public string ReportApproveName
    {
      get;
      set;
    } = "И.О. Фамилия";

    public string ReportAuthorPost
    {
      get;
      set;
    } = "/должность/";

    public string ReportAuthorName
    {
      get;
      set;
    } = "И.О. Фамилия";

    /// <summary>
    /// The year comes from DateTime.Today when each instance is created, before Load runs.
    /// </summary>
    public string ReportCity
    {
      get;
      set;
    } = $"/Город/, {DateTime.Today:yyyy}";
  }
}
