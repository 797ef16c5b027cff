/*
 * Keeps the series and axes of an Infragistics XamDataChart in step with a collection view of
 * DataSeriesViewModel items. Setting SeriesViewModels clears every series built so far, builds
 * series for the new items and subscribes to the view's CollectionChanged, so later adds, removes
 * and resets go through the same AddViewModel and RemoveViewModel pair. Each item becomes an
 * AreaSeries when it is a user count, or otherwise a LineSeries with trend-line bindings and, when
 * its flag is on, a RangeAreaSeries. AddSeries puts each of these on a hidden X axis of its own
 * and on a Y axis shared by every series with the same ResultValueSpecification, then sets its
 * z-index. The currentViewModels list, the MultiBinding cache and the chart's own Series and Axes
 * collections are the state these paths share. Sort-order and selection events from
 * MetricDataSeriesNotificationSource then reassign thickness and z-order across the chart.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Catel.Windows.Interactivity;
using Infragistics.Controls.Charts;
using Valsalor.Library.Extensions.Core;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.ValueConverters;
using PLMPerformanceAnalytics.ViewModels;
using PLMPerformanceAnalytics.Views;


namespace PLMPerformanceAnalytics.Behaviors
{
    /// <summary>
    /// Catel calls Initialize when the behavior attaches to the chart and Uninitialize when it
    /// detaches. The dependency-property callbacks below can run before either of these, whenever a
    /// binding sets a value.
    /// </summary>
    public class MainChartDynamicDataSeriesBindingBehavior : BehaviorBase<XamDataChart>
    {
        /// <summary>
        /// Change callback rebuilds every series from the new view and moves the CollectionChanged
        /// subscription onto it.
        /// </summary>
        public static readonly DependencyProperty SeriesViewModelsProperty =
            DependencyProperty.Register("SeriesViewModels", typeof(ICollectionView),
                typeof(MainChartDynamicDataSeriesBindingBehavior), 
                new PropertyMetadata(null, OnSeriesViewModelsPropertyChanged));

        public static readonly DependencyProperty MetricDataSeriesNotificationSourceProperty =
            DependencyProperty.Register("MetricDataSeriesNotificationSource", typeof(MetricDataSeriesNotificationSource),
                typeof(MainChartDynamicDataSeriesBindingBehavior),
                new PropertyMetadata(null, OnMetricDataSeriesNotificationSourceChanged));

        /// <summary>
        /// The instance callbacks wired to this and the next two properties do nothing. Series
        /// still follow these values, because SetupTrendLinesFor binds each series to them and the
        /// marker and brush MultiBindings read them.
        /// </summary>
        public static readonly DependencyProperty TrendLineTypeProperty =
            DependencyProperty.Register("TrendLineType", typeof(Infragistics.Controls.Charts.TrendLineType), typeof(MainChartDynamicDataSeriesBindingBehavior),
                new PropertyMetadata(default(Infragistics.Controls.Charts.TrendLineType),
                    (o, args) => ((MainChartDynamicDataSeriesBindingBehavior)o).TrendLineTypePropertyChanged((Infragistics.Controls.Charts.TrendLineType)args.OldValue, (Infragistics.Controls.Charts.TrendLineType)args.NewValue)));

        public static readonly DependencyProperty TrendLinePeriodProperty =
            DependencyProperty.Register("TrendLinePeriod", typeof(int), typeof(MainChartDynamicDataSeriesBindingBehavior),
                new PropertyMetadata(0, (o, args) => ((MainChartDynamicDataSeriesBindingBehavior)o).TrendLinePeriodPropertyChanged((int)args.OldValue, (int)args.NewValue)));

        public static readonly DependencyProperty ShowTrendLinesWithoutMetricsProperty =
            DependencyProperty.Register("ShowTrendLinesWithoutMetrics", typeof(bool), typeof(MainChartDynamicDataSeriesBindingBehavior),
                new PropertyMetadata(false, (o, args) => ((MainChartDynamicDataSeriesBindingBehavior)o).ShowTrendLinesWithoutMetricsPropertyChanged((bool)args.OldValue, (bool)args.NewValue)));

        /// <summary>
        /// Toggling this adds or removes the standard deviation range series for every Performance
        /// series already on the chart. AddViewModel also reads it for series added later.
        /// </summary>
        public static readonly DependencyProperty ShowPerformanceStandardDeviationRangeAreaProperty =
            DependencyProperty.Register("ShowPerformanceStandardDeviationRangeArea", typeof(bool), typeof(MainChartDynamicDataSeriesBindingBehavior),
                new PropertyMetadata(false, ShowPerformanceStandardDeviationRangeAreaPropertyChangedCallback));

        /// <summary>
        /// Same as the performance flag, but applies to Ping series.
        /// </summary>
        public static readonly DependencyProperty ShowPingStandardDeviationRangeAreaProperty =
            DependencyProperty.Register("ShowPingStandardDeviationRangeArea", typeof(bool), typeof(MainChartDynamicDataSeriesBindingBehavior),
                new PropertyMetadata(false, ShowPingStandardDeviationRangeAreaPropertyChangedCallback));

        /// <summary>
        /// Per instance, so each value pair is built once and reused by every later call on this
        /// behavior with an equal pair.
        /// </summary>
        private readonly ConcurrentDictionary<(object ShowMetricsValue, object HideMetricsValue), MultiBinding> TrendLineShowWithoutMetricsBindingCache = new ConcurrentDictionary<(object ShowMetricsValue, object HideMetricsValue), MultiBinding>();

        /// <summary>
        /// Holds the view models that currently have series on the chart. AddAllViewModels checks
        /// it to skip duplicates, and RemoveAllViewModels uses it as the list to tear down.
        /// </summary>
        private readonly List<DataSeriesViewModel> currentViewModels = new List<DataSeriesViewModel>();

        /// <summary>
        /// A single converter instance that AddSeries uses to turn each MetricSerie color string
        /// into the series brush.
        /// </summary>
        private readonly ColorStringToSolidColorBrushConverter colorStringToBrushConverter = new ColorStringToSolidColorBrushConverter();

        /// <summary>
        /// Holds the collection view that the property callback last subscribed to. The callback
        /// compares against this field rather than e.OldValue when it decides whether anything
        /// changed.
        /// </summary>
        private ICollectionView previousSeriesViewModels;

        /// <summary>
        /// Source-less path resolved against the X axis's DataContext, so it starts at the
        /// ContentViewModel of the MainViewModel the chart is bound to.
        /// </summary>
        private const string XAxisMinimumValueBindingPath = nameof(MainViewModel.ContentViewModel) + "." +
                                                            nameof(MainViewModel.ContentViewModel.CurrentViewBeginTimestamp);

        private const string XAxisMaximumValueBindingPath = nameof(MainViewModel.ContentViewModel) + "." +
                                                            nameof(MainViewModel.ContentViewModel.CurrentViewEndTimestamp);

        private XamDataChart Chart => AssociatedObject;

        /// <summary>
        /// A direct cast, so it throws when the chart's DataContext is anything other than a
        /// MainViewModel.
        /// </summary>
        public MainViewModel MainViewModel => (MainViewModel)AssociatedObject.DataContext;

        /// <summary>
        /// Yields an empty sequence when no view is set. Items in the view that are not
        /// DataSeriesViewModel are skipped.
        /// </summary>
        private IEnumerable<DataSeriesViewModel> AllSourceViewModels => SeriesViewModels?.OfType<DataSeriesViewModel>() ??  Array.Empty<DataSeriesViewModel>();

        protected override void Initialize()
        {
            // AddAllViewModels skips view models already in currentViewModels, so items the
            // property callback added before attach are not added a second time.
            AddAllViewModels();

            if (SeriesViewModels != null)
            {
                // Removing before adding keeps a single subscription when the property callback
                // has already subscribed to this same view.
                SeriesViewModels.CollectionChanged -= SeriesViewModelsOnCollectionChanged;
                SeriesViewModels.CollectionChanged += SeriesViewModelsOnCollectionChanged;
            }
        }

        protected override void Uninitialize()
        {
            // Removes every series this behavior built, plus the axes that no remaining series
            // still uses.
            RemoveAllViewModels();

            if (SeriesViewModels != null)
            {
                SeriesViewModels.CollectionChanged -= SeriesViewModelsOnCollectionChanged;
            }
        }

        public ICollectionView SeriesViewModels
        {
            get { return (ICollectionView)GetValue(SeriesViewModelsProperty); }
            set { SetValue(SeriesViewModelsProperty, value); }
        }

        private static void OnSeriesViewModelsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (MainChartDynamicDataSeriesBindingBehavior)d;

            // Inside the callback, SeriesViewModels already returns the new value.
            // AddAllViewModels below therefore reads the new view, while the stored field still
            // points at the old one.
            var previousValue = behavior.previousSeriesViewModels;
            var newValue = e.NewValue as ICollectionView;

            // Don't do anything if the new value is the same as the old value (eg. hot reload)
            if (ReferenceEquals(newValue, previousValue))
            {
                return;
            }

            // Remove existing view models visualization because they don't belong to the collection view anymore.
            behavior.RemoveAllViewModels();

            // Add all view models in the collection view to the chart.
            behavior.AddAllViewModels();

            // Remove previous event handler
            if (previousValue != null)
            {
                previousValue.CollectionChanged -= behavior.SeriesViewModelsOnCollectionChanged;
            }

            // Add new event handler
            if (newValue != null)
            {
                newValue.CollectionChanged += behavior.SeriesViewModelsOnCollectionChanged;
            }

            // Update previous value to keep track of property changes
            behavior.previousSeriesViewModels = newValue;
        }

        public MetricDataSeriesNotificationSource MetricDataSeriesNotificationSource
        {
            get { return (MetricDataSeriesNotificationSource)GetValue(MetricDataSeriesNotificationSourceProperty); }
            set { SetValue(MetricDataSeriesNotificationSourceProperty, value); }
        }

        /// <summary>
        /// Moves both event subscriptions from the old notification source to the new one. A null
        /// on either side is skipped.
        /// </summary>
        private static void OnMetricDataSeriesNotificationSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (MainChartDynamicDataSeriesBindingBehavior)d;

            var oldValue = e.OldValue as MetricDataSeriesNotificationSource;
            if (oldValue != null)
            {
                oldValue.SortOrderChanged -= behavior.MetricDataSeriesSortOrderChangedEventHandler;
                oldValue.SelectionChanged -= behavior.MetricDataSeriesSelectionChangedEventHandler;
            }

            var newValue = e.NewValue as MetricDataSeriesNotificationSource;
            if (newValue != null)
            {
                newValue.SortOrderChanged += behavior.MetricDataSeriesSortOrderChangedEventHandler;
                newValue.SelectionChanged += behavior.MetricDataSeriesSelectionChangedEventHandler;
            }
        }

        private void MetricDataSeriesSortOrderChangedEventHandler(object sender, EventArgs e)
        {
            UpdateSeriesZIndexesFromSortOrderAndSelectionStatus();
        }

        private void MetricDataSeriesSelectionChangedEventHandler(object sender, EventArgs e)
        {
            // Update thickness from isSelected
            foreach (var series in Chart.GetAllSeriesWithInfos().Where(x => x.Series.IsChartSeriesKindOf(ChartSeriesKind.Ping, ChartSeriesKind.Performance)))
            {
                series.Series.Thickness = series.ViewModel.VisualState.IsSelected ? 2 : 1;
            }

            UpdateSeriesZIndexesFromSortOrderAndSelectionStatus();
        }

        public TrendLineType TrendLineType
        {
            get { return (TrendLineType)GetValue(TrendLineTypeProperty); }
            set { SetValue(TrendLineTypeProperty, value); }
        }

        private void TrendLineTypePropertyChanged(TrendLineType oldValue, TrendLineType newValue)
        {

        }

        public int TrendLinePeriod
        {
            get { return (int)GetValue(TrendLinePeriodProperty); }
            set { SetValue(TrendLinePeriodProperty, value); }
        }

        private void TrendLinePeriodPropertyChanged(int oldValue, int newValue)
        {

        }

        public bool ShowTrendLinesWithoutMetrics
        {
            get { return (bool)GetValue(ShowTrendLinesWithoutMetricsProperty); }
            set { SetValue(ShowTrendLinesWithoutMetricsProperty, value); }
        }

        private void ShowTrendLinesWithoutMetricsPropertyChanged(bool oldValue, bool newValue)
        {
            
        }

        public bool ShowPerformanceStandardDeviationRangeArea
        {
            get { return (bool)GetValue(ShowPerformanceStandardDeviationRangeAreaProperty); }
            set { SetValue(ShowPerformanceStandardDeviationRangeAreaProperty, value); }
        }

        private static void ShowPerformanceStandardDeviationRangeAreaPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (MainChartDynamicDataSeriesBindingBehavior)d;
            behavior.ShowStandardDeviationRangeAreaPropertyChanged(MetricKind.Performance, (bool)e.NewValue);
        }

        public bool ShowPingStandardDeviationRangeArea
        {
            get { return (bool)GetValue(ShowPingStandardDeviationRangeAreaProperty); }
            set { SetValue(ShowPingStandardDeviationRangeAreaProperty, value); }
        }

        private static void ShowPingStandardDeviationRangeAreaPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (MainChartDynamicDataSeriesBindingBehavior)d;
            behavior.ShowStandardDeviationRangeAreaPropertyChanged(MetricKind.Ping, (bool)e.NewValue);
        }

        private void ShowStandardDeviationRangeAreaPropertyChanged(MetricKind metricKind, bool show)
        {
            if (show)
            {
                // Adds range series only for value series that lack one, so switching the flag on
                // twice does not create duplicates.
                AddMissingStandardDeviationRangeAreaSeries(metricKind);
            }
            else
            {
                RemoveStandardDeviationRangeAreaSeries(metricKind);
            }
        }

        private void AddMissingStandardDeviationRangeAreaSeries(MetricKind metricKind)
        {
            var allChartSeriesEntries = Chart.GetAllSeriesWithInfos();

            // Only Performance and Ping map to a value series kind. Any other kind throws here,
            // before the chart is changed.
            var valueChartSeriesKind = metricKind switch
            {
                MetricKind.Performance => ChartSeriesKind.Performance,
                MetricKind.Ping => ChartSeriesKind.Ping,
                _ => throw new ArgumentOutOfRangeException(nameof(metricKind), metricKind, null)
            };

            var existingAreaSeries = allChartSeriesEntries
                .Where(x => x.MetricKind == metricKind)
                .Where(x => x.ChartSeriesKind == ChartSeriesKind.AggregationStandardDeviationRange)
                .ToList();

            var candidates = allChartSeriesEntries
                .Where(x => x.MetricKind == metricKind)
                .Where(x => x.ChartSeriesKind == valueChartSeriesKind)
                .ToList();

            foreach (var candidate in candidates)
            {
                // A range series counts as existing only when it points at the same view model
                // instance (by reference) and has the same metric kind as the candidate.
                var alreadyExists = existingAreaSeries.Any(a =>
                    ReferenceEquals(a.ViewModel, candidate.ViewModel) &&
                    a.MetricKind == candidate.MetricKind);

                if (alreadyExists)
                    continue;

                var chartSeriesInfo = new ChartSeriesInfo(ChartSeriesKind.AggregationStandardDeviationRange, candidate.ViewModel);
                // Goes through AddSeries, so the new area gets the same axes, bindings and tooltip
                // as the others. Its z-index is set one below the matching value series.
                AddSeries(new RangeAreaSeries(), chartSeriesInfo);
            }
        }

        private void RemoveStandardDeviationRangeAreaSeries(MetricKind metricKind)
        {
            var chartSeriesEntriesOfMetricKind = Chart.GetAllSeriesWithInfos();

            // Removes only the range areas of the given metric kind. The value series and their
            // axes stay on the chart.
            var series = chartSeriesEntriesOfMetricKind.Where(x => x.MetricKind == metricKind && x.ChartSeriesKind == ChartSeriesKind.AggregationStandardDeviationRange).Select(x => x.Series).ToList();
            Chart.Series.RemoveRange(series);
        }

        private void SeriesViewModelsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Items that are not DataSeriesViewModel are ignored, both here and in the
                    // Remove branch.
                    foreach (var newItem in e.NewItems.OfType<DataSeriesViewModel>())
                    {
                        AddViewModel(newItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in e.OldItems.OfType<DataSeriesViewModel>())
                    {
                        RemoveViewModel(oldItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                // Replace and Reset rebuild everything from the current contents of the view
                // instead of diffing against the old items.
                case NotifyCollectionChangedAction.Reset:
                    RemoveAllViewModels();
                    AddAllViewModels();
                    break;
                default:
                    // Any other action, such as Move, throws here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void AddAllViewModels()
        {
            foreach (var viewModel in AllSourceViewModels.Where(x => !currentViewModels.Contains(x)))
            {
                AddViewModel(viewModel);
            }
        }

        private void RemoveAllViewModels()
        {
            // Enumerates a copy because RemoveViewModel removes from currentViewModels, and
            // enumerating the live list while it changes would throw.
            foreach (var viewModel in currentViewModels.ToList())
            {
                RemoveViewModel(viewModel);
            }
        }

        private void AddViewModel(DataSeriesViewModel viewModel)
        {
            // Recorded before any series exists, so AddAllViewModels treats this view model as
            // present from this point on.
            currentViewModels.Add(viewModel);

            Series series;

            // User counts get only an area series: there are no trend lines and no standard
            // deviation range for them.
            if (viewModel.IsUserCount)
            {
                series = new AreaSeries();
                AddSeries(series, new ChartSeriesInfo(ChartSeriesKind.UserCount, viewModel));
                return;
            }

            // Any metric kind other than Performance is drawn as a Ping series.
            var mainVisualizationKind = viewModel.MetricSerie.MetricKind == MetricKind.Performance
                ? ChartSeriesKind.Performance
                : ChartSeriesKind.Ping;

            series = new LineSeries();
            AddSeries(series, new ChartSeriesInfo(mainVisualizationKind, viewModel));

            // LineSeries is an AnchoredCategorySeries, so this branch runs for every line built
            // above. It runs after AddSeries, so the TrendLineBrush binding set inside it replaces
            // the TrendLineBrush value assigned in AddSeries.
            if (series is AnchoredCategorySeries anchoredCategorySeries)
            {
                SetupTrendLinesFor(anchoredCategorySeries, viewModel);
            }

            // Each flag applies only to its own kind. For example, with only
            // ShowPingStandardDeviationRangeArea set, a Performance view model gets no range area.
            var showStandardDeviationRangeArea = (this.ShowPerformanceStandardDeviationRangeArea && mainVisualizationKind.IsPerformance()) ||
                                                 (this.ShowPingStandardDeviationRangeArea && mainVisualizationKind.IsPing());

            if (showStandardDeviationRangeArea)
            {
                var chartSeriesInfo = new ChartSeriesInfo(ChartSeriesKind.AggregationStandardDeviationRange, viewModel);
                // Added after the line series, so AddSeries finds that line and places the area
                // one z-index below it.
                AddSeries(new RangeAreaSeries(), chartSeriesInfo);
            }
        }

        private void SetupTrendLinesFor(AnchoredCategorySeries series, DataSeriesViewModel viewModel)
        {
            // One-way bindings to this behavior: changing TrendLineType or TrendLinePeriod updates
            // every line series at once.
            var trendLineTypeBinding = new Binding(nameof(TrendLineType))
            {
                Source = this,
                Mode = BindingMode.OneWay
            };

            BindingOperations.SetBinding(series, AnchoredCategorySeries.TrendLineTypeProperty, trendLineTypeBinding);

            var trendLinePeriodBinding = new Binding(nameof(TrendLinePeriod))
            {
                Source = this,
                Mode = BindingMode.OneWay
            };

            BindingOperations.SetBinding(series, AnchoredCategorySeries.TrendLinePeriodProperty, trendLinePeriodBinding);

            var lightnessConverter = new ColorStringToModifiedLightnessColorBrushConverter();
            // The trend line color comes from the metric's own color, passed through the lightness
            // converter with parameter 0.05. It follows later changes to the color string.
            var trendLineBrushBinding = new Binding(nameof(viewModel.MetricSerie.Color))
            {
                Source = viewModel.MetricSerie,
                Mode = BindingMode.OneWay,
                Converter = lightnessConverter,
                ConverterParameter = 0.05
            };

            BindingOperations.SetBinding(series, AnchoredCategorySeries.TrendLineBrushProperty, trendLineBrushBinding);

            // Sets a dashed 2-on, 2-off pattern with flat caps and thickness 2 for the trend line.
            series.TrendLineDashArray = new DoubleCollection(new[] { 2.0, 2.0 });
            series.TrendLineDashCap = PenLineCap.Flat;
            series.TrendLineThickness = 2;
        }

        private void AddSeries(Series series, ChartSeriesInfo chartSeriesInfo)
        {
            // The Tag carries the series kind and view model, which later lookups by kind and by
            // view model match against.
            series.Tag = chartSeriesInfo;

            var viewModel = chartSeriesInfo.ViewModel;

            // The tooltip dictionary is loaded anew for each series, and the tooltip element is
            // taken from it.
            var tooltip = ResourceDictionaryExtensions.LoadResourceDictionary("Views/DataChartSeriesToolTip.xaml")
                .GetResource<UIElement>("DataPointViewModelToolTip");
            series.ToolTip = tooltip;

            var visibilityBinding = new Binding(nameof(viewModel.VisualState.HidingVisibility))
            {
                Source = viewModel.VisualState
            };
            // Series visibility follows VisualState.HidingVisibility, so hiding a view model hides
            // every series built for it.
            BindingOperations.SetBinding(series, UIElement.VisibilityProperty, visibilityBinding);

            if (series is HorizontalAnchoredCategorySeries horizontalAnchoredCategorySeries)
            {
                // Each series gets a newly created hidden X axis. The Y axis is shared with other
                // series that have an equal ResultValueSpecification.
                var (xAxis, yAxis) = GetAxes(viewModel);
                horizontalAnchoredCategorySeries.XAxis = xAxis;
                horizontalAnchoredCategorySeries.YAxis = yAxis;

                horizontalAnchoredCategorySeries.XAxis.ItemsSource = viewModel.DataPoints;

                horizontalAnchoredCategorySeries.ValueMemberPath = nameof(DataPointViewModel.YValue);
                horizontalAnchoredCategorySeries.TrendLineBrush = series.Brush;
            }
            else if (series is HorizontalRangeCategorySeries horizontalRangeCategorySeries)
            {
                var (xAxis, yAxis) = GetAxes(viewModel);
                horizontalRangeCategorySeries.XAxis = xAxis;
                horizontalRangeCategorySeries.YAxis = yAxis;

                horizontalRangeCategorySeries.XAxis.ItemsSource = viewModel.DataPoints;

                // The range area plots each data point between YValueStandardDeviationMin and
                // YValueStandardDeviationMax.
                horizontalRangeCategorySeries.HighMemberPath = nameof(DataPointViewModel.YValueStandardDeviationMax);
                horizontalRangeCategorySeries.LowMemberPath = nameof(DataPointViewModel.YValueStandardDeviationMin);
            }

            series.ItemsSource = viewModel.DataPoints;
            series.Title = viewModel.MetricSerie.DisplayName;
            // The brush is set after the axis branches above, so the TrendLineBrush assigned there
            // still reads the brush the series had before this line.
            series.Brush = colorStringToBrushConverter.Convert(viewModel.MetricSerie.Color);
            series.ShowDefaultTooltip = true;

            // Ping lines get a thin dashed stroke and no markers. The branches are checked in
            // order, so a Ping series never reaches the MultiBinding branch.
            if (viewModel.MetricSerie.MetricKind == MetricKind.Ping &&
                series is HorizontalAnchoredCategorySeries horizontalAnchoredCategorySeriesForPing)
            {
                horizontalAnchoredCategorySeriesForPing.DashArray = new DoubleCollection(new[] { 1.6, 0.9 });
                horizontalAnchoredCategorySeriesForPing.DashCap = PenLineCap.Flat;
                horizontalAnchoredCategorySeriesForPing.Thickness = 1;
                horizontalAnchoredCategorySeriesForPing.MarkerType = MarkerType.None;
            }
            else if (viewModel.IsUserCount && series is AreaSeries areaSeriesForUserCounts)
            {
                areaSeriesForUserCounts.MarkerType = MarkerType.None;
                // Thickness 0 leaves only the filled area of the user count, with no outline.
                areaSeriesForUserCounts.Thickness = 0;
            }
            else if (series is HorizontalAnchoredCategorySeries horizontalAnchoredCategorySeriesRegular)
            {
                // Markers are circles for aggregated series and diamonds otherwise. The
                // MultiBinding switches them to None according to TrendLineType and
                // ShowTrendLinesWithoutMetrics.
                var markerTypeBinding = GetInitializedTrendLineShowWithoutMetricsBinding(viewModel.IsAggregated ? MarkerType.Circle : MarkerType.Diamond, MarkerType.None);
                BindingOperations.SetBinding(horizontalAnchoredCategorySeriesRegular, MarkerSeries.MarkerTypeProperty, markerTypeBinding);

                // The key includes the brush just set at the series, and the binding switches
                // between that brush and Transparent. Once this binding is set, Brush follows the
                // converter and is no longer the fixed value.
                var brushBinding = GetInitializedTrendLineShowWithoutMetricsBinding(horizontalAnchoredCategorySeriesRegular.Brush, Brushes.Transparent);
                BindingOperations.SetBinding(horizontalAnchoredCategorySeriesRegular, Series.BrushProperty, brushBinding);

                horizontalAnchoredCategorySeriesRegular.Thickness = 1;

                horizontalAnchoredCategorySeriesRegular.MarkerBrush = series.Brush;
                horizontalAnchoredCategorySeriesRegular.MarkerOutline = Brushes.Transparent;
            }
            else if (series is RangeAreaSeries rangeAreaSeries)
            {
                rangeAreaSeries.Opacity = 0.5;
                rangeAreaSeries.Outline = Brushes.Transparent;

                // A null title becomes just the suffix, because the null-conditional call feeds
                // null into the concatenation.
                series.Title = series.Title?.ToString() + " (standard deviation range)";
            }

            Chart.Series.Add(series);

            // Add to front
            int maxZIndex = Chart.Series.Select(Panel.GetZIndex).Max();
            int zIndex = 0;

            if (viewModel.IsUserCount)
            {
                // User counts go to -1, behind series left at the default of 0.
                zIndex = -1;
            }
            else if (series is RangeAreaSeries)
            {
                // Looks for a Performance or Ping series of the same view model. The area is
                // placed one step below it, or at 0 when there is none.
                var foundSomeSeriesContainingSameViewModel = Chart.Series
                    .FirstOrDefault(x => x.IsVisualizingViewModel(viewModel, ChartSeriesKind.Performance, ChartSeriesKind.Ping));

                zIndex = foundSomeSeriesContainingSameViewModel != null
                    ? Panel.GetZIndex(foundSomeSeriesContainingSameViewModel) - 1
                    : 0;
            }
            else
            {
                zIndex = maxZIndex + 2;
            }

            Panel.SetZIndex(series, zIndex);
        }

        /// <summary>
        /// The MultiBinding comes from this behavior's cache keyed by the pair of values. A null value is
        /// replaced by a fresh object, so such a key never matches an earlier one and always builds
        /// a new binding.
        /// </summary>
        private MultiBinding GetInitializedTrendLineShowWithoutMetricsBinding<TValue>(TValue showMetricsValue, TValue hideMetricsValue)
        {
            // Value types are boxed, so equal pairs such as (Diamond, None) from two
            // non-aggregated series produce equal keys and share one MultiBinding.
            var key = (showMetricsValue: (object)showMetricsValue ?? new object(), hideMetricsValue: (object)hideMetricsValue ?? new object());
            return TrendLineShowWithoutMetricsBindingCache.GetOrAdd(key, k =>
            {
                return CreateInitializedTrendLineShowWithoutMetricsBinding(k.ShowMetricsValue, k.HideMetricsValue);
            });
        }

        private MultiBinding CreateInitializedTrendLineShowWithoutMetricsBinding(object showMetricsValue, object hideMetricsValue)
        {
            // The converter chooses between the two stored values from the two inputs bound below.
            var converter = new TrendLineShowWithoutMetricsToValueMultiConverter
            {
                ShowMetricsValue = showMetricsValue,
                HideMetricsValue = hideMetricsValue
            };

            var multiBinding = new MultiBinding
            {
                Converter = converter,
                Mode = BindingMode.OneWay
            };

            // Add source bindings
            var trendLineTypeBinding = new Binding(nameof(TrendLineType))
            {
                Source = this
            };

            // The converter receives the bound values by position: TrendLineType comes first and
            // ShowTrendLinesWithoutMetrics second.
            multiBinding.Bindings.Add(trendLineTypeBinding);

            var showTrendLinesWithoutMetricsBinding = new Binding(nameof(ShowTrendLinesWithoutMetrics))
            {
                Source = this
            };

            multiBinding.Bindings.Add(showTrendLinesWithoutMetricsBinding);

            return multiBinding;
        }

        private void RemoveViewModel(DataSeriesViewModel viewModel)
        {
            currentViewModels.Remove(viewModel);

            // Collects every series of this view model, whatever its kind: value, range area or
            // user count.
            var series = Chart.Series.Where(x => x.IsVisualizingViewModel(viewModel)).ToList();
            // The axes are captured before removal, because after the series are gone they can no
            // longer be found through them.
            var axes = series.SelectMany(x => x.GetAxes()).ToList();

            Chart.Series.RemoveRange(series);

            // First get all axes actually used outside of removed series.
            // Then, remove axes no longer used.
            var allUsedAxes = Chart.Series.SelectMany(s => s.GetAxes()).ToList();
            // An axis that a remaining series still uses, such as a shared Y axis, stays on the
            // chart.
            var unusedAxes = axes.Where(x => !allUsedAxes.Contains(x)).ToList();
            Chart.Axes.RemoveRange(unusedAxes);
        }

        private void UpdateSeriesZIndexesFromSortOrderAndSelectionStatus()
        {
            if (SeriesViewModels == null)
            {
                return;
            }

            var viewModels = SeriesViewModels.OfType<DataSeriesViewModel>().ToList();

            // Builds one order from back to front: user counts first, then Performance, then Ping.
            // Within each group, the highest RuntimeSortOrder comes first and so is drawn furthest
            // back.
            var userCountSeries = viewModels
                .Where(x => x.MetricSerie.MetricKind == MetricKind.UserCount)
                .OrderByDescending(x => x.VisualState.RuntimeSortOrder);
            var performanceSeries = viewModels
                .Where(x => x.MetricSerie.MetricKind == MetricKind.Performance)
                .OrderByDescending(x => x.VisualState.RuntimeSortOrder);
            var pingSeries = viewModels
                .Where(x => x.MetricSerie.MetricKind == MetricKind.Ping)
                .OrderByDescending(x => x.VisualState.RuntimeSortOrder);

            var allSeriesSortedByZIndex = userCountSeries
                .Concat(performanceSeries)
                .Concat(pingSeries);

            var index = 0;

            foreach (var viewModel in allSeriesSortedByZIndex)
            {
                var series = Chart.Series.Where(x => x.IsVisualizingViewModel(viewModel));

                foreach (var singleSeries in series)
                {
                    // Within one view model's slot, value series sit above the standard deviation
                    // area, which sits above the min/max area. Any other kind adds 0.
                    var increaseZIndexValue = singleSeries.GetSeriesKind() switch
                    {
                        ChartSeriesKind.Performance => 3,
                        ChartSeriesKind.Ping => 3,
                        ChartSeriesKind.UserCount => 3,
                        ChartSeriesKind.AggregationStandardDeviationRange => 2,
                        ChartSeriesKind.AggregationMinMaxRange => 1,
                        _ => 0
                    };

                    var newZIndex = index + increaseZIndexValue;

                    if (viewModel.VisualState.IsSelected)
                    {
                        // Selection adds 1000, which lifts selected series above all unselected
                        // ones as long as fewer than 100 view models take slots of 10.
                        newZIndex += 1000;
                    }

                    Panel.SetZIndex(singleSeries, newZIndex);
                }

                // Each view model takes a slot of 10. For example, the second view model has index
                // 10, so its line gets 13, its standard deviation area 12, and, when selected, its
                // line gets 1013.
                index += 10;
            }
        }

        private (TimeAxisBase XAxis, NumericYAxis YAxis) GetAxes(DataSeriesViewModel viewModel)
        {
            var xAxis = GetXAxis(viewModel);
            var yAxis = GetYAxis(viewModel);

            return (xAxis, yAxis);
        }

        private TimeAxisBase GetXAxis(DataSeriesViewModel viewModel)
        {
            // Creates the single visible primary time axis once, the first time any series needs
            // an X axis.
            if (Chart.Axes.None(x => x is TimeAxisBase && x.Name == "PrimaryXAxis"))
            {
                var primaryXAxis = CreateXAxis(viewModel, true);
                Chart.Axes.Add(primaryXAxis);
            }

            // A fresh hidden axis is created for every series, even when the primary axis already
            // exists. RemoveViewModel drops it again once no series uses it.
            var xAxis = CreateXAxis(viewModel, false);
            Chart.Axes.Add(xAxis);

            return xAxis;
        }

        private TimeAxisBase CreateXAxis(DataSeriesViewModel viewModel, bool getPrimaryXAxis)
        {
            var result = new TimeXAxis();

            if (getPrimaryXAxis)
            {
                result.Name = "PrimaryXAxis";
            }
            else
            {
                result.Tag = viewModel;
            }

            result.Visibility = getPrimaryXAxis ? Visibility.Visible : Visibility.Collapsed;

            // Label visibility matches the axis visibility, so the hidden per-series axes draw no
            // labels.
            result.LabelSettings = new AxisLabelSettings
            {
                Visibility = result.Visibility
            };

            void CreateTimeXAxisLabelFormatsAndIntervals()
            {
                // Only the primary axis gets label formats and intervals. The per-series axes
                // return here without any.
                if (getPrimaryXAxis is false)
                {
                    return;
                }

                if (result is not TimeXAxis primaryXAxis)
                {
                    return;
                }

                // Formats and intervals are added in ascending Range order, from zero up to 365
                // times 2000 days. Each entry pairs a format or interval with the span it is tied
                // to.
                primaryXAxis.LabelFormats.Add(new TimeAxisLabelFormat { Format = "HH:mm", Range = TimeSpan.Zero });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 15, IntervalType = TimeAxisIntervalType.Minutes, Range = TimeSpan.Zero });

                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 1, IntervalType = TimeAxisIntervalType.Hours, Range = TimeSpan.FromHours(1) });

                primaryXAxis.LabelFormats.Add(new TimeAxisLabelFormat { Format = "dd MMM HH:mm", Range = TimeSpan.FromDays(1.1) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 6, IntervalType = TimeAxisIntervalType.Hours, Range = TimeSpan.FromDays(1) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 12, IntervalType = TimeAxisIntervalType.Hours, Range = TimeSpan.FromDays(4) });

                primaryXAxis.LabelFormats.Add(new TimeAxisLabelFormat { Format = "dd MMM yy", Range = TimeSpan.FromDays(5) });

                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 1, IntervalType = TimeAxisIntervalType.Days, Range = TimeSpan.FromDays(5) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 2, IntervalType = TimeAxisIntervalType.Days, Range = TimeSpan.FromDays(10) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 3, IntervalType = TimeAxisIntervalType.Days, Range = TimeSpan.FromDays(15) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 4, IntervalType = TimeAxisIntervalType.Days, Range = TimeSpan.FromDays(20) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 5, IntervalType = TimeAxisIntervalType.Days, Range = TimeSpan.FromDays(25) });

                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 1, IntervalType = TimeAxisIntervalType.Weeks, Range = TimeSpan.FromDays(30) });

                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 2, IntervalType = TimeAxisIntervalType.Weeks, Range = TimeSpan.FromDays(60) });

                primaryXAxis.LabelFormats.Add(new TimeAxisLabelFormat { Format = "MMM yyyy", Range = TimeSpan.FromDays(90) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 3, IntervalType = TimeAxisIntervalType.Weeks, Range = TimeSpan.FromDays(90) });

                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 1, IntervalType = TimeAxisIntervalType.Months, Range = TimeSpan.FromDays(180) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 2, IntervalType = TimeAxisIntervalType.Months, Range = TimeSpan.FromDays(365) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 4, IntervalType = TimeAxisIntervalType.Months, Range = TimeSpan.FromDays(365 * 2) });

                primaryXAxis.LabelFormats.Add(new TimeAxisLabelFormat { Format = "yyyy", Range = TimeSpan.FromDays(365 * 3) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 4, IntervalType = TimeAxisIntervalType.Months, Range = TimeSpan.FromDays(365 * 3) });

                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 1, IntervalType = TimeAxisIntervalType.Years, Range = TimeSpan.FromDays(365 * 5) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 2, IntervalType = TimeAxisIntervalType.Years, Range = TimeSpan.FromDays(365 * 10) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 3, IntervalType = TimeAxisIntervalType.Years, Range = TimeSpan.FromDays(365 * 20) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 5, IntervalType = TimeAxisIntervalType.Years, Range = TimeSpan.FromDays(365 * 40) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 10, IntervalType = TimeAxisIntervalType.Years, Range = TimeSpan.FromDays(365 * 100) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 100, IntervalType = TimeAxisIntervalType.Years, Range = TimeSpan.FromDays(365 * 1000) });
                primaryXAxis.Intervals.Add(new TimeAxisInterval { Interval = 1000, IntervalType = TimeAxisIntervalType.Years, Range = TimeSpan.FromDays(365 * 2000) });
            }

            CreateTimeXAxisLabelFormatsAndIntervals();

            // Only the per-series axes get data, read through DataPointViewModel.XValue. The
            // primary axis has no ItemsSource, and only the minimum and maximum bindings below set
            // its span.
            if (getPrimaryXAxis == false)
            {
                result.DateTimeMemberPath = nameof(DataPointViewModel.XValue);
                result.ItemsSource = viewModel.DataPoints;
            }

            // Both kinds of axis bind their minimum and maximum to the same view begin and end
            // timestamps, which keeps the hidden axes aligned with the visible one.
            var minimumValueBinding = new Binding(XAxisMinimumValueBindingPath)
            {
                Mode = BindingMode.OneWay
            };

            BindingOperations.SetBinding(result, TimeAxisBase.MinimumValueProperty, minimumValueBinding);

            var maximumValueBinding = new Binding(XAxisMaximumValueBindingPath)
            {
                Mode = BindingMode.OneWay
            };

            BindingOperations.SetBinding(result, TimeAxisBase.MaximumValueProperty, maximumValueBinding);

            return result;
        }

        private NumericYAxis GetYAxis(DataSeriesViewModel viewModel)
        {
            var metricSerie = viewModel.MetricSerie;
            // A null specification becomes ResultValueSpecification.Empty, so all series without a
            // specification share one axis, and Equals has a non-null receiver.
            var spec = metricSerie.ResultValueSpecification ?? ResultValueSpecification.Empty;

            // Find existing axis with this value spec
            var result = Chart.Axes.OfType<NumericYAxis>()
                .FirstOrDefault(x => spec.Equals(x.Tag));

            if (result is not null)
            {
                return result;
            }

            // Setup new value specification axis
            result = new NumericYAxis
            {
                Tag = spec
            };

            // The axis reads its title, minimum and interval from its own Tag. Values that come
            // out null are set as NaN rather than null.
            ResultValueSpecificationBinding(result, Axis.TitleProperty, nameof(ResultValueSpecification.AxisLabel));

            // Axis labels go on the right only for AxisLocation.Right. Every other location puts
            // them on the left.
            var location = spec.AxisLocation == AxisLocation.Right ? AxisLabelsLocation.OutsideRight : AxisLabelsLocation.OutsideLeft;
            result.LabelSettings = new AxisLabelSettings
            {
                Location = location,
            };

            // Makes the major and minor grid strokes transparent.
            result.MajorStroke = new SolidColorBrush(Colors.Transparent);
            result.MinorStroke = new SolidColorBrush(Colors.Transparent);

            ResultValueSpecificationBinding(result, NumericAxisBase.MinimumValueProperty, nameof(ResultValueSpecification.AxisMinValue), double.NaN);
            BindYAxisMaximumValueProperty(result, spec);
            ResultValueSpecificationBinding(result, NumericAxisBase.IntervalProperty, nameof(ResultValueSpecification.AxisValueIncrement), double.NaN);

            Chart.Axes.Add(result);

            return result;
        }

        private void ResultValueSpecificationBinding(NumericYAxis yAxis, DependencyProperty dependencyProperty, string resultValueSpecificationPropertyName,
            object nullValue = null, IValueConverter converter = null)
        {
            // The path starts at Tag through a self-relative source, so these bindings follow
            // changes on the specification object stored in the axis.
            var valuePropertyBinding = new Binding("Tag." + resultValueSpecificationPropertyName)
            {
                RelativeSource = RelativeSource.Self,
                TargetNullValue = nullValue,
                Converter = converter
            };

            BindingOperations.SetBinding(yAxis, dependencyProperty, valuePropertyBinding);
        }

        /// <summary>
        /// Computes the Y axis maximum for one specification. It ignores the bound values and reads
        /// the view models held since it was constructed, so the bindings serve only to make it run
        /// again.
        /// </summary>
        public class YAxisMaximumValueBindingConverter : IMultiValueConverter
        {
            private MainViewModel mainViewModel;
            private ResultValueSpecification resultValueSpecification;

            public YAxisMaximumValueBindingConverter(MainViewModel mainViewModel, ResultValueSpecification resultValueSpecification)
            {
                this.mainViewModel = mainViewModel;
                this.resultValueSpecification = resultValueSpecification;
            }

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                if (resultValueSpecification.Id == Guid.Empty)
                {
                    return double.NaN;
                }

                var axisMaxValue = this.resultValueSpecification.AxisMaxValue;
                var yAxisMaximumValue = axisMaxValue ?? double.NaN;

                // Return maximum value in view
                if (!this.mainViewModel.YAxisMaximumValueAutoRange)
                {
                    // With auto range off, the result is the configured maximum, or NaN when none
                    // is set.
                    return yAxisMaximumValue;
                }

                // Takes the largest ResultValue over all metrics of view models whose
                // specification is this same instance and that are selected as active. The
                // appended NaN keeps the sequence non-empty, and Max only returns it when no other
                // value exists. For example, values 3.5 and 7.2 give 7.2.
                var maxValue = this.mainViewModel.ContentViewModel.MetricDataSeriesCollectionView.OfType<DataSeriesViewModel>()
                    .Where(x => x.MetricSerie.ResultValueSpecification == this.resultValueSpecification)
                    .Where(x => this.IsSelectedAndVisible(x.MetricSerie))
                    .ToList()
                    .SelectMany(x => x.Metrics)
                    .Select(x => x.ResultValue)
                    .Concat(new[] { float.NaN }).Max();

                // NaN means no matching metric was found, so the configured maximum (or NaN) is
                // used.
                if (float.IsNaN(maxValue))
                {
                    return yAxisMaximumValue;
                }

                // The configured maximum acts as a floor. With a configured value of 10, an
                // observed 7.2 gives 10 and an observed 12 gives 12. When no maximum is
                // configured, the comparison is false and the observed value is returned.
                if (maxValue < axisMaxValue)
                {
                    return yAxisMaximumValue;
                }

                return (double)maxValue;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            private bool IsSelectedAndVisible(MetricSerie metricSerie)
            {
                // A series counts only when its visual state is found and IsSelectedAsActive is
                // true.
                return this.mainViewModel.ContentViewModel.TryGetVisualStateViewModel(metricSerie, out var visualState) && visualState.IsSelectedAsActive;
            }
        }

        private void BindYAxisMaximumValueProperty(NumericYAxis yAxis, ResultValueSpecification resultValueSpecification)
        {
            // The view model is captured here once, and the converter keeps using this instance
            // for the life of the binding.
            var mainViewModel = (MainViewModel)Chart.DataContext;

            var binding = new Binding(nameof(ResultValueSpecification.AxisMaxValue))
            {
                Source = resultValueSpecification
            };

            var autoRangeBinding = new Binding(nameof(MainViewModel.YAxisMaximumValueAutoRange))
            {
                Source = mainViewModel
            };

            // This value is never read by the converter. It is bound so that a change in active
            // selection re-runs the maximum calculation.
            var hasChangedNotifyBinding = new Binding(nameof(ContentViewModel.VisualStateViewModelIsSelectedAsActiveHasChangedNotify))
            {
                Source = mainViewModel.ContentViewModel
            };

            // Concat yAxisMaximumValue and yAxisMaximumValueAutoRange
            // so Chart property can be set with the result of both properties.
            var multi = new MultiBinding
            {
                Mode = BindingMode.OneWay,
                Bindings = { binding, autoRangeBinding, hasChangedNotifyBinding },
                Converter = new YAxisMaximumValueBindingConverter(mainViewModel, resultValueSpecification)
            };

            // The axis maximum is then recalculated whenever the configured maximum, the
            // auto-range switch or the selection notification changes.
            BindingOperations.SetBinding(yAxis, NumericAxisBase.MaximumValueProperty, multi);
        }
    }
}
