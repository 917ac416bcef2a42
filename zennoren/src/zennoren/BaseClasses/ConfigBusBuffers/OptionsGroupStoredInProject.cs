/*
 * Buffers project-level options for editing: the constructor copies values from the model's first
 * IFactory, the setters change only this object, and Save writes the values back. Five calculation
 * settings are written back by reflection only when they changed; they are also pushed to
 * ConfigBus and announced with a single GLOBAL_APP_OPTIONS_UPDATED message. Report fields are
 * assigned to the factory every time. Paired boolean properties present one stored value as
 * mutually exclusive choices. Among these properties, only ReportImagesResolution raises
 * PropertyChanged.
 */
using telrara;
using telrara.Buses;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses.Incidents;
using zennoren.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace zennoren.BaseClasses.ConfigBusBuffers
{
  public class OptionsGroupStoredInProject: INotifyPropertyChanged
  {
    /// <summary>
    /// Property initializers run before this body, so factory values override them; without a model
    /// or factory, IsAutoUpdateEventsTree and IsLinearPipelineIncidents stay true and
    /// ReportImagesResolution stays 0, because its setter never runs.
    /// </summary>
    public OptionsGroupStoredInProject()
    {
            // === БЕЗОПАСНАЯ ИНИЦИАЛИЗАЦИЯ: заполняем поля из IFactory (если он есть в модели) ===
            IModel model = ParameterBus.getParameter<IModel>("Model");
            IFactory factory = model?.getFirstObject<IFactory>();
            if (factory != null)
            {
                IsAutoUpdateEventsTree = factory.IsAutoUpdateEventsTree;
                IsLinearPipelineIncidents = factory.IsLinearPipelineIncidents;
                IsCloudFormationIfVaporLighterThanAir = factory.IsCloudFormationIfVaporLighterThanAir;
                IsUseSpecificsOfAmmonia = factory.IsUseSpecificsOfAmmonia;
                ExternalIncidentCalcRule = factory.ExternalIncidentCalcRule;

                FactoryName = factory.Name;
                FactoryAddress = factory.Address;
                ReportCoordinatorPost = factory.ReportCoordinatorPost;
                ReportCoordinatorName = factory.ReportCoordinatorName;
                ReasonForCalculation = factory.ReasonForCalculation;
                ReportImagesAspectRatio = factory.ReportImagesAspectRatio;
                // Goes through the setter, so a factory value below 0.1 becomes 0.1 here.
                ReportImagesResolution = factory.ReportImagesResolution;
                ReportIsIncludeGraphics = factory.ReportIsIncludeGraphics;
                ReportIsIncludeDocsOfFirefightingSystems = factory.ReportIsIncludeDocsOfFirefightingSystems;
                ReportIsIncludeDocsOfSoftware = factory.ReportIsIncludeDocsOfSoftware;
            }
            // === КОНЕЦ ===
        }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string name = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    //Строить дерево событий автоматически 
    public bool IsAutoUpdateEventsTree
    {
      get;
      set;
    } = true;

    ///Количество точек места разлива жидкого топлива
    public bool IsLinearPipelineIncidents
    {
      get;
      set;
    } = true;

    /// <summary>
    /// Mirror of IsLinearPipelineIncidents: setting true makes linear false, and setting false does
    /// nothing, so unchecking one option never flips the stored value; only checking the other one
    /// does.
    /// </summary>
    public bool IsPointedPipelineIncidents
    {
      get => !IsLinearPipelineIncidents;
      set { if (value) IsLinearPipelineIncidents = !value; }
    }

    ///Учитывать тяжелый и легкий газ для расчета облака ТВС
    public bool IsCloudFormationIfVaporLighterThanAir
    {
      get;
      set;
    }

    /// <summary>
    /// Same pattern: true clears IsCloudFormationIfVaporLighterThanAir, and false is ignored.
    /// </summary>
    public bool IsCloudFormationOnlyIfVaporHavierThanAir
    {
      get => !IsCloudFormationIfVaporLighterThanAir;
      set { if (value) IsCloudFormationIfVaporLighterThanAir = false; }
    }

    //внешний пожар
    public ExternalIncidentCalcRule ExternalIncidentCalcRule { get; set; }
    /// <summary>
    /// Setting false selects NoExternalIncident; setting true always resets the rule to StandardQ,
    /// even if QBySumFires or QByOFP was chosen.
    /// </summary>
    public bool IsCalcExternalIncident
    {
      get => ExternalIncidentCalcRule != ExternalIncidentCalcRule.NoExternalIncident;
      set => ExternalIncidentCalcRule = value ? ExternalIncidentCalcRule.StandardQ : ExternalIncidentCalcRule.NoExternalIncident; //выбираем стандартное qf
    }
    /// <summary>
    /// Each of these three selectors sets its rule only on true; when one reads true, the other two
    /// read false.
    /// </summary>
    public bool IsExternalIncidentStandardQ
    {
      get => ExternalIncidentCalcRule == ExternalIncidentCalcRule.StandardQ;
      set { if (value) ExternalIncidentCalcRule = ExternalIncidentCalcRule.StandardQ; }
    }
    public bool IsExternalIncidentBySumFires /* PR-484 */
    {
      get => ExternalIncidentCalcRule == ExternalIncidentCalcRule.QBySumFires;
      set { if (value) ExternalIncidentCalcRule = ExternalIncidentCalcRule.QBySumFires; }
    }
    public bool IsExternalIncidentByOFP
    {
      get => ExternalIncidentCalcRule == ExternalIncidentCalcRule.QByOFP;
      set { if (value) ExternalIncidentCalcRule = ExternalIncidentCalcRule.QByOFP; }
    }

    /// <summary>
    /// Группа Файл -> Опции отчета
    /// </summary>
    public string FactoryName
    {
      get;
      set;
    }

    public string FactoryAddress
    {
      get;
      set;
    }

    public string ReportCoordinatorPost
    {
      get;
      set;
    }
    public string ReportCoordinatorName
    {
      get;
      set;
    }

    /* PR-421: Основание выполнения работ */
    public ReasonForCalculation ReasonForCalculation
    {
      get;
      set;
    }

    public List<KeyValuePair<ReasonForCalculation, string>> ReasonForCalculationItems
    {
      get => Enum.GetValues(typeof(ReasonForCalculation))
               .Cast<ReasonForCalculation>()
               .Select(x => new KeyValuePair<ReasonForCalculation, string>(x, x.ToLocalizedString()))
               .ToList();
    }


    public int ReportImagesAspectRatio
    {
      get;
      set;
    }

    public string ResolutionPercent
    {
      // Resolution as a whole percentage in the current culture: 0.75 gives "75", and the 0.1
      // floor gives "10".
      get => string.Format("{0:0}", 100 * ReportImagesResolution);
    }

    private double _resolution;
    public double ReportImagesResolution
    {
      get => _resolution;
      set
      {
        // Zero and negative values are clamped to 0.1; NaN passes through Math.Max unchanged.
        _resolution = Math.Max(value, 0.1);
        OnPropertyChanged();
        OnPropertyChanged(nameof(ResolutionPercent));

      }
    }

    public bool ReportIsIncludeGraphics
    {
      get;
      set;
    }

    public bool ReportIsIncludeDocsOfFirefightingSystems
    {
      get;
      set;
    }

    public bool ReportIsIncludeDocsOfSoftware
    {
      get;
      set;
    }

    public bool IsUseSpecificsOfAmmonia
    {
      get;
      set;
    } = false;

    /// <summary>
    /// Without a model or factory, nothing is written and the edits are lost.
    /// </summary>
    public void Save()
    {
      IModel model = ParameterBus.getParameter<IModel>("Model");
      IFactory factory = model?.getFirstObject<IFactory>();

      if (factory != null)
      {
        // обновляем в конфиге
        var config_updated = false;
        // Each name must be a property name on both IFactory and this class; a name missing on
        // either side is skipped without error.
        foreach (var data in new[]
        {
          nameof(IsAutoUpdateEventsTree),
          nameof(IsLinearPipelineIncidents),
          nameof(IsCloudFormationIfVaporLighterThanAir),
          nameof(IsUseSpecificsOfAmmonia),
          nameof(ExternalIncidentCalcRule),
        })
        {
          // GetProperty on an interface type finds only members declared on that interface, not on
          // interfaces it inherits.
          var factoryProp = typeof(IFactory).GetProperty(data);
          if (factoryProp == null) continue;

          var actualProp = GetType().GetProperty(data);
          if (actualProp == null) continue;

          var value = actualProp.GetValue(this);
          // Values are boxed, so Equals compares by value; an unchanged setting causes no write,
          // no notification and no config update.
          if (factoryProp.GetValue(factory).Equals(value)) continue;

          // обновляем значения в фабрике
          factoryProp.SetValue(factory, value);

          // Notifies the factory's property of that name, if one exists, that the user changed it;
          // then the value goes to ConfigBus, enums by member name (StandardQ becomes "StandardQ")
          // and booleans as they are.
          var prop = factory.getProperty(data);
          prop?.onValueChangedByUser();

          // обновляем параметры в конфиге
          ConfigBus.setParameter(data, value is Enum @enum ? @enum.ToString() : value);
          config_updated = true;
        }

        // One message after the loop, however many settings changed, and none if nothing changed.
        if( config_updated )
          MessageBus.sendMessage((int)ZennoRenMessageCode.GLOBAL_APP_OPTIONS_UPDATED, null);


        // обновялем в фабрике свойства, не сохраняющиеся в конфиге
        factory.setName(FactoryName);
        // These report fields, like the name set above, are written every time and never go to
        // ConfigBus.
        factory.Address = FactoryAddress;
        factory.ReportCoordinatorPost = ReportCoordinatorPost;
        factory.ReportCoordinatorName = ReportCoordinatorName;
        factory.ReasonForCalculation = ReasonForCalculation;
        factory.ReportImagesAspectRatio = ReportImagesAspectRatio;
        factory.ReportImagesResolution = ReportImagesResolution;
        factory.ReportIsIncludeGraphics = ReportIsIncludeGraphics;
        factory.ReportIsIncludeDocsOfFirefightingSystems = ReportIsIncludeDocsOfFirefightingSystems;
        factory.ReportIsIncludeDocsOfSoftware = ReportIsIncludeDocsOfSoftware;
      }

    }

  }
}
