/*
 * Draws a trend line for another chart series as an annotation layer. The layer resolves its
 * target from TargetSeries or, failing that, TargetSeriesName, and stores the result in
 * ActualTargetSeries. A change to that value makes the paired TrendLineLayerView move its trend
 * line manager from the old target's view to the new one's. The trend type and period are pushed
 * into that manager and the target series is re-rendered. The brush is derived here, and the view
 * copies it, with thickness and dashes, onto the manager's polyline whenever they change.
 */
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

using Infragistics.Controls.Charts.Util;

namespace Infragistics.Controls.Charts
{
    using DV = Infragistics.DeviceUtils;

    [HybridJavaSuppressWidget]
    [AutoModuleName("DataChartAnnotation")]
    public class TrendLineLayer : AnnotationLayer
    {
        /// <summary>
        /// Holds the layer's own ActualBrush as it stood the first time a target supplied the
        /// colour, so it can be restored once the target is gone; null until then.
        /// </summary>
        private Brush _originalActualBrush;

        #region Constructor

        public TrendLineLayer()
        {
            DefaultStyleKey = typeof(TrendLineLayer);
        }

        #endregion // Constructor

        #region Members

        #region TargetSeriesName

        /// <summary>
        /// Name sent with change notifications for TargetSeriesName; PropertyUpdatedOverride
        /// switches on it to re-resolve the target.
        /// </summary>
        internal const string TargetSeriesNamePropertyName = "TargetSeriesName";

        /// <summary>
        /// Identifies the <see cref="TargetSeriesName"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TargetSeriesNameProperty = DependencyProperty.Register(
            TargetSeriesNamePropertyName,
            typeof(string),
            typeof(TrendLineLayer),
            new PropertyMetadata(
                default(string),
                (sender, e) => ((TrendLineLayer)sender).RaisePropertyChanged(TargetSeriesNamePropertyName, e.OldValue, e.NewValue)));

        #endregion // TargetSeriesName

        #region TargetSeries

        /// <summary>
        /// Name for the explicitly assigned series; UpdateTargetSeries prefers that series over a
        /// name lookup when IsSeriesValid accepts it.
        /// </summary>
        internal const string TargetSeriesPropertyName = "TargetSeries";

