/*
 * Declares the custom view presets: the collection's display names and tooltip, and a preset that
 * stores a grid configuration XML string plus, for each metric series, whether it is active and
 * its runtime sort order. StatisticRowState keys each row by series Id, not by object.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PLMPerformanceAnalytics.ViewModels
{
  public class CustomMetricsDisplayPresetsViewModel : CustomPresetsViewModel<CustomMetricsDisplayPresetsViewModel, CustomMetricsDisplayPreset>
  {
    public override string PresetCollectionKindDisplayName => "Custom Views";


    public override string PresetCollectionKindToolTip => "Custom Views:\nMetricSeries Show/Hide, Sort order and Filters";


    public override string PresetKindDisplayName => "custom view";
  }


  public class CustomMetricsDisplayPreset : CustomPreset
  {
    private List<StatisticRowState> statisticRowStates = new List<StatisticRowState>();

    public List<StatisticRowState> StatisticRowStates
    {
      get => statisticRowStates;
      set
      {
        // List does not override Equals, so this compares references. Assigning a new list with
        // the same items still raises PropertyChanged, while changing the current list raises
        // nothing.
        if (Equals(StatisticRowStates, value)) return;
        statisticRowStates = value;
        OnPropertyChanged(nameof(StatisticRowStates));
      }
    }


    public class StatisticRowState
    {
      public Guid MetricSeriesId { get; set; }

      public bool IsSelectedAsActive { get; set; }

      public int RuntimeSortOrder { get; set; }

      public static StatisticRowState FromMetricStatisticsRowViewModel(MetricStatisticsRowViewModel viewModel)
      {
        // Copies the series Id and the active flag and sort order from the row's visual state; the
        // snapshot does not follow later changes.
        return new StatisticRowState { MetricSeriesId = viewModel.MetricSerie.Id, IsSelectedAsActive = viewModel.VisualState.IsSelectedAsActive, RuntimeSortOrder = viewModel.VisualState.RuntimeSortOrder };
      }
    }


    private string statisticsGridConfigurationXml = "";

    public string StatisticsGridConfigurationXml
    {
      get => statisticsGridConfigurationXml;
      set
      {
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
