/*
 * Holds the metric data series, statistics rows and events that the content view binds to,
 * together with the UTC period of time they cover and the time zone used to show it. The period
 * and time-zone setters convert between UTC and view time and raise change notifications for every
 * derived text and timestamp property. Visual states are kept per MetricSerie. A change to
 * IsSelectedAsActive on any of them, or the sort-order and active-selection events from
 * MetricDataSeriesNotificationSource, refreshes the filtered and sorted AveragesChartData view.
 * ClearMetrics empties the data but keeps series and visual states, while ClearAll also drops
 * series, rows, visual states and the chosen result value specification.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;
using Valsalor.Library.Extensions.Core;

namespace PLMPerformanceAnalytics.ViewModels
{
  public partial class ContentViewModel : ViewModelBase
  {
    /// <summary>
    /// Its events are subscribed in the constructor; this class only listens to them.
    /// </summary>
    public MetricDataSeriesNotificationSource MetricDataSeriesNotificationSource { get; } = new MetricDataSeriesNotificationSource();

    private readonly MetricStatisticsRowsJobResultHandler metricStatisticsRowsJobResultHandler;

    private ICollectionView metricDataSeriesView;
    private readonly ObservableCollection<DataSeriesViewModel> metricDataSeries;
    private readonly ObservableCollection<MetricStatisticsRowViewModel> metricStatisticsRows = new ObservableCollection<MetricStatisticsRowViewModel>();
    private ICollectionView eventsView;
    private readonly ObservableCollection<EventViewModel> events = new ObservableCollection<EventViewModel>();

    public TrendLineStatus TrendLineStatus { get; } = new TrendLineStatus();

    /// <summary>
    /// The dispatcher to use for accesing GUI resources.
    /// </summary>
    private Dispatcher Dispatcher { get; }

    /// <summary>
    /// One visual state per MetricSerie, created on first request by AddEventsIfMissing through
    /// CreateVisualStateViewModel; entries stay until ClearVisualStateViewModels, so ClearMetrics
    /// keeps a series' selection.
    /// </summary>
    private readonly ConcurrentDictionary<MetricSerie, VisualStateViewModel> visualStateViewModels = new ConcurrentDictionary<MetricSerie, VisualStateViewModel>();

    private TimeZoneInfo viewTimeZoneInfo = TimeZoneInfo.Local;
    /// <summary>
    /// Backing field of CurrentUtcPeriodOfTime, written only through that setter, which
    /// ClearMetrics reaches by setting CurrentViewPeriodOfTime to PeriodOfTime.Zero.
    /// </summary>
    private PeriodOfTime utcPeriodOfTime;

    /// <summary>
    /// Null means nothing is loaded or the metrics were cleared; IsAggregatedMetricsOrFalse reads
    /// null as false.
    /// </summary>
    private bool? isAggregatedMetrics;
    public ObservableCollection<ResultValueSpecification> AvailableResultValueSpecificationsForAveragesChartData { get; } = new ObservableCollection<ResultValueSpecification>();
    /// <summary>
    /// Built lazily by AveragesChartData, so the first access, from a binding or from a refresh
    /// handler, creates the filtered, custom-sorted view.
    /// </summary>
    private ListCollectionView averagesChartData;
    private ResultValueSpecification selectedResultValueSpecificationForAveragesChartData;


    public ContentViewModel(Dispatcher dispatcher)
    {
      Dispatcher = dispatcher;

      metricDataSeries = new ObservableCollection<DataSeriesViewModel>();
      // Any add, remove or reset is passed on as a change notification for
      // MetricDataSeriesCollectionHasChangedNotify.
      metricDataSeries.CollectionChanged += OnMetricDataSeriesCollectionChanged;

      MetricDataSeriesNotificationSource.SelectionChanged += MetricDataSeriesNotificationSourceOnSelectionChanged;
      MetricDataSeriesNotificationSource.SortOrderChanged += MetricDataSeriesNotificationSourceOnSortOrderChanged;
      MetricDataSeriesNotificationSource.SelectedAsActiveChanged += MetricDataSeriesNotificationSourceOnSelectedAsActiveChanged;

      // The handler gets the same rows collection that MetricStatisticsRows exposes, plus the GUI
      // dispatcher.
      metricStatisticsRowsJobResultHandler = new MetricStatisticsRowsJobResultHandler(MetricStatisticsRows, Dispatcher);
    }


    public void LoadCompleted()
    {
      // Asks the statistics-rows handler for a forced update, with no argument, once loading has
      // finished.
      metricStatisticsRowsJobResultHandler.ForceUpdate(null);
    }

    public void ClearAll()
    {
      // Runs first so each series and row view model clears its own data before the collections
      // drop them.
      ClearMetrics();

      metricDataSeries.Clear();
      metricStatisticsRows.Clear();
      ClearVisualStateViewModels();
      AvailableResultValueSpecificationsForAveragesChartData.Clear();

      // Setting the property, not the field, raises notifications and refreshes AveragesChartData
      // over the now empty rows.
      SelectedResultValueSpecificationForAveragesChartData = null;
    }


    public void ClearMetrics()
    {
      // With a Zero period, CurrentViewBeginTimestamp and CurrentViewEndTimestamp fall back to
      // today in the view time zone.
      CurrentViewPeriodOfTime = PeriodOfTime.Zero;

      foreach (var viewModel in metricDataSeries)
      {
        viewModel.Clear();
      }

      foreach (var viewModel in metricStatisticsRows)
      {
        viewModel.Clear();
      }

      events.Clear();

      IsAggregatedMetrics = null;
    }


    /// <summary>
    /// Widens the current UTC period to cover the given one without storing it: current 10:00–12:00
    /// plus 11:00–14:00 gives 10:00–14:00, and a disjoint 15:00–16:00 would give 10:00–16:00
    /// including the gap.
    /// </summary>
    public PeriodOfTime GetCumulatedPeriodOfTime(PeriodOfTime utcPeriodOfTimeToAdd)
    {
      // With no current period, the argument is returned unchanged, in whatever time zone it
      // carries.
      if (CurrentUtcPeriodOfTime.IsZero)
      {
        return utcPeriodOfTimeToAdd;
      }

      var utcBegin = new[] { CurrentUtcPeriodOfTime.BeginUtc, utcPeriodOfTimeToAdd.BeginUtc }.Min();
      var utcEnd = new[] { CurrentUtcPeriodOfTime.EndUtc, utcPeriodOfTimeToAdd.EndUtc }.Max();

      return new PeriodOfTime(utcBegin, utcEnd, TimeZoneInfoSource.UtcTimeZoneInfo);
    }


    public void Add(IEnumerable<IMetric> metrics, bool isAggregatedMetrics, TimeZoneInfo viewTimeZoneInfo, PeriodOfTime addedPeriodOfTime,
      bool replaceExistingMetrics = false)
    {
      // Each series is handed to the per-series Add overload once, with all its metrics and the
      // unchanged flags; empty input adds nothing.
      var metricSeriesGroups = metrics.GroupBy(x => x.MetricSerie);

      foreach (var group in metricSeriesGroups)
      {
        Add(group.Key, group.AsCollection(), isAggregatedMetrics, viewTimeZoneInfo, addedPeriodOfTime, replaceExistingMetrics);
      }
    }


    /// <summary>
    /// Returns false for a series that has no visual state yet; unlike AddEventsIfMissing, it never
    /// creates one.
    /// </summary>
    public bool TryGetVisualStateViewModel(MetricSerie metricSerie, [MaybeNullWhen(false)] out VisualStateViewModel visualStateViewModel)
    {
      return visualStateViewModels.TryGetValue(metricSerie, out visualStateViewModel);
    }


    private VisualStateViewModel CreateVisualStateViewModel(MetricSerie metricSerie)
    {
      // New visual states start active and included in the filter, so their rows pass the averages
      // filter at once.
      var viewModel = new VisualStateViewModel
      {
        IsSelectedAsActive = true,
        IsIncludedInCurrentFilter = true,
      };
      viewModel.PropertyChanged += OnVisualStateViewModelPropertyChanged;

      return viewModel;
    }


    private void ClearVisualStateViewModels()
    {
      foreach (var pair in visualStateViewModels)
      {
        // Unsubscribing before the clear stops discarded visual states from still refreshing
        // AveragesChartData.
        pair.Value.PropertyChanged -= OnVisualStateViewModelPropertyChanged;
      }

      visualStateViewModels.Clear();
    }

    private void OnVisualStateViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only IsSelectedAsActive matters because the averages filter tests it; other property
      // changes are ignored.
      if (e.PropertyName == nameof(VisualStateViewModel.IsSelectedAsActive))
      {
        AveragesChartData.Refresh();
        OnPropertyChanged(nameof(VisualStateViewModelIsSelectedAsActiveHasChangedNotify));
      }
    }

    /// <summary>
    /// Always true. The value carries nothing; the PropertyChanged raised for it tells bindings
    /// that some series' active state changed.
    /// </summary>
    public bool VisualStateViewModelIsSelectedAsActiveHasChangedNotify => true;


    #region Time related


    public TimeZoneInfo ViewTimeZone
    {
      get => viewTimeZoneInfo;
      private set
      {
        // Equal values are skipped. Otherwise every view-time property is announced, since each is
        // computed from CurrentUtcPeriodOfTime in this zone.
        if (Equals(viewTimeZoneInfo, value)) return;
        viewTimeZoneInfo = value;
        OnPropertyChanged(nameof(CurrentViewPeriodOfTime));
        OnPropertyChanged(nameof(CurrentViewBeginTimestamp));
        OnPropertyChanged(nameof(CurrentPeriodOfTimeAsText));
        OnPropertyChanged(nameof(PeriodOfTimeStatusDisplayText));
        OnPropertyChanged(nameof(CurrentViewEndTimestamp));
        OnPropertyChanged(nameof(FirstDate));
        OnPropertyChanged(nameof(LastDate));
        OnPropertyChanged(nameof(ViewTimeZone));
      }
    }


    public void SetViewTimeZone(TimeZoneInfo newViewTimeZone)
    {
      ViewTimeZone = newViewTimeZone;
      OnPropertyChanged(nameof(ViewTimeZone));
      OnPropertyChanged(nameof(CurrentViewPeriodOfTime));
      // Besides setting the zone, tells each statistics row to recompute its zone-dependent
      // values; null entries are skipped.
      foreach (var item in MetricStatisticsRows)
      {
        item?.InvalidateViewTimeZoneDependentProperties();
      }
    }


    public ICollection<TimeZoneInfo> ConfiguredTimeZones
    {
      get
      {
        // Every read opens a new data context and loads the zones synchronously; bindings read it
        // again only after InvalidateConfiguredTimeZones.
        using (var dataContext = Session.GetContext())
        {
          return dataContext.TimeZones.GetConfiguredTimeZonesSynchronously(null);
        }
      }
    }

    
    public void InvalidateConfiguredTimeZones()
    {
      OnPropertyChanged(nameof(ConfiguredTimeZones));
    }


    public PeriodOfTime CurrentUtcPeriodOfTime
    {
      get => utcPeriodOfTime;
      // The stored period is UTC. Changing it announces all derived view properties, which convert
      // to ViewTimeZone on read.
      private set
      {
        if (utcPeriodOfTime == value) return;
        utcPeriodOfTime = value;
        OnPropertyChanged(nameof(CurrentViewPeriodOfTime));
        OnPropertyChanged(nameof(CurrentViewBeginTimestamp));
        OnPropertyChanged(nameof(CurrentPeriodOfTimeAsText));
        OnPropertyChanged(nameof(PeriodOfTimeStatusDisplayText));
        OnPropertyChanged(nameof(CurrentViewEndTimestamp));
        OnPropertyChanged(nameof(FirstDate));
        OnPropertyChanged(nameof(LastDate));
        OnPropertyChanged(nameof(CurrentUtcPeriodOfTime));
      }
    }
    public PeriodOfTime CurrentViewPeriodOfTime
    {
      // Converted from the UTC period on every read. The setter converts back and stores through
      // CurrentUtcPeriodOfTime, so no view-time copy is kept.
      get => CurrentUtcPeriodOfTime.ToTimeZonePeriodOfTime(ViewTimeZone);
      private set
      {
        if (CurrentViewPeriodOfTime == value) return;
        CurrentUtcPeriodOfTime = value.ToUtcPeriodOfTime();
        OnPropertyChanged(nameof(CurrentViewBeginTimestamp));
        OnPropertyChanged(nameof(CurrentPeriodOfTimeAsText));
        OnPropertyChanged(nameof(PeriodOfTimeStatusDisplayText));
        OnPropertyChanged(nameof(CurrentViewEndTimestamp));
        OnPropertyChanged(nameof(FirstDate));
        OnPropertyChanged(nameof(LastDate));
        OnPropertyChanged(nameof(CurrentViewPeriodOfTime));
      }
    }


    public DateTime CurrentViewBeginTimestamp
    {
      get
      {
        // With no period loaded, the view begins at today as given by GetToday in the view time
        // zone.
        if (CurrentViewPeriodOfTime.IsZero)
        {
          return ViewTimeZone.GetToday();
        }
        return CurrentViewPeriodOfTime.Begin;
      }
    }
    public DateTime CurrentViewEndTimestamp
    {
      get
      {
        if (CurrentViewPeriodOfTime.IsZero)
        {
          // The fallback end is one minute before the next day: if GetToday gives midnight, the
          // result is 23:59 of today, so begin and end share a date.
          var today = ViewTimeZone.GetToday();
          today = today.AddDays(1);
          return today.AddMinutes(-1);
        }
        return CurrentViewPeriodOfTime.End;
      }
    }

    private DateTime FirstDate => CurrentViewPeriodOfTime.Begin.Date;

    /// <summary>
    /// Subtracting a day treats End as exclusive: Begin 00:00 of day 1 and End 00:00 of day 8 give
    /// FirstDate day 1 and LastDate day 7.
    /// </summary>
    private DateTime LastDate => CurrentViewPeriodOfTime.End.Date.AddDays(-1);


    public string CurrentPeriodOfTimeAsText
    {
      get
      {
        // The branches are checked in order. Begin and end on the same date give one date with a
        // time range, as for a Zero period. A span under seven days gives both timestamps and the
        // rounded day count. Otherwise the text shows first and last dates, e.g. 00:00 day 1 to
        // 00:00 day 8 is 7 days and ends at day 7.
        var duration = CurrentViewPeriodOfTime.Duration.TotalDays;

        if (CurrentViewBeginTimestamp.Date == CurrentViewEndTimestamp.Date)
        {
          return $"at {CurrentViewBeginTimestamp.FormatAsShortDateWithWeekday()} from {CurrentViewBeginTimestamp.FormatAsShortTime()} to {CurrentViewEndTimestamp.FormatAsShortTime()}";
        }
        if (duration < 7)
        {
          return $"from {CurrentViewBeginTimestamp.FormatAsShortDateWithWeekday()} {CurrentViewBeginTimestamp.FormatAsShortTime()} to {CurrentViewEndTimestamp.FormatAsShortDateWithWeekday()} {CurrentViewEndTimestamp.FormatAsShortTime()} ({duration:0} days)";
        }
        return $"from {FirstDate.FormatAsShortDateWithWeekday()} to {LastDate.FormatAsShortDateWithWeekday()} {duration:0} days";
      }
    }


    #endregion


    public bool? IsAggregatedMetrics
    {
      get => isAggregatedMetrics;
      private set
      {
        // Dependent properties are announced before the property itself.
        if (IsAggregatedMetrics == value)
        {
          return;
        }
        isAggregatedMetrics = value;
        OnPropertyChanged(nameof(IsAggregatedMetricsOrFalse));
        OnPropertyChanged(nameof(IsDistinctMetrics));
        OnPropertyChanged(nameof(PeriodOfTimeStatusDisplayText));
        OnPropertyChanged(nameof(IsAggregatedMetrics));
      }
    }


    public bool IsAggregatedMetricsOrFalse => IsAggregatedMetrics ?? false;


    public bool IsDistinctMetrics => !IsAggregatedMetricsOrFalse;


    /// <summary>
    /// Aggregated metrics give "Aggregated Metrics " followed by the period text; null or false
    /// give only "Metrics " and the period.
    /// </summary>
    public string PeriodOfTimeStatusDisplayText => (IsAggregatedMetricsOrFalse ? "Aggregated " : "") + "Metrics " + CurrentPeriodOfTimeAsText;


    private void MetricDataSeriesNotificationSourceOnSortOrderChanged(object sender, EventArgs e)
    {
      // Reading AveragesChartData builds the view if needed, then re-applies its sort and filter.
      AveragesChartData.Refresh();
    }


    private void MetricDataSeriesNotificationSourceOnSelectionChanged(object sender, EventArgs e)
    {
    }


    private void MetricDataSeriesNotificationSourceOnSelectedAsActiveChanged(object sender, EventArgs e)
    {
      AveragesChartData.Refresh();
    }


    public IReadOnlyCollection<MetricStatisticsRowViewModel> MetricStatisticsRows => metricStatisticsRows;


    /// <summary>
    /// Lazily takes the WPF default view of the collection, which every binding to metricDataSeries
    /// shares.
    /// </summary>
    public ICollectionView MetricDataSeriesCollectionView => metricDataSeriesView ?? (metricDataSeriesView = CollectionViewSource.GetDefaultView(metricDataSeries));


    public bool MetricDataSeriesCollectionHasChangedNotify => true;


    private void OnMetricDataSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      OnPropertyChanged(nameof(MetricDataSeriesCollectionHasChangedNotify));
    }


    public ICollectionView EventsCollectionView => eventsView ?? (eventsView = CollectionViewSource.GetDefaultView(events));


    public void AddEventsIfMissing(IEnumerable<Event> eventsToAdd)
    {
      foreach (var eventToAdd in eventsToAdd)
      {
        // Skips events whose Id is already present, so repeated calls add nothing twice; the check
        // scans the whole list once per incoming event.
        if (!events.Any(x => x.Id == eventToAdd.Id))
        {
          VisualStateViewModel visualState;
          // Events tied to a series share that series' visual state, created on first use. Events
          // without one get their own state that starts selected, active and included.
          if (eventToAdd.RelatedToMetricSerie != null)
          {
            visualState = visualStateViewModels.GetOrAdd(eventToAdd.RelatedToMetricSerie, CreateVisualStateViewModel);
          }
          else
          {
            visualState = new VisualStateViewModel
            {
              IsIncludedInCurrentFilter = true,
              IsSelected = true,
              IsSelectedAsActive = true
            };
          }

          var eventViewModel = new EventViewModel(eventToAdd, ViewTimeZone, visualState);
          events.Add(eventViewModel);
        }
      }

      // After adding, every event whose Event.IsVisible is false is removed, including any added
      // in this call.
      var eventsToRemove = events.Where(x => !x.Event.IsVisible).ToList();
      events.RemoveRange(eventsToRemove);
    }


    private ListCollectionView CreateAveragesChartDataCollectionView()
    {
      return new ListCollectionView(metricStatisticsRows)
      {
        CustomSort = new MetricDataViewModelBase.SortComparer(),
        Filter = item =>
        {
          var viewModel = (MetricStatisticsRowViewModel)item;
          // Keeps a row only if its series' result value specification equals the selected one and
          // its visual state is active. With no selection, only rows whose specification is also
          // null pass.
          return Equals(viewModel.MetricSerie.ResultValueSpecification, SelectedResultValueSpecificationForAveragesChartData) && viewModel.VisualState.IsSelectedAsActive;
        },
      };
    }

    public ICollectionView AveragesChartData => averagesChartData ?? (averagesChartData = CreateAveragesChartDataCollectionView());

    public ResultValueSpecification SelectedResultValueSpecificationForAveragesChartData
    {
      get => selectedResultValueSpecificationForAveragesChartData;
      set
      {
        // On a change, AveragesChartData is announced and refreshed before the selection itself is
        // announced.
        if (Equals(selectedResultValueSpecificationForAveragesChartData, value))
        {
          return;
        }
        selectedResultValueSpecificationForAveragesChartData = value;
        OnPropertyChanged(nameof(AveragesChartData));

        OnSelectedResultValueSpecificationForAveragesChartDataChanged();

        OnPropertyChanged(nameof(SelectedResultValueSpecificationForAveragesChartData));
      }
    }

    private void OnSelectedResultValueSpecificationForAveragesChartDataChanged()
    {
      AveragesChartData.Refresh();
    }
  }
}