        /// <summary>
        /// Identifies the <see cref="TargetSeries"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TargetSeriesProperty = DependencyProperty.Register(
            TargetSeriesPropertyName,
            typeof(Series),
            typeof(TrendLineLayer),
            new PropertyMetadata(
                default(Series),
                (sender, e) => ((TrendLineLayer)sender).RaisePropertyChanged(TargetSeriesPropertyName, e.OldValue, e.NewValue)));

        #endregion // TargetSeries

        #region ActualTargetSeries

        /// <summary>
        /// Name for the resolved series. That series is written by UpdateTargetSeries, or cleared
        /// when it leaves the viewer, and any change rebuilds the view's trend line manager.
        /// </summary>
        internal const string ActualTargetSeriesPropertyName = "ActualTargetSeries";

        /// <summary>
        /// Identifies the <see cref="ActualTargetSeries"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActualTargetSeriesProperty = DependencyProperty.Register(
            ActualTargetSeriesPropertyName,
            typeof(Series),
            typeof(TrendLineLayer),
            new PropertyMetadata(
                default(Series),
                (sender, e) => ((TrendLineLayer)sender).RaisePropertyChanged(ActualTargetSeriesPropertyName, e.OldValue, e.NewValue)));

        #endregion // ActualTargetSeries

        #region TrendLineType

        /// <summary>
        /// Identifies the <see cref="TrendLineType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TrendLineTypeProperty = DependencyProperty.Register(
            nameof(TrendLineType),
            typeof(TrendLineType),
            typeof(TrendLineLayer),
            new PropertyMetadata(
                TrendLineType.None,
                (sender, e) => ((TrendLineLayer)sender).RaisePropertyChanged(nameof(TrendLineType), e.OldValue, e.NewValue)));

        #endregion // TrendLineType

        #region TrendLinePeriod

        /// <summary>
        /// Identifies the <see cref="TrendLinePeriod"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TrendLinePeriodProperty = DependencyProperty.Register(
            nameof(TrendLinePeriod),
            typeof(int),
            typeof(TrendLineLayer),
            new PropertyMetadata(
                7,
                (sender, e) => ((TrendLineLayer)sender).RaisePropertyChanged(nameof(TrendLinePeriod), e.OldValue, e.NewValue)));

        #endregion // TrendLinePeriod

        #endregion // Members

        #region Properties

        /// <summary>
        /// Returns a value indicating whether the series serves as an annotation layer.
        /// </summary>
        public override bool IsAnnotationLayer => true;

        /// <summary>
        /// Determines whether the series is strictly a single line without fills.
        /// </summary>
        public override bool IsLineOnly => true;

        /// <summary>
        /// Typed reference to the view made by CreateView, set in OnViewCreated; the change
        /// handlers below reach the trend line manager through it.
        /// </summary>
        [TSSuppressSynthesizedInitializer]
        protected TrendLineLayerView TrendLineLayerView
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the series name targeted by the layer.
        /// </summary>
        public string TargetSeriesName
        {
            get { return (string)GetValue(TargetSeriesNameProperty); }
            set { SetValue(TargetSeriesNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the series instance targeted by the layer.
        /// </summary>
        [WFSuppressWidgetMember()]
        [JsonAPITreatAsRef()]
        public Series TargetSeries
        {
            get { return (Series)GetValue(TargetSeriesProperty); }
            set { SetValue(TargetSeriesProperty, value); }
        }

        /// <summary>
        /// Gets the series instance targeted by the layer.
        /// </summary>
        [WFSuppressWidgetMember()]
        [JsonAPITreatAsRef()]
        public Series ActualTargetSeries
        {
            get { return (Series)GetValue(ActualTargetSeriesProperty); }
            private set { SetValue(ActualTargetSeriesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the type of trend line
        /// </summary>
        [WidgetDefaultString("none")]
        public TrendLineType TrendLineType
        {
            get { return (TrendLineType)GetValue(TrendLineTypeProperty); }
            set { SetValue(TrendLineTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the trend period
        /// </summary>
        [WidgetDefaultNumber(7)]
        public int TrendLinePeriod
        {
            // Defaults to 7; the value reaches the manager when the view sets it up and on every
            // later change.
            get { return (int)GetValue(TrendLinePeriodProperty); }
            set { SetValue(TrendLinePeriodProperty, value); }
        }

        /// <summary>
        /// Determines whether the legend forwards interactions to the series to play a role in
        /// visualization.
        /// </summary>
        public override bool IsUsableInLegend => UseLegend && ActualTargetSeries != null;

        #endregion // Properties

        #region Overrides

        /// <summary>
        /// Supplies the instance type the base class uses when cloning this layer.
        /// </summary>
        protected override Series CreateCloneInstance()
        {
            return new TrendLineLayer();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Views of this layer are TrendLineLayerView instances, which own the trend line manager.
        /// </summary>
        protected override SeriesView CreateView()
        {
            return new TrendLineLayerView(this);
        }

        protected internal override void OnViewCreated(SeriesView view)
        {
            base.OnViewCreated(view);
            // Kept so the change handlers can call the view directly; they rely on it being set by
            // the time properties change.
            this.TrendLineLayerView = (TrendLineLayerView)view;
        }

        /// <summary>
        /// Re-renders this layer when the series that just rendered is its target, or when no
        /// target is resolved; it skips the render while ContentInfo reports the content as dirty.
        /// </summary>
        protected override void OnDependentSeriesRender(Series series, bool animate)
        {
            if (ActualTargetSeries == null || ActualTargetSeries == series)
            {
                if (!ContentInfo.IsDirty)
                    RenderSeries(animate);
            }
        }

        /// <summary>
        /// Rejects null, the layer itself, other annotation layers and stacked series, so a trend
        /// line never follows an annotation, including itself.
        /// </summary>
        protected override bool IsSeriesValid(Series series)
        {
            if (series == null)
                return false;

            if (series == this)
                return false;

            if (series.IsAnnotationLayer)
                return false;

            if (series.IsStacked)
                return false;

            return true;
        }

        protected internal override void RenderThumbnail(Rect viewportRect, RenderSurface surface)
        {
            base.RenderThumbnail(viewportRect, surface);

            // if for some reason the target thumbnail hasn't been renderered, render it.
            if (ActualTargetSeries != null && ActualTargetSeries.ThumbnailView == null)
            {
                ActualTargetSeries.RenderThumbnailFrame();
            }

            this.View.PrepSurface(surface);

            // The thumbnail view's SetupManager raises TargetThumbnailNeedsRender when it builds a
            // manager on the target's thumbnail view; clearing it after one re-render stops the
            // target being rendered again on later calls.
            TrendLineLayerView tlView = ThumbnailView as TrendLineLayerView;
            if (ActualTargetSeries != null && tlView.TargetThumbnailNeedsRender)
            {
                // because the thumbnail view is recreated every time it is rendered
                // the TrendLineManager is destroyed and recreated.
                // Since the target series thumbnail is rendered before this one,
                // we need to render again after the TrendLineManager is created.
                ActualTargetSeries.RenderThumbnailFrame();
                tlView.TargetThumbnailNeedsRender = false;
            }
        }

        /// <summary>
        /// Renders this layer, then the target series into the same surface under the same view
        /// identifier, so the target's alternate view, which holds the manager, is drawn too; the
        /// surface is prepared last.
        /// </summary>
        public override void RenderAlternateView(Rect viewportRect, Rect windowRect, RenderSurface surface, string viewIdentifier, double effectiveScalingRatio)
        {
            base.RenderAlternateView(viewportRect, windowRect, surface, viewIdentifier, effectiveScalingRatio);

            if (ActualTargetSeries != null)
            {
                ActualTargetSeries.RenderAlternateView(viewportRect, windowRect, surface, viewIdentifier, effectiveScalingRatio);
            }
            this.View.PrepAltSurface(surface);
        }

        /// <summary>
        /// With no target, a collection change may bring in the assigned or named series, so
        /// resolution is retried. With a target, it is cleared only if it was among the removed
        /// items, and no replacement is sought in the same call.
        /// </summary>
        protected override void OnSeriesCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnSeriesCollectionChanged(e);

            if (ActualTargetSeries == null)
            {
                UpdateTargetSeries();
            }
            else
            {
                if (e.OldItems != null &&
                    e.OldItems.Contains(ActualTargetSeries))
                {
                    ActualTargetSeries = null;
                }
            }
        }

        /// <summary>
        /// Maps each fitted or averaged TrendLineType to a fixed key string; None or any other
        /// value gives null.
        /// </summary>
        public string GetManagerIdentifier()
        {
            switch (this.TrendLineType)
            {
                case TrendLineType.CubicFit:
                    return "TrendLineLayer_CubicFit";
                case TrendLineType.CumulativeAverage:
                    return "TrendLineLayer_CumulativeAverage";
                case TrendLineType.ExponentialAverage:
                    return "TrendLineLayer_ExponentialAverage";
                case TrendLineType.ExponentialFit:
                    return "TrendLineLayer_ExponentialFit";
                case TrendLineType.LinearFit:
                    return "TrendLineLayer_LinearFit";
                case TrendLineType.LogarithmicFit:
                    return "TrendLineLayer_LogarithmicFit";
                case TrendLineType.ModifiedAverage:
                    return "TrendLineLayer_ModifiedAverage";
                case TrendLineType.PowerLawFit:
                    return "TrendLineLayer_PowerLawFit";
                case TrendLineType.QuadraticFit:
                    return "TrendLineLayer_QuadraticFit";
                case TrendLineType.QuarticFit:
                    return "TrendLineLayer_QuarticFit";
                case TrendLineType.QuinticFit:
                    return "TrendLineLayer_QuinticFit";
                case TrendLineType.SimpleAverage:
                    return "TrendLineLayer_SimpleAverage";
                case TrendLineType.WeightedAverage:
                    return "TrendLineLayer_WeightedAverage";
            }
            return null;
        }

        #region Private Manipulators

        /// <summary>
        /// Resolution order: a valid TargetSeries wins; otherwise the first valid series in
        /// SeriesViewer.Series whose Name equals TargetSeriesName (ordinal, case-sensitive);
        /// otherwise null. Example: TargetSeries unset, name "Sales", series [Sales stacked, Sales
        /// line] resolves to the line series, since the stacked one fails IsSeriesValid.
        /// </summary>
        private void UpdateTargetSeries()
        {
            Series target = null;
            if (TargetSeries != null && IsSeriesValid(TargetSeries))
            {
                target = TargetSeries;
            }
            else if (TargetSeriesName != null && SeriesViewer != null)
            {
                foreach (Series series in SeriesViewer.Series)
                {
                    if (IsSeriesValid(series) &&
                        TargetSeriesName.Equals(series.Name))
                    {
                        target = series;
                        break;
                    }
                }
            }
            ActualTargetSeries = target;
        }

        /// <summary>
        /// Runs when ActualTargetSeries changes. The view releases the old manager and builds one
        /// on the new target before that target is re-rendered with animation.
        /// </summary>
        private void OnTargetSeriesChanged(Series oldSeries, Series newSeries)
        {
            this.TrendLineLayerView.OnTargetSeriesChanged(oldSeries, newSeries);

            if (newSeries != null)
                newSeries.RenderSeries(true);

            // Legend items are reasserted because IsUsableInLegend depends on whether a target
            // exists.
            AssertLegendItems(ActualLegend, ActualLegend);
        }

        /// <summary>
        /// The change is ignored until both a target and a manager exist; SetupManager copies the
        /// current TrendLineType when it creates a manager, so the value is not lost. The target,
        /// whose view owns the manager, is re-rendered to apply it.
        /// </summary>
        private void OnTrendLineTypeChanged()
        {
            if (this.ActualTargetSeries != null &&
                this.TrendLineLayerView.TrendLineManager != null)
            {
                this.TrendLineLayerView.TrendLineManager.TrendLineType = this.TrendLineType;
                this.ActualTargetSeries.RenderSeries(true);
            }
        }

        /// <summary>
        /// Same pattern as the type change: the period reaches the manager only if one exists,
        /// otherwise SetupManager picks up TrendLinePeriod when it creates one.
        /// </summary>
        private void OnTrendLinePeriodChanged()
        {
            if (this.ActualTargetSeries != null)
            {
                ITrendLineManager mgr = this.TrendLineLayerView.TrendLineManager;
                if (mgr != null)
                {
                    mgr.TrendLinePeriod = this.TrendLinePeriod;
                    this.ActualTargetSeries.RenderSeries(true);
                }
            }
        }

        #endregion // Private Manipulators

        /// <summary>
        /// After the base updates index-based values, the thumbnail is told its appearance changed
        /// and the brush is derived again.
        /// </summary>
        protected override void UpdateIndexedProperties()
        {
            base.UpdateIndexedProperties();

            NotifyThumbnailAppearanceChanged();

            UpdateAppearanceSettings();
        }

        /// <summary>
        /// Picks a base brush, then applies the appearance shift. When UseIndex is false and a
        /// target exists, an explicit Brush wins, else the target's ActualBrush is borrowed.
        /// Example: Brush null, target ActualBrush blue, mode BrightnessShift: blue is brightened
        /// by ActualShiftAmount and becomes this layer's ActualBrush.
        /// </summary>
        protected override void UpdateAppearanceSettings()
        {
            base.UpdateAppearanceSettings();

            Brush actualBlending = ActualBrush;
            if (!this.UseIndex)
            {
                if (this.ActualTargetSeries != null)
                {
                    actualBlending = this.Brush != null ? this.Brush : this.ActualTargetSeries.ActualBrush;
                    // Saved only once, so a later call never replaces it with a brush this method
                    // already set.
                    if (this._originalActualBrush == null)
                    {
                        this._originalActualBrush = this.ActualBrush;
                    }

                }
                else if (this._originalActualBrush != null)
                {
                    actualBlending = this._originalActualBrush;
                }
            }
            
            // Auto is handled as a brightness shift; DashPattern and any other mode leave the
            // brush unchanged.
            switch (ActualAppearanceMode)
            {
                case AnnotationAppearanceMode.Auto:
                case AnnotationAppearanceMode.BrightnessShift:
                    actualBlending = this.TrendLineLayerView.GetBrightenedBrush(actualBlending, ActualShiftAmount);
                    break;
                case AnnotationAppearanceMode.SaturationShift:
                    actualBlending = this.TrendLineLayerView.GetSaturatedBrush(actualBlending, ActualShiftAmount);
                    break;
                case AnnotationAppearanceMode.OpacityShift:
                    actualBlending = this.TrendLineLayerView.GetOpacityShiftedBrush(actualBlending, ActualShiftAmount);
                    break;
                    
            }

            ActualBrush = actualBlending;
        }

        /// <summary>
        /// Dashing is this layer's default look; the shift amounts below are its defaults for the
        /// brightness, saturation and opacity modes.
        /// </summary>
        protected override AnnotationAppearanceMode GetDefaultAppearanceMode()
        {
            return AnnotationAppearanceMode.DashPattern;
        }

        protected override double GetDefaultBrightnessShift()
        {
            return 0.3;
        }

        protected override double GetDefaultSaturationShift()
        {
            return -0.4;
        }

        protected override double GetDefaultOpacityShift()
        {
            return 0.5;
        }

        /// <summary>
        /// No default dash unless the mode is DashPattern, so the colour-shift modes draw a solid
        /// line unless a dash array is set.
        /// </summary>
        protected override DoubleCollection GetDefaultDashArray()
        {
            if (ActualAppearanceMode != AnnotationAppearanceMode.DashPattern)
                return null;

            return GetDefaultDashPattern();
        }

        /// <summary>
        /// Built once per layer and reused: two entries of 5 converted to pixel units, giving equal
        /// dash and gap lengths.
        /// </summary>
        private DoubleCollection _defaultDashPattern;
        private DoubleCollection GetDefaultDashPattern()
        {
            if (_defaultDashPattern == null)
            {
                _defaultDashPattern = new DoubleCollection();
                _defaultDashPattern.Add(DV.ToPixelUnits(5));
                _defaultDashPattern.Add(DV.ToPixelUnits(5));
            }

            return _defaultDashPattern;
        }
        
        /// <summary>
        /// For ActualTargetSeries the order matters: the manager is rebuilt first, then the brush
        /// is derived from the new target, then ConfigurePolyline copies it onto the new polyline.
        /// SetupManager already styled that polyline, but before the brush changed. Stroke-related
        /// properties only need the polyline restyled.
        /// </summary>
        protected override void PropertyUpdatedOverride(object sender, string propertyName, object oldValue, object newValue)
        {
            base.PropertyUpdatedOverride(sender, propertyName, oldValue, newValue);

            switch (propertyName)
            {
                case SeriesViewerPropertyName:
                    // A new viewer means a new series list for the name lookup.
                    UpdateTargetSeries();
                    break;
                case TrendLineTypePropertyName:
                    OnTrendLineTypeChanged();
                    break;
                case TrendLinePeriodPropertyName:
                    OnTrendLinePeriodChanged();
                    break;
                case ActualTargetSeriesPropertyName:
                    OnTargetSeriesChanged((Series)oldValue, (Series)newValue);
                    UpdateAppearanceSettings();
                    this.TrendLineLayerView.ConfigurePolyline();
                    break;
                case TargetSeriesPropertyName:
                case TargetSeriesNamePropertyName:
                    UpdateTargetSeries();
                    break;
                case ActualThicknessPropertyName:
                case ActualDashArrayPropertyName:
                case ActualBrushPropertyName:
                case DashCapPropertyName:
                    this.TrendLineLayerView.ConfigurePolyline();
                    break;
                case UseItemWiseColorsPropertyName:
                    UpdateAppearanceSettings();
                    break;
            }
        }

        /// <summary>
        /// Adds the trend polyline's data after the base layer's visual data.
        /// </summary>
        protected override void ExportVisualDataOverride(object svd)
        {
            base.ExportVisualDataOverride (svd);
            this.TrendLineLayerView.ExportViewShapes(svd);
        }

        #endregion // Overrides
    }
}
