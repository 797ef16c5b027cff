/*
 * Hosts the trend line of a TrendLineLayer inside one of that layer's views. The view gets a trend
 * line manager from the matching view of the layer's target series (thumbnail, alternate by
 * identifier, or main), copies the layer's trend type and period into it, and puts the manager's
 * polyline on its root canvas. When the target changes, the view hands the manager back to the old
 * series' view and builds a new one. ConfigurePolyline copies the stroke settings from the layer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using Infragistics.Controls.Charts.Util;

namespace Infragistics.Controls.Charts
{
    public class TrendLineLayerView : AnnotationLayerView
    {
        #region Members

        /// <summary>
        /// Shared counter; each constructed view takes the current value as its _viewId and
        /// advances it.
        /// </summary>
        private static int _viewVersion = 0;
        private int _viewId;
        private Canvas _rootCanvas;

        #endregion // Members

        #region Properties

        protected TrendLineLayer Model
        {
            get;
            set;
        }

        [Weak()]
        internal ITrendLineManager TrendLineManager
        {
            get;
            set;
        }

        /// <summary>
        /// Set when a manager is created on the target's thumbnail view;
        /// TrendLineLayer.RenderThumbnail re-renders the target once and clears it.
        /// </summary>
        internal bool TargetThumbnailNeedsRender
        {
            get;
            set;
        }

        #endregion // Properties

        #region Constructor

        public TrendLineLayerView(TrendLineLayer model)
            : base(model)
        {
            Model = model;
            this._viewId = _viewVersion++;
        }

        #endregion // Constructor

        #region Overrides

        /// <summary>
        /// The polyline can only be added once a root canvas is known, so setup runs here as well
        /// as on target changes.
        /// </summary>
        public override void AttachUI(Canvas rootCanvas)
        {
            base.AttachUI(rootCanvas);
            this._rootCanvas = rootCanvas;
            SetupManager();
        }

        #endregion // Overrides

        #region Methods

        #region Internal Methods

        /// <summary>
        /// A manager is created only when none exists and a target is resolved. The polyline is
        /// added whenever both a manager and a canvas exist, even if the manager was created
        /// earlier.
        /// </summary>
        private void SetupManager()
        {
            if (TrendLineManager == null && Model.ActualTargetSeries != null)
            {
                if (IsThumbnailView)
                {
                    SeriesView view = Model.ActualTargetSeries.ThumbnailView;
                    TrendLineManager = view.CreateAlternateTrendLineManager();
                    
                    this.TargetThumbnailNeedsRender = true;
                }
                else if (IsAlternateView)
                {
                    SeriesView view = Model.ActualTargetSeries.SeriesInteractionManager.AlternateViews[this.AlternateViewIdentifier];
                    TrendLineManager = view.CreateAlternateTrendLineManager();
                }
                else
                {
                    SeriesView view = Model.ActualTargetSeries.View;
                    TrendLineManager = view.CreateAlternateTrendLineManager();
                }

                // The target's view may return no manager; then nothing is configured or added.
                if (TrendLineManager != null)
                {
                    TrendLineManager.TrendLineType = Model.TrendLineType;
                    TrendLineManager.TrendLinePeriod = Model.TrendLinePeriod;
                    ConfigurePolyline();
                }
            }

            if(TrendLineManager != null && _rootCanvas != null)
            {
                Polyline polyline = TrendLineManager.TrendPolyline;

                _rootCanvas.Children.Add(polyline);
            }
        }

        /// <summary>
        /// Releases the manager through the old series' view of the same kind as this view and
        /// takes its polyline off the canvas. SetupManager then builds a manager for the target
        /// currently stored on the model.
        /// </summary>
        public void OnTargetSeriesChanged(Series oldSeries, Series newSeries)
        {
            if (oldSeries != null)
            {
                SeriesView view = null;
                if (IsThumbnailView)
                {
                    view = oldSeries.ThumbnailView;
                }
                else if(IsAlternateView)
                {
                    view = oldSeries.SeriesInteractionManager.AlternateViews[this.AlternateViewIdentifier];
                }
                else
                {
                    view = oldSeries.View;
                }
                   
                if (TrendLineManager != null)
                {
                    view.RemoveAlternateTrendLineManager(TrendLineManager);
                    if (_rootCanvas != null)
                        _rootCanvas.Children.Remove(TrendLineManager.TrendPolyline);
                    TrendLineManager = null;
                }
            }

            SetupManager();
        }

        /// <summary>
        /// Does nothing without a manager; called after setup and whenever the layer's
        /// stroke-related properties change.
        /// </summary>
        public void ConfigurePolyline()
        {
            if (this.TrendLineManager != null)
            {
                this.TrendLineManager.TrendPolyline.StrokeThickness = Model.ActualThickness;
                this.TrendLineManager.TrendPolyline.Stroke = Model.ActualBrush;
                this.TrendLineManager.TrendPolyline.StrokeDashArray = Model.ActualDashArray;
                this.TrendLineManager.TrendPolyline.StrokeDashCap = Model.DashCap;
            }
        }

        #endregion // Internal Methods

        #region Export Methods
        protected internal override void ExportViewShapes(object svd)
        {
            base.ExportViewShapes(svd);

            if (this.TrendLineManager != null)
            {
                this.Model.SeriesVisualDataManager.ExportTrendlineData(Model,
                                                                       svd, 
                                                                       this.TrendLineManager.TrendPolyline);
            }
        }
        #endregion // Export Methods

        #endregion // Methods

    }
}
