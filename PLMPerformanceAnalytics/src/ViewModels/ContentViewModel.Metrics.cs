using System.ComponentModel;
using System.Windows.Data;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;
using Valsalor.Library.Extensions.Core;

namespace PLMPerformanceAnalytics.ViewModels
{
  public partial class ContentViewModel
  {
    /// <summary>
    /// Adds one series' metrics: its chart series and statistics row are created on first use (sharing the
    /// series' visual state) or extended, the loaded period is widened by the added period and the
    /// series' result value specification is offered for the averages chart.
    /// </summary>
    public void Add(MetricSerie metricSerie, ICollection<IMetric> metrics, bool isAggregatedMetrics, TimeZoneInfo viewTimeZoneInfo, PeriodOfTime addedPeriodOfTime,
      bool replaceExistingMetrics = false)
    {
      ViewTimeZone = viewTimeZoneInfo;
      CurrentUtcPeriodOfTime = GetCumulatedPeriodOfTime(addedPeriodOfTime.ToUtcPeriodOfTime());
      IsAggregatedMetrics = isAggregatedMetrics;

      bool isNewVisualState = !visualStateViewModels.ContainsKey(metricSerie);
      var visualState = visualStateViewModels.GetOrAdd(metricSerie, CreateVisualStateViewModel);
      if (isNewVisualState)
      {
        visualState.RuntimeSortOrder = metricSerie.PrimarySortOrder;
      }

      var dataSeries = metricDataSeries.FirstOrDefault(x => Equals(x.MetricSerie, metricSerie));
      if (dataSeries is null)
      {
        metricDataSeries.Add(new DataSeriesViewModel(visualState, metricSerie, metrics, viewTimeZoneInfo));
      }
      else
      {
        dataSeries.SetViewTimeZoneInfo(viewTimeZoneInfo);
        dataSeries.AddMetrics(metrics, replaceExistingMetrics);
      }

      var row = metricStatisticsRows.FirstOrDefault(x => Equals(x.MetricSerie, metricSerie));
      if (row is null)
      {
        metricStatisticsRows.Add(new MetricStatisticsRowViewModel(visualState, metricSerie, metrics, () => ViewTimeZone));
      }
      else
      {
        row.AddMetrics(metrics, replaceExistingMetrics);
      }

      var resultValueSpecification = metricSerie.ResultValueSpecification;
      if (resultValueSpecification != null && !AvailableResultValueSpecificationsForAveragesChartData.Contains(resultValueSpecification))
      {
        AvailableResultValueSpecificationsForAveragesChartData.Add(resultValueSpecification);
      }
      SelectedResultValueSpecificationForAveragesChartData ??= resultValueSpecification;
    }


    /// <summary>
    /// A view of the chart series of the given metric kinds.
    /// </summary>
    public ICollectionView GetMetricDataSeriesCollectionView(MetricKind[] metricKinds)
    {
      return new ListCollectionView(metricDataSeries)
      {
        Filter = item => metricKinds.Contains(((DataSeriesViewModel)item).MetricSerie.MetricKind),
      };
    }


    /// <summary>
    /// Like <see cref="AveragesChartData"/>, for the given metric kinds and result value specification.
    /// </summary>
    public ICollectionView GetAveragesChartDataCollectionView(MetricKind[] metricKinds, ResultValueSpecification resultValueSpecification)
    {
      return new ListCollectionView(metricStatisticsRows)
      {
        CustomSort = new MetricDataViewModelBase.SortComparer(),
        Filter = item =>
        {
          var viewModel = (MetricStatisticsRowViewModel)item;
          return metricKinds.Contains(viewModel.MetricSerie.MetricKind)
                 && Equals(viewModel.MetricSerie.ResultValueSpecification, resultValueSpecification)
                 && viewModel.VisualState.IsSelectedAsActive;
        },
      };
    }
  }
}
