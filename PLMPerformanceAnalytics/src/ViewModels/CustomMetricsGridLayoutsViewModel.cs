/*
 * Declares the preset collection for statistics grid layouts, giving the display names and tooltip
 * shown for it, and a preset that keeps the grid's column layout as an XML string.
 */
using System;
using System.Windows.Controls;

namespace PLMPerformanceAnalytics.ViewModels
{
  public class CustomMetricsStatisticsGridLayoutsViewModel : CustomPresetsViewModel<CustomMetricsStatisticsGridLayoutsViewModel, CustomMetricsStatisticsGridLayoutPreset>
  {
    public override string PresetCollectionKindDisplayName => "Statistics Grid Layouts";


    public override string PresetCollectionKindToolTip => "Statistics Grid Layouts:\nColumn widths and positions of the statistics grid";


    public override string PresetKindDisplayName => "grid layout";
  }


  public class CustomMetricsStatisticsGridLayoutPreset : CustomPreset
  {
    private string statisticsGridConfigurationXml = "";

    public string StatisticsGridConfigurationXml
    {
      get => statisticsGridConfigurationXml;
      set
      {
        // Ordinal comparison, so only an exact text change raises PropertyChanged; the field
        // starts as an empty string.
        if (string.Equals(statisticsGridConfigurationXml, value, StringComparison.Ordinal))
        {
          return;
        }
        statisticsGridConfigurationXml = value;
        OnPropertyChanged(nameof(StatisticsGridConfigurationXml));
      }
    }
  }
}
