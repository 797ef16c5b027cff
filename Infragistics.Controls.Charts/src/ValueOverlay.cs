using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Infragistics.Controls.Charts.Util;
using System.Runtime.CompilerServices;

namespace Infragistics.Controls.Charts
{
	/// <summary>
	/// Defines a value overlay on the <see cref="XamDataChart"/>.
	/// </summary>
	[HybridJavaSuppressWidgetAttribute]
	[AutoModuleName("DataChartAnnotation")]
	public class ValueOverlay : Series, IHasCategoryModePreference, IHasCategoryAxis
	{

		/// <summary>
		/// Name of the default tooltip template returned by DefaultTooltipTemplateName.
		/// </summary>
		private string _defaultTooltipTemplateName = "ValueOverlayTooltipTemplate";

		internal const string AxisPropertyName = "Axis";
		private const string ValuePropertyName = "Value";

		/// <summary>
		/// These hold scaled values as returned by PrepareValue, not raw data values. They are used
		/// as the animation's start, current intermediate and end points.
		/// </summary>
		internal double PreviousValue;
		internal double TransitionValue;
		internal double CurrentValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueOverlay"/> class.
		/// </summary>
		public ValueOverlay()
			: base()
		{
			// Points style lookup at this type's default style.
			base.DefaultStyleKey = typeof(ValueOverlay);
			// Starts with the default overlay font until a font property changes it.
			_OverlayTextStyle = OverlayTextUtil.GetDefaultOverlayTextFont();
		}

		/// <summary>
		/// Creates the clone instance.
		/// </summary>
		/// <returns>The clone instance.</returns>
		protected override Series CreateCloneInstance()
		{
			return new ValueOverlay();
		}



		#region Properties

        #region public Axis Axis

        /// <summary>
        /// Identifies the <see cref="Axis"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AxisProperty = DependencyProperty.Register(
            AxisPropertyName,
            typeof(Axis),
            typeof(ValueOverlay),
            new PropertyMetadata(null,
            delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
            {
                ((ValueOverlay)sender).RaisePropertyChanged(AxisPropertyName, e.OldValue, e.NewValue);
            })
            );

        /// <summary>
        /// Gets or sets the axis on the chart to use when rendering this overlay.
        /// </summary>
        [WFSuppressWidgetMember]
        [JsonAPITreatAsRef]
        [TSWidgetNameBinding("bindAxes:axes:Ig*AxisComponent")]
        public Axis Axis
        {
            get
            {
                return (Axis)this.GetValue(ValueOverlay.AxisProperty);
            }
            set
            {
                this.SetValue(ValueOverlay.AxisProperty, value);
            }
        }

        #endregion
    
        #region public double Value

        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register
            (
            ValuePropertyName, 
            typeof(double), 
            typeof(ValueOverlay), 
            new PropertyMetadata(
                0.0, 
                delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
                    {
                        ((ValueOverlay)sender).RaisePropertyChanged(ValuePropertyName, e.OldValue, e.NewValue); 
                    }
            )
            );

        /// <summary>
        /// Gets or sets the value to display in this overlay.
        /// </summary>
        /// <value>The value to display in this overlay.</value>
        [WidgetDefaultNumber(0)]
        public double Value
        {
            get
            {
                return (double)this.GetValue(ValueProperty);
            }
            set
            {
                this.SetValue(ValueProperty, value);
            }
        }

		#endregion

		#endregion



		#region Methods


		/// <summary>
		/// Gets the value of the series at the given world position.
		/// </summary>
		/// <param name="world">The world position.</param>
		/// <param name="useInterpolation">A value indicating whether to use linear interpolation 
		/// for item in-between two data points.</param>
		/// <param name="skipUnknowns">A value indicating whether to skip unknown data points and
		/// base the interpolation calculation on data points on both sides of the unknowns.</param>
		/// <returns>The requested series value.</returns>
		public override double GetSeriesValue(Point world, bool useInterpolation, bool skipUnknowns)
		{
			// The overlay has one constant value, so the world position and the flags are ignored.
			return this.Value;
		}

		/// <summary>
		/// Returns the angle, in radians within [0, 2π), from center to world. Acos of the X offset
		/// over the distance gives 0 to π, and a negative Y offset moves the result into the other
		/// half. Example: world (0.5, 0.4) with center (0.5, 0.5) gives distance 0.1 and Acos(0) =
		/// π/2, and the negative Y offset turns that into 3π/2. When world equals center the
		/// distance is 0 and the result is NaN.
		/// </summary>
		internal double GetAngleTo(Point world, Point center)
		{
			var diff = Math.Sqrt(Math.Pow(world.X - center.X, 2) + Math.Pow(world.Y - center.Y, 2));
			var angle = Math.Acos((world.X - center.X) / diff);
			if (world.Y - center.Y < 0)
			{
				angle = 2 * Math.PI - angle;
			}
			return angle;
		}

		/// <summary>
		/// Gets the series value position at the given world position.
		/// </summary>
		/// <param name="world">The world position.</param>
		/// <param name="useInterpolation">A value indicating whether to use linear interpolation 
		/// for item in-between two data points.</param>
		/// <param name="skipUnknowns">A value indicating whether to skip unknown data points and
		/// base the interpolation calculation on data points on both sides of the unknowns.</param>
		/// <returns>The requested series value position.</returns>
		public override Point GetSeriesValuePosition(Point world, bool useInterpolation, bool skipUnknowns)
		{
			if (this.Axis == null)
			{
				// Without an axis there is no position, so both coordinates are NaN.
				return new Point(double.NaN, double.NaN);
			}

			var scaledValue = this.PrepareValue();

			// Every coordinate starts as NaN, so an orientation not handled below yields (NaN,
			// NaN).
			var a = double.NaN;
			var o = double.NaN;
			var ang = double.NaN;
			var dist = double.NaN;
			Point center = new Point(0.5, 0.5);

			switch (this.Axis.Orientation)
			{
				case AxisOrientation.Angular:
					// For an angular axis the pointer's distance from the center is kept as the
					// radius, and the scaled value is used directly as the angle in radians.
					var weirdThing1 = Math.Sqrt(Math.Pow(world.X - center.X,2)+Math.Pow(world.Y - center.Y,2));
					dist = weirdThing1;
					ang = scaledValue;
					a = center.X + Math.Cos(ang) * dist;
					o = center.Y + Math.Sin(ang) * dist;

					// Maps a world coordinate into the viewport. Example: viewport top 0 and
					// height 400 with window top 0.5 and height 0.5 maps o = 0.75 to 0 + 400 ×
					// 0.25 / 0.5 = 200.
					o = this.View.Viewport.Top + (this.View.Viewport.Height * (o - this.View.WindowRect.Top)) / this.View.WindowRect.Height;
					a = this.View.Viewport.Left + (this.View.Viewport.Width * (a - this.View.WindowRect.Left)) / this.View.WindowRect.Width;
					break;
				case AxisOrientation.Horizontal:
					// The scaled value is used as a viewport coordinate as it stands, since
					// PrepareValue scales it with the window and viewport. Only the world Y of the
					// pointer is mapped.
					a = scaledValue;
					o = world.Y;

					o = this.View.Viewport.Top + (this.View.Viewport.Height * (o - this.View.WindowRect.Top)) / this.View.WindowRect.Height;
					break;
				case AxisOrientation.Vertical:
					// Mirror of the horizontal case: the scaled value gives the Y coordinate and
					// only the world X is mapped.
					o = scaledValue;
					a = world.X;

					a = this.View.Viewport.Left + (this.View.Viewport.Width * (a - this.View.WindowRect.Left)) / this.View.WindowRect.Width;
					break;
				case AxisOrientation.Radial:

					var angle = GetAngleTo(world, center);
					// For a radial axis the scaled value is used as the radius, around the center,
					// in world units before the viewport mapping. The angle comes from the
					// pointer.
					dist = scaledValue;
					a = center.X + Math.Cos(angle) * dist;
					o = center.Y + Math.Sin(angle) * dist;

					o = this.View.Viewport.Top + (this.View.Viewport.Height * (o - this.View.WindowRect.Top)) / this.View.WindowRect.Height;
					a = this.View.Viewport.Left + (this.View.Viewport.Width * (a - this.View.WindowRect.Left)) / this.View.WindowRect.Width;
					break;
			}


			return new Point(a, o);
		}

		/// <summary>
		/// Gets the item on the series at the given world position.
		/// </summary>
		/// <param name="world">The world position.</param>
		/// <returns>The requested item.</returns>
		public override object GetItem(Point world)
		{
			// There are no data items; the overlay itself is the item.
			return this;
		}

		/// <summary>
		/// Scrolls the item with the given index into view.
		/// </summary>
		/// <param name="item">The item to be scrolled into view.</param>
		/// <returns>true if scroll for viewing item succeeded; otherwise false.</returns>
		public override bool ScrollIntoView(object item)
		{
			// There is nothing to scroll to, so this always reports failure.
			return false;
		}

		/// <summary>
		/// Determines the axis range for the associated series over the specified axis.
		/// </summary>
		/// <param name="axis">The axis used by the series to calculate the range.</param>
		/// <returns>The axis range for the associated series over the specified axis.</returns>
		protected internal override AxisRange GetRange(Axis axis)
		{
			// The overlay contributes a single point, [Value, Value], to the axis range. NaN or
			// infinite values contribute nothing.
			double result = this.Value;

			if (double.IsNaN(result) || double.IsInfinity(result))
			{
				return null;
			}

			return new AxisRange(result, result);
		}

		/// <summary>
		/// Renders the given series.
		/// </summary>
		/// <param name="animate">true if the render should animate; otherwise false.</param>
		protected internal override void RenderSeriesOverride(bool animate)
		{
			// The old rendering is always cleared first. When the overlay cannot render, the
			// annotation is still cleared by passing NaN.
			ClearRendering(true, this.View);
			if (!this.ShouldRenderOverlay())
			{
				if (this._annotationFrame != null)
				{
					this.UpdateAnnotation(double.NaN, AnimationActive());
				}
				return;
			}

			if (this.ShouldAnimate(animate))
			{
				if (AnimationActive())
				{
					// Flush runs any pending animator work before the transition values are read,
					// so the swap below sees settled numbers.
					if (this.Animator.NeedsFlush)
					{
						this.Animator.Flush();
					}

					// While an animation is running, the value on screen is TransitionValue.
					// Moving it into PreviousValue makes the new animation start from where the
					// overlay currently is instead of jumping back. What lands in TransitionValue
					// is overwritten on the next TransitionProgress update.
					var tempTransitionValue = this.PreviousValue;
					this.PreviousValue = this.TransitionValue;
					this.TransitionValue = tempTransitionValue;
				}
				else
				{
					// With no animation running, the new animation starts from the last settled
					// value.
					this.PreviousValue = this.CurrentValue;
				}
				this.CurrentValue = this.PrepareValue();
				this.StartAnimation();
			}
			else
			{
				// Without animation the final value is drawn directly.
				this.CurrentValue = this.PrepareValue();
				this.RenderValue(this.CurrentValue, this.ValueOverlayView);
			}	
		}

		/// <summary>
		/// Scales Value with the current window and viewport. This requires a non-null Axis; both
		/// callers check it beforehand.
		/// </summary>
		internal double PrepareValue()
		{
			Rect _windowRect, _viewport;
			GetViewInfo(out _viewport, out _windowRect);
			var viewportRect = this.GetEffectiveViewport(this.View);

            var scalerParams = new ScalerParams(_windowRect, _viewport, this.Axis.IsInverted, viewportRect);
			return this.Axis.GetScaledValue(this.Value, scalerParams);
		}

		/// <summary>
		/// Draws the overlay line at scaledValue, which is already in the coordinate space of the
		/// given view. It draws nothing for values the axis cannot show.
		/// </summary>
		internal void RenderValue(double scaledValue, ValueOverlayView view)
		{


			if (this.Axis == null)
			{
				return;
			}

			var categoryAxis = this.Axis as CategoryAxisBase;		

			if (categoryAxis != null)
			{
				if (!categoryAxis.IsDateTime)
				{
					// A non-date category axis only shows values up to the last index. With 5
					// items, 4 is the largest value drawn. Fractional values up to that bound
					// still pass.
					if ((double)this.Value > categoryAxis.ItemsCount - 1)
					{
						return;
					}
					// In category modes other than Mode0, positions are shifted by half a category
					// so the line sits in the middle of a category slot. Example: a category size
					// of 40 pixels shifts the line by 20.
					if (categoryAxis.CategoryMode != CategoryMode.Mode0)
					{
						var effectiveViewport = this.GetEffectiveViewport(view);
						var width = 0.5 * categoryAxis.GetCategorySize(view.WindowRect, view.Viewport, effectiveViewport);
						var shouldNegate = false;
						// The half-width is subtracted on a non-inverted vertical axis and on an
						// inverted CategoryXAxis. It is added everywhere else.
						if (categoryAxis.IsVertical && !categoryAxis.IsInverted)
						{
							shouldNegate = true;
						}
						if (categoryAxis is CategoryXAxis && categoryAxis.IsInverted)
						{
							shouldNegate = true;
						}

						if (shouldNegate)
							width = -width;

						scaledValue += width;
					} 
				}
			}

			var nAxis = this.Axis as NumericAxisBase;
			if (nAxis != null)
			{
				// Values outside the numeric axis's actual range are not drawn at all.
				if ((double)this.Value < nAxis.ActualMinimumValue || (double)this.Value > nAxis.ActualMaximumValue)
				{
					return;
				}
				// A logarithmic axis skips negative values. Zero does not trigger this check.
				if (nAxis.IsReallyLogarithmic && (double)this.Value < 0)
				{
					return;
				}

			}


			Geometry result;
			switch (this.Axis.Orientation)
			{
				case AxisOrientation.Angular:
				case AxisOrientation.Radial:
					result = this.Axis.GetOverlayGeometry(scaledValue, view.WindowRect, view.Viewport, GetEffectiveViewport(view), this.GetContentViewport(view));
					break;
				case AxisOrientation.Horizontal:
				case AxisOrientation.Vertical:
					result = this.Axis.GetOverlayGeometry(scaledValue, view.WindowRect, view.Viewport, this.GetEffectiveViewport(view), this.GetContentViewport(view));
					break;
				default:
					result = null;
					break;
			}
			// A null geometry leaves whatever path data the view already holds.
			if (result != null)
			{
				view.SetPathData(result);
			}

			// The thumbnail view never touches axis annotations; only the main view updates them.
			if (!view.IsThumbnailView)
			{
				UpdateAnnotation(scaledValue, this.AnimationActive());
			}
		}

		/// <summary>
		/// Determines if the given properties can be determined for this series.
		/// </summary>
		/// <param name="viewportRect">The viewport.</param>
		/// <param name="windowRect">The window.</param>
		/// <param name="view">The rendering view for this series.</param>
		/// <returns>true if the given properties can be determined for this series; otherwise false.</returns>
		protected internal override bool ValidateSeries(Rect viewportRect, Rect windowRect, SeriesView view)
		{
			// The base result can only be overridden to false. A surface, non-empty rects, an axis
			// and an axis attached to a viewer are all required.
			bool canRender = true;

            canRender = base.ValidateSeries(viewportRect, windowRect, view);

			if (!view.HasSurface() || windowRect.IsEmpty || viewportRect.IsEmpty || this.Axis == null || this.Axis.SeriesViewer == null)
			{
				canRender = false;
			}

			return canRender;
		}

		/// <summary>
		/// Called when the window rect changes.
		/// </summary>
		/// <param name="oldWindowRect">The old window rect.</param>
		/// <param name="newWindowRect">The new window rect.</param>
		protected override void WindowRectChangedOverride(Rect oldWindowRect, Rect newWindowRect)
		{
			// Zoom and scroll re-render without animation, so the line tracks the window
			// immediately.
			this.RenderSeries(false);
		}


		/// <summary>
		/// Called when the viewport rect changes.
		/// </summary>
		/// <param name="oldViewportRect">The old viewport rect.</param>
		/// <param name="newViewportRect">The new viewport rect.</param>
		protected override void ViewportRectChangedOverride(Rect oldViewportRect, Rect newViewportRect)
		{
			// Viewport changes also re-render without animation.
			this.RenderSeries(false);
		}

		/// <summary>
		/// Called after a property has been updated.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		protected override void PropertyUpdatedOverride(object sender, string propertyName, object oldValue, object newValue)
		{
			base.PropertyUpdatedOverride(sender, propertyName, oldValue, newValue);
			switch (propertyName)
			{
				// The old axis is deregistered and the new one registered, so only the current
				// axis accounts for this series. Then both the main view and the thumbnail are
				// refreshed.
				case AxisPropertyName:
					if (oldValue != null)
					{
						((Axis)oldValue).DeregisterSeries(this);
					}
					if (newValue != null)
					{
						((Axis)newValue).RegisterSeries(this);
					}
					this.RenderSeries(false);
					this.NotifyThumbnailAppearanceChanged();
					break;
				case TransitionProgressPropertyName:
					// Linear interpolation in scaled units. Example: PreviousValue 100,
					// CurrentValue 200 and TransitionProgress 0.25 give 125.
					this.TransitionValue = this.PreviousValue + this.TransitionProgress * (this.CurrentValue - this.PreviousValue);
					if (this.ClearAndAbortIfInvalid(this.View))
					{
						return;
					}
					// At full progress the exact CurrentValue is drawn rather than the
					// interpolated one, and only then is completion reported.
					if (this.TransitionProgress == 1)
					{
						this.RenderValue(this.CurrentValue, this.ValueOverlayView);
						this.OnAnimationCompleted();
					}
					else
					{
						this.RenderValue(this.TransitionValue, this.ValueOverlayView);
					}
					if (this.SeriesViewer != null)
					{
						this.SeriesViewer.RaiseSeriesAnimating(this);
					}
					break;
				// A numeric axis range includes Value through GetRange, so the range is recomputed
				// before the animated re-render.
				case ValuePropertyName:
					var nAxis = this.Axis as NumericAxisBase;
					if (nAxis != null)
					{
						nAxis.UpdateRange();
					}
					this.RenderSeries(true);
					this.NotifyThumbnailDataChanged();
					break;
				case IsAxisAnnotationEnabledPropertyName:
				case AxisAnnotationTextColorPropertyName:
				case AxisAnnotationBackgroundPropertyName:
				case AxisAnnotationBackgroundCornerRadiusPropertyName:
				case AxisAnnotationInterpolatedValuePrecisionPropertyName:
				case AxisAnnotationOutlinePropertyName:
				case AxisAnnotationStrokeThicknessPropertyName:
					this.RenderSeries(true);
					break;
				case OverlayTextVisiblePropertyName:
				case OverlayTextBorderRadiusPropertyName:
				case OverlayTextColorShiftPropertyName:
				case OverlayTextBackgroundPropertyName:
				case OverlayTextBorderModePropertyName:
				case OverlayTextPropertyName:
				case OverlayTextLocationPropertyName:
				case OverlayTextAnglePropertyName:
				case OverlayTextColorPropertyName:
				case OverlayTextColorMatchLayerPropertyName:
				case OverlayTextBackgroundShiftPropertyName:
				case OverlayTextBorderThicknessPropertyName:
				case OverlayTextVerticalPaddingPropertyName:
				case OverlayTextColorModePropertyName:
				case OverlayTextBackgroundMatchLayerPropertyName:
				case OverlayTextBackgroundModePropertyName:
				case OverlayTextVerticalMarginPropertyName:
				case OverlayTextBorderMatchLayerPropertyName:
				case OverlayTextHorizontalMarginPropertyName:
				case OverlayTextBorderShiftPropertyName:
				case OverlayTextBorderColorPropertyName:
				case OverlayTextHorizontalPaddingPropertyName:
					this.RenderSeries(true);
					break;

				case OverlayTextFontFamilyPropertyName:
				case OverlayTextFontWeightPropertyName:
				case OverlayTextFontSizePropertyName:
				case OverlayTextFontStylePropertyName:
				case OverlayTextFontStretchPropertyName:
					// The five font properties are combined into one cached FontInfo. It is
					// rebuilt whenever any one of them changes.
					OverlayTextStyle = OverlayTextUtil.ResolveFont(this.OverlayTextFontSize, this.OverlayTextFontFamily, this.OverlayTextFontWeight, this.OverlayTextFontStyle, this.OverlayTextFontStretch);
                    this.RenderSeries(true);
					break;	
			}
				
		}


		/// <summary>
		/// Invalidates associated axes.
		/// </summary>
		protected internal override void InvalidateAxes()
		{
			base.InvalidateAxes();

			if (this.Axis != null)
			{
				this.Axis.RenderAxis(false);
			}
		}


		/// <summary>
		/// Clears any rendering for this series.
		/// </summary>
		/// <param name="wipeClean">True if the rendering should dispose of any geometry and other 
		/// series-specific data that won't be re-created by rendering; false to simply clear 
		/// rendered geometry, such as data markers, without removing data-specific data.</param>
		/// <param name="view">The view whose rendering will be cleared.</param>
		protected internal override void ClearRendering(bool wipeClean, SeriesView view)
		{
			base.ClearRendering(wipeClean, view);
			((ValueOverlayView)view).ClearRendering();
		}

		/// <summary>
		/// Rendering needs an axis attached to a viewer, a non-NaN Value and visible visibility. A
		/// category axis with zero items also blocks it.
		/// </summary>
		private bool ShouldRenderOverlay()
		{
			if (this.Axis == null || this.Axis.SeriesViewer == null || double.IsNaN(this.Value) || this.Visibility != System.Windows.Visibility.Visible)
			{
				return false;
			}

			var category = this.Axis as CategoryAxisBase;
			if (category != null)
			{
				if (category.ItemsCount == 0)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// This overlay prefers Mode0, so RenderValue applies its half-category shift only when the
		/// axis ends up in another mode.
		/// </summary>
		CategoryMode IHasCategoryModePreference.PreferredCategoryMode(CategoryAxisBase axis)
		{
			return CategoryMode.Mode0;
		}

		CategoryAxisBase IHasCategoryAxis.CategoryAxis
		{
			get 
			{
				// Null when the axis is not a category axis.
				return this.Axis as CategoryAxisBase;
			}
		}

		#endregion

		#region override

		/// <summary>
		/// Creates the view for this series.
		/// </summary>
		/// <returns>The newly created view for this series.</returns>
		protected override SeriesView CreateView()
		{
			return new ValueOverlayView(this);
		}

		/// <summary>
		/// Invoked after the view for this series has been created.
		/// </summary>
		/// <param name="view">The newly created view for this series.</param>
		protected internal override void OnViewCreated(SeriesView view)
		{
			base.OnViewCreated(view);
			this.ValueOverlayView = view as ValueOverlayView;
		}

		[TSSuppressSynthesizedInitializerAttribute]
		private ValueOverlayView ValueOverlayView { get; set; }

		/// <summary>
		/// Invoked when the thumbnail render is invoked.
		/// </summary>
		/// <param name="viewportRect">The viewport rect to render into.</param>
		/// <param name="surface">The surface on which to draw.</param>
		protected internal override void RenderThumbnail(Rect viewportRect, RenderSurface surface)
		{
			base.RenderThumbnail(viewportRect, surface);
			// A clean thumbnail only prepares the surface and keeps its earlier drawing.
			if (!this.ThumbnailDirty)
			{
				this.View.PrepSurface(surface);
				return;
			}

			var _viewportRect = viewportRect;

			this.View.PrepSurface(surface);
			// The early returns below leave ThumbnailDirty set, so the thumbnail is attempted
			// again on the next render.
			if (ClearAndAbortIfInvalid(this.ThumbnailView))
			{
				return;
			}

			if (!this.ShouldRenderOverlay())
				return;

			var effectiveViewport = this.GetEffectiveViewport(this.View);
			// Scales with the thumbnail's window and the given viewport rect, but with the
			// effective viewport of the main view.
			var scaledValue = this.Axis.GetScaledValue(this.Value, new ScalerParams(this.ThumbnailView.WindowRect, _viewportRect, this.Axis.IsInverted, effectiveViewport));

			this.RenderValue(scaledValue, this.ThumbnailView as ValueOverlayView);

			// The dirty flag is cleared only after a full thumbnail render.
			this.ThumbnailDirty = false;
		}

		#endregion


		#region IHasCategoryAxis Members


		/// <summary>
		/// No category offset is applied for this overlay.
		/// </summary>
		double IHasCategoryAxis.GetOffsetValue()
		{
			return 0;
		}

		/// <summary>
		/// The overlay reports zero category width.
		/// </summary>
		double IHasCategoryAxis.GetCategoryWidth()
		{
			return 0;
		}

		#endregion



		#region IHasTooltipTemplateName Support


		internal override string DefaultTooltipTemplateName
		{
			get
			{
				return _defaultTooltipTemplateName;
			}
		}


		#endregion


		#region IsAxisAnnotationEnabled

		internal const string IsAxisAnnotationEnabledPropertyName = "IsAxisAnnotationEnabled";
		/// <summary>
		/// Identifies the <see cref="IsAxisAnnotationEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsAxisAnnotationEnabledProperty = DependencyProperty.Register(
			"IsAxisAnnotationEnabled",
			typeof(bool),
			typeof(ValueOverlay),
			new PropertyMetadata(false,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged("IsAxisAnnotationEnabled", e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		///  Gets or sets whether the value on this series should be displayed in a label on the axis.
		/// </summary>
		[WidgetDefaultBoolean(false)]
		public bool IsAxisAnnotationEnabled
		{
			get
			{
				return (bool)this.GetValue(ValueOverlay.IsAxisAnnotationEnabledProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.IsAxisAnnotationEnabledProperty, value);
			}
		}

		#endregion



		#region AxisAnnotationFormatLabel

		internal const string AxisAnnotationFormatLabelPropertyName = "AxisAnnotationFormatLabel";

		/// <summary>
		/// Event occurs before a label on an axis is rendered. Use it to update the text of the label.
		/// </summary>
		public event AxisFormatLabelEventHandler AxisAnnotationFormatLabel;

		internal bool HasAxisAnnotationFormatLabel()
		{
			return this.AxisAnnotationFormatLabel != null;
		}

		internal string RaiseAxisAnnotationFormatLabel(object item)
		{
			if (this.AxisAnnotationFormatLabel != null)
			{
				return this.AxisAnnotationFormatLabel(this, item);
			}
			return null;
		}

		#endregion



		#region AxisAnnotationTextColor

		internal const string AxisAnnotationTextColorPropertyName = "AxisAnnotationTextColor";

		/// <summary>
		/// Identifies the <see cref="AxisAnnotationTextColor"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty AxisAnnotationTextColorProperty = DependencyProperty.Register(
			AxisAnnotationTextColorPropertyName,
			typeof(Brush),
			typeof(ValueOverlay),
			new PropertyMetadata(null,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(AxisAnnotationTextColorPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Gets or sets the brush to use for the annotation text.
		/// </summary>
		/// <value>The brush for text color.</value>
		public Brush AxisAnnotationTextColor
		{
			get
			{
				return (Brush)this.GetValue(ValueOverlay.AxisAnnotationTextColorProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.AxisAnnotationTextColorProperty, value);
			}
		}

		#endregion



		#region AxisAnnotationBackground

		internal const string AxisAnnotationBackgroundPropertyName = "AxisAnnotationBackground";

		/// <summary>
		/// Identifies the <see cref="AxisAnnotationBackground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty AxisAnnotationBackgroundProperty = DependencyProperty.Register(
			AxisAnnotationBackgroundPropertyName,
			typeof(Brush),
			typeof(ValueOverlay),
			new PropertyMetadata(null,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(AxisAnnotationBackgroundPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Gets or sets the brush to use to fill the annotation background.
		/// </summary>
		/// <value>The brush for the annotation background.</value>
		public Brush AxisAnnotationBackground
		{
			get
			{
				return (Brush)this.GetValue(ValueOverlay.AxisAnnotationBackgroundProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.AxisAnnotationBackgroundProperty, value);
			}
		}

		#endregion



		#region AxisAnnotationBackgroundCornerRadius

		internal const string AxisAnnotationBackgroundCornerRadiusPropertyName = "AxisAnnotationBackgroundCornerRadius";

		/// <summary>
		/// Identifies the <see cref="AxisAnnotationBackgroundCornerRadius"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty AxisAnnotationBackgroundCornerRadiusProperty = DependencyProperty.Register(
			AxisAnnotationBackgroundCornerRadiusPropertyName,
			typeof(double),
			typeof(ValueOverlay),
			new PropertyMetadata(Infragistics.DeviceUtils.ToPixelUnits(3.0),
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(AxisAnnotationBackgroundCornerRadiusPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		///  Gets or sets the radius for the corners of the callout.
		/// </summary>
		[WidgetDefaultNumber(3.0)]
		public double AxisAnnotationBackgroundCornerRadius
		{
			get
			{
				return (double)this.GetValue(ValueOverlay.AxisAnnotationBackgroundCornerRadiusProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.AxisAnnotationBackgroundCornerRadiusProperty, value);
			}
		}

		#endregion



		#region AxisAnnotationInterpolatedValuePrecision

		internal const string AxisAnnotationInterpolatedValuePrecisionPropertyName = "AxisAnnotationInterpolatedValuePrecision";

		/// <summary>
		/// Identifies the <see cref="AxisAnnotationInterpolatedValuePrecision"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty AxisAnnotationInterpolatedValuePrecisionProperty = DependencyProperty.Register(
			AxisAnnotationInterpolatedValuePrecisionPropertyName,
			typeof(int),
			typeof(ValueOverlay),
			new PropertyMetadata(-1,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(AxisAnnotationInterpolatedValuePrecisionPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		///  Gets or sets the number of decimal places the interpolated value should have when 
		/// displaying the interpolated value on the axis.
		/// </summary>
		public int AxisAnnotationInterpolatedValuePrecision
		{
			get
			{
				return (int)this.GetValue(ValueOverlay.AxisAnnotationInterpolatedValuePrecisionProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.AxisAnnotationInterpolatedValuePrecisionProperty, value);
			}
		}

		#endregion



		#region AxisAnnotationOutline

		internal const string AxisAnnotationOutlinePropertyName = "AxisAnnotationOutline";

		/// <summary>
		/// Identifies the <see cref="AxisAnnotationOutline"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty AxisAnnotationOutlineProperty = DependencyProperty.Register(
			AxisAnnotationOutlinePropertyName,
			typeof(Brush),
			typeof(ValueOverlay),
			new PropertyMetadata(null,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(AxisAnnotationOutlinePropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Gets or sets the brush to use to stroke the annotation border.
		/// </summary>
		/// <value>The brush for the annotation border.</value>
		public Brush AxisAnnotationOutline
		{
			get
			{
				return (Brush)this.GetValue(ValueOverlay.AxisAnnotationOutlineProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.AxisAnnotationOutlineProperty, value);
			}
		}

		#endregion



		#region AxisAnnotationPadding

		internal const string AxisAnnotationPaddingPropertyName = "AxisAnnotationPadding";

		/// <summary>
		/// Identifies the <see cref="AxisAnnotationPadding"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty AxisAnnotationPaddingProperty = DependencyProperty.Register(
			AxisAnnotationPaddingPropertyName,
			typeof(Thickness),
			typeof(ValueOverlay),
			new PropertyMetadata(new Thickness(double.NaN, double.NaN, double.NaN,
				double.NaN),
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				(sender as ValueOverlay).RaisePropertyChanged(AxisAnnotationPaddingPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		///  Gets or sets the padding in pixels of the content within the annotation border.
		/// </summary>
		public Thickness AxisAnnotationPadding
		{
			get
			{
				return (Thickness)this.GetValue(ValueOverlay.AxisAnnotationPaddingProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.AxisAnnotationPaddingProperty, value);
			}
		}

		#endregion



		#region AxisAnnotationStrokeThickness

		internal const string AxisAnnotationStrokeThicknessPropertyName = "AxisAnnotationStrokeThickness";

		/// <summary>
		/// Identifies the <see cref="AxisAnnotationStrokeThickness"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty AxisAnnotationStrokeThicknessProperty = DependencyProperty.Register(
			AxisAnnotationStrokeThicknessPropertyName,
			typeof(double),
			typeof(ValueOverlay),
			new PropertyMetadata(double.NaN,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(AxisAnnotationStrokeThicknessPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		///  Gets or sets the line thickness of the annotation border.
		/// </summary>
		public double AxisAnnotationStrokeThickness
		{
			get
			{
				return (double)this.GetValue(ValueOverlay.AxisAnnotationStrokeThicknessProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.AxisAnnotationStrokeThicknessProperty, value);
			}
		}

		#endregion



		/// <summary>
		/// Gets the axes associated with this series that an axis annotation should be rendered for.
		/// </summary>
		/// <returns>The axes associated with this series that an axis annotation should be rendered for.</returns>
		public override Axis[] GetAxes()
		{
			// The array always has one entry, which is null when no axis is set.
			return new Axis[] { this.Axis };
		}

		#region OverlayTextStyle

		internal const string OverlayTextFontFamilyPropertyName = "OverlayTextFontFamily";
		public static readonly DependencyProperty OverlayTextFontFamilyProperty = DependencyProperty.Register(OverlayTextFontFamilyPropertyName, typeof(FontFamily), typeof(ValueOverlay), new PropertyMetadata(Defaults.DataAnnotationOverlayFontFamily, new PropertyChangedCallback((s, e) => ((ValueOverlay)s).RaisePropertyChanged(OverlayTextFontFamilyPropertyName, e.OldValue, e.NewValue))));
		public FontFamily OverlayTextFontFamily
		{
			get
			{
				return (FontFamily)GetValue(OverlayTextFontFamilyProperty);
			}
			set
			{
				SetValue(OverlayTextFontFamilyProperty, value);
			}
		}
		internal const string OverlayTextFontSizePropertyName = "OverlayTextFontSize";
		public static readonly DependencyProperty OverlayTextFontSizeProperty = DependencyProperty.Register(OverlayTextFontSizePropertyName, typeof(double), typeof(ValueOverlay), new PropertyMetadata(Defaults.DataAnnotationOverlayFontSize, new PropertyChangedCallback((s, e) => ((ValueOverlay)s).RaisePropertyChanged(OverlayTextFontSizePropertyName, e.OldValue, e.NewValue))));
		public double OverlayTextFontSize
		{
			get
			{
				return (double)GetValue(OverlayTextFontSizeProperty);
			}
			set
			{
				SetValue(OverlayTextFontSizeProperty, value);
			}
		}
		internal const string OverlayTextFontStretchPropertyName = "OverlayTextFontStretch";
		public static readonly DependencyProperty OverlayTextFontStretchProperty = DependencyProperty.Register(OverlayTextFontStretchPropertyName, typeof(FontStretch), typeof(ValueOverlay), new PropertyMetadata(Defaults.DataAnnotationOverlayFontStretch, new PropertyChangedCallback((s, e) => ((ValueOverlay)s).RaisePropertyChanged(OverlayTextFontStretchPropertyName, e.OldValue, e.NewValue))));
		public FontStretch OverlayTextFontStretch
		{
			get
			{
				return (FontStretch)GetValue(OverlayTextFontStretchProperty);
			}
			set
			{
				SetValue(OverlayTextFontStretchProperty, value);
			}
		}
		internal const string OverlayTextFontStylePropertyName = "OverlayTextFontStyle";
		public static readonly DependencyProperty OverlayTextFontStyleProperty = DependencyProperty.Register(OverlayTextFontStylePropertyName, typeof(FontStyle), typeof(ValueOverlay), new PropertyMetadata(Defaults.DataAnnotationOverlayFontStyle, new PropertyChangedCallback((s, e) => ((ValueOverlay)s).RaisePropertyChanged(OverlayTextFontStylePropertyName, e.OldValue, e.NewValue))));
		public FontStyle OverlayTextFontStyle
		{
			get
			{
				return (FontStyle)GetValue(OverlayTextFontStyleProperty);
			}
			set
			{
				SetValue(OverlayTextFontStyleProperty, value);
			}
		}
		internal const string OverlayTextFontWeightPropertyName = "OverlayTextFontWeight";
		public static readonly DependencyProperty OverlayTextFontWeightProperty = DependencyProperty.Register(OverlayTextFontWeightPropertyName, typeof(FontWeight), typeof(ValueOverlay), new PropertyMetadata(Defaults.DataAnnotationOverlayFontWeight, new PropertyChangedCallback((s, e) => ((ValueOverlay)s).RaisePropertyChanged(OverlayTextFontWeightPropertyName, e.OldValue, e.NewValue))));
		public FontWeight OverlayTextFontWeight
		{
			get
			{
				return (FontWeight)GetValue(OverlayTextFontWeightProperty);
			}
			set
			{
				SetValue(OverlayTextFontWeightProperty, value);
			}
		}
		private FontInfo _OverlayTextStyle;
		internal FontInfo OverlayTextStyle
		{
			get
			{
				return _OverlayTextStyle;
			}
			set
			{
				_OverlayTextStyle = value;
			}
		}
		#endregion


		#region OverlayText


		internal const string OverlayTextLocationPropertyName = "OverlayTextLocation";
		internal const string OverlayTextHorizontalMarginPropertyName = "OverlayTextHorizontalMargin";
		internal const string OverlayTextVerticalMarginPropertyName = "OverlayTextVerticalMargin";
		internal const string OverlayTextHorizontalPaddingPropertyName = "OverlayTextHorizontalPadding";
		internal const string OverlayTextVerticalPaddingPropertyName = "OverlayTextVerticalPadding";
		internal const string OverlayTextAnglePropertyName = "OverlayTextAngle";
		internal const string OverlayTextColorPropertyName = "OverlayTextColor";
		internal const string OverlayTextBackgroundPropertyName = "OverlayTextBackground";
		internal const string OverlayTextBorderColorPropertyName = "OverlayTextBorderColor";
		internal const string OverlayTextBorderRadiusPropertyName = "OverlayTextBorderRadius";
		internal const string OverlayTextBorderThicknessPropertyName = "OverlayTextBorderThickness";
		internal const string OverlayTextVisiblePropertyName = "OverlayTextVisible";
		internal const string OverlayTextPropertyName = "OverlayText";
		internal const string OverlayTextColorShiftPropertyName = "OverlayTextColorShift";
		internal const string OverlayTextColorModePropertyName = "OverlayTextColorMode";
		internal const string OverlayTextColorMatchLayerPropertyName = "OverlayTextColorMatchLayer";
		internal const string OverlayTextBackgroundShiftPropertyName = "OverlayTextBackgroundShift";
		internal const string OverlayTextBackgroundModePropertyName = "OverlayTextBackgroundMode";
		internal const string OverlayTextBackgroundMatchLayerPropertyName = "OverlayTextBackgroundMatchLayer";
		internal const string OverlayTextBorderShiftPropertyName = "OverlayTextBorderShift";
		internal const string OverlayTextBorderModePropertyName = "OverlayTextBorderMode";
		internal const string OverlayTextBorderMatchLayerPropertyName = "OverlayTextBorderMatchLayer";

		/// <summary>
		/// Identifies the <see cref="OverlayTextLocation"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextLocationProperty = DependencyProperty.Register(
			OverlayTextLocationPropertyName,
			typeof(OverlayTextLocation),
			typeof(ValueOverlay),
			new PropertyMetadata(OverlayTextLocation.Auto,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextLocationPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextHorizontalMargin"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextHorizontalMarginProperty = DependencyProperty.Register(
			OverlayTextHorizontalMarginPropertyName,
			typeof(double),
			typeof(ValueOverlay),
			new PropertyMetadata(double.NaN,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextHorizontalMarginPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextVerticalMargin"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextVerticalMarginProperty = DependencyProperty.Register(
			OverlayTextVerticalMarginPropertyName,
			typeof(double),
			typeof(ValueOverlay),
			new PropertyMetadata(double.NaN,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextVerticalMarginPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextHorizontalPadding"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextHorizontalPaddingProperty = DependencyProperty.Register(
			OverlayTextHorizontalPaddingPropertyName,
			typeof(double),
			typeof(ValueOverlay),
			new PropertyMetadata(double.NaN,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextHorizontalPaddingPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextVerticalPadding"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextVerticalPaddingProperty = DependencyProperty.Register(
			OverlayTextVerticalPaddingPropertyName,
			typeof(double),
			typeof(ValueOverlay),
			new PropertyMetadata(double.NaN,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextVerticalPaddingPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextAngle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextAngleProperty = DependencyProperty.Register(
			OverlayTextAnglePropertyName,
			typeof(double),
			typeof(ValueOverlay),
			new PropertyMetadata(double.NaN,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextAnglePropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextColor"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextColorProperty = DependencyProperty.Register(
			OverlayTextColorPropertyName,
			typeof(Brush),
			typeof(ValueOverlay),
			new PropertyMetadata(null,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextColorPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextBackground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextBackgroundProperty = DependencyProperty.Register(
			OverlayTextBackgroundPropertyName,
			typeof(Brush),
			typeof(ValueOverlay),
			new PropertyMetadata(null,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextBackgroundPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextBorderColor"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextBorderColorProperty = DependencyProperty.Register(
			OverlayTextBorderColorPropertyName,
			typeof(Brush),
			typeof(ValueOverlay),
			new PropertyMetadata(null,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextBorderColorPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextBorderRadius"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextBorderRadiusProperty = DependencyProperty.Register(
			OverlayTextBorderRadiusPropertyName,
			typeof(double),
			typeof(ValueOverlay),
			new PropertyMetadata(double.NaN,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextBorderRadiusPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextBorderThickness"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextBorderThicknessProperty = DependencyProperty.Register(
			OverlayTextBorderThicknessPropertyName,
			typeof(double),
			typeof(ValueOverlay),
			new PropertyMetadata(1.0,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextBorderThicknessPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextVisibleProperty = DependencyProperty.Register(
			OverlayTextVisiblePropertyName,
			typeof(bool),
			typeof(ValueOverlay),
			new PropertyMetadata(true,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextVisiblePropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayText"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextProperty = DependencyProperty.Register(
			OverlayTextPropertyName,
			typeof(string),
			typeof(ValueOverlay),
			new PropertyMetadata(null,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextColorShift"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextColorShiftProperty = DependencyProperty.Register(
			OverlayTextColorShiftPropertyName,
			typeof(double),
			typeof(ValueOverlay),
			new PropertyMetadata(double.NaN,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextColorShiftPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextColorMode"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextColorModeProperty = DependencyProperty.Register(
			OverlayTextColorModePropertyName,
			typeof(AnnotationAppearanceMode),
			typeof(ValueOverlay),
			new PropertyMetadata(AnnotationAppearanceMode.Auto,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextColorModePropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextColorMatchLayer"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextColorMatchLayerProperty = DependencyProperty.Register(
			OverlayTextColorMatchLayerPropertyName,
			typeof(bool),
			typeof(ValueOverlay),
			new PropertyMetadata(true,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextColorMatchLayerPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextBackgroundShift"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextBackgroundShiftProperty = DependencyProperty.Register(
			OverlayTextBackgroundShiftPropertyName,
			typeof(double),
			typeof(ValueOverlay),
			new PropertyMetadata(double.NaN,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextBackgroundShiftPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextBackgroundMode"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextBackgroundModeProperty = DependencyProperty.Register(
			OverlayTextBackgroundModePropertyName,
			typeof(AnnotationAppearanceMode),
			typeof(ValueOverlay),
			new PropertyMetadata(AnnotationAppearanceMode.Auto,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextBackgroundModePropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextBackgroundMatchLayer"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextBackgroundMatchLayerProperty = DependencyProperty.Register(
			OverlayTextBackgroundMatchLayerPropertyName,
			typeof(bool),
			typeof(ValueOverlay),
			new PropertyMetadata(false,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextBackgroundMatchLayerPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextBorderShift"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextBorderShiftProperty = DependencyProperty.Register(
			OverlayTextBorderShiftPropertyName,
			typeof(double),
			typeof(ValueOverlay),
			new PropertyMetadata(double.NaN,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextBorderShiftPropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextBorderMode"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextBorderModeProperty = DependencyProperty.Register(
			OverlayTextBorderModePropertyName,
			typeof(AnnotationAppearanceMode),
			typeof(ValueOverlay),
			new PropertyMetadata(AnnotationAppearanceMode.Auto,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextBorderModePropertyName, e.OldValue, e.NewValue);
			})
			);

		/// <summary>
		/// Identifies the <see cref="OverlayTextBorderMatchLayer"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OverlayTextBorderMatchLayerProperty = DependencyProperty.Register(
			OverlayTextBorderMatchLayerPropertyName,
			typeof(bool),
			typeof(ValueOverlay),
			new PropertyMetadata(false,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
			{
				((ValueOverlay)sender).RaisePropertyChanged(OverlayTextBorderMatchLayerPropertyName, e.OldValue, e.NewValue);
			})
			);
		/// <summary>
		///  Gets or sets how the overlay text should be positioned relative to the underlying 
		/// value overlay.
		/// </summary>
		[WidgetDefaultString("auto")]
		public OverlayTextLocation OverlayTextLocation
		{
			get
			{
				return (OverlayTextLocation)this.GetValue(ValueOverlay.OverlayTextLocationProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextLocationProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the margin to offset the overlay text horizontally.
		/// </summary>
		[WidgetDefaultNumber(double.NaN)]
		public double OverlayTextHorizontalMargin
		{
			get
			{
				return (double)this.GetValue(ValueOverlay.OverlayTextHorizontalMarginProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextHorizontalMarginProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the margin to offset the overlay text vertically.
		/// </summary>
		[WidgetDefaultNumber(double.NaN)]
		public double OverlayTextVerticalMargin
		{
			get
			{
				return (double)this.GetValue(ValueOverlay.OverlayTextVerticalMarginProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextVerticalMarginProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the padding around the overlay text horizontally.
		/// </summary>
		[WidgetDefaultNumber(double.NaN)]
		public double OverlayTextHorizontalPadding
		{
			get
			{
				return (double)this.GetValue(ValueOverlay.OverlayTextHorizontalPaddingProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextHorizontalPaddingProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the padding around the overlay text vertically.
		/// </summary>
		[WidgetDefaultNumber(double.NaN)]
		public double OverlayTextVerticalPadding
		{
			get
			{
				return (double)this.GetValue(ValueOverlay.OverlayTextVerticalPaddingProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextVerticalPaddingProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the angle of the overlay text in degrees clockwise. To rotate around an axis of the overlay, the angle can be either 0 or 90 or -90 otherwise it is considered arbitrary.
		/// </summary>
		[WidgetDefaultNumber(double.NaN)]
		public double OverlayTextAngle
		{
			get
			{
				return (double)this.GetValue(ValueOverlay.OverlayTextAngleProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextAngleProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the foreground color of the overlay text.
		/// </summary>
		public Brush OverlayTextColor
		{
			get
			{
				return (Brush)this.GetValue(ValueOverlay.OverlayTextColorProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextColorProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the background color of the overlay text.
		/// </summary>
		public Brush OverlayTextBackground
		{
			get
			{
				return (Brush)this.GetValue(ValueOverlay.OverlayTextBackgroundProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextBackgroundProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the border color of the overlay text.
		/// </summary>
		public Brush OverlayTextBorderColor
		{
			get
			{
				return (Brush)this.GetValue(ValueOverlay.OverlayTextBorderColorProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextBorderColorProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the border radius of the overlay text.
		/// </summary>
		[WidgetDefaultNumber(double.NaN)]
		public double OverlayTextBorderRadius
		{
			get
			{
				return (double)this.GetValue(ValueOverlay.OverlayTextBorderRadiusProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextBorderRadiusProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the border thickness of the overlay text.
		/// </summary>
		[WidgetDefaultNumber(1.0)]
		public double OverlayTextBorderThickness
		{
			get
			{
				return (double)this.GetValue(ValueOverlay.OverlayTextBorderThicknessProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextBorderThicknessProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets if the overlay text is visible.
		/// </summary>
		[WidgetDefaultBoolean(true)]
		public bool OverlayTextVisible
		{
			get
			{
				return (bool)this.GetValue(ValueOverlay.OverlayTextVisibleProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextVisibleProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the  text to display using the overlay.
		/// </summary>
		[XamTwoWayProperty(true)]
		[WidgetDefaultString("null")]
		public string OverlayText
		{
			get
			{
				return (string)this.GetValue(ValueOverlay.OverlayTextProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the shift to be applied to the overlay text color.
		/// </summary>
		[WidgetDefaultNumber(double.NaN)]
		public double OverlayTextColorShift
		{
			get
			{
				return (double)this.GetValue(ValueOverlay.OverlayTextColorShiftProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextColorShiftProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets how the foreground color for the overlay text is determined within the specified shift range around the layer color.
		/// </summary>
		[WidgetDefaultString("auto")]
		public AnnotationAppearanceMode OverlayTextColorMode
		{
			get
			{
				return (AnnotationAppearanceMode)this.GetValue(ValueOverlay.OverlayTextColorModeProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextColorModeProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets whether the color of the overlay should always match the layer color for the overlay text.
		/// </summary>
		[WidgetDefaultBoolean(true)]
		public bool OverlayTextColorMatchLayer
		{
			get
			{
				return (bool)this.GetValue(ValueOverlay.OverlayTextColorMatchLayerProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextColorMatchLayerProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the shift to be applied to the overlay text background.
		/// </summary>
		[WidgetDefaultNumber(double.NaN)]
		public double OverlayTextBackgroundShift
		{
			get
			{
				return (double)this.GetValue(ValueOverlay.OverlayTextBackgroundShiftProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextBackgroundShiftProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets how the overlay text background is determined within the specified shift range around the layer color.
		/// </summary>
		[WidgetDefaultString("auto")]
		public AnnotationAppearanceMode OverlayTextBackgroundMode
		{
			get
			{
				return (AnnotationAppearanceMode)this.GetValue(ValueOverlay.OverlayTextBackgroundModeProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextBackgroundModeProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets whether the color of the overlay text background should always match the layer color.
		/// </summary>
		[WidgetDefaultBoolean(false)]
		public bool OverlayTextBackgroundMatchLayer
		{
			get
			{
				return (bool)this.GetValue(ValueOverlay.OverlayTextBackgroundMatchLayerProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextBackgroundMatchLayerProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets the shift to be applied to the overlay text border color.
		/// </summary>

		[WidgetDefaultNumber(double.NaN)]
		public double OverlayTextBorderShift
		{
			get
			{
				return (double)this.GetValue(ValueOverlay.OverlayTextBorderShiftProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextBorderShiftProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets how the overlay text border color is determined within the specified shift range around the layer color.
		/// </summary>
		[WidgetDefaultString("auto")]
		public AnnotationAppearanceMode OverlayTextBorderMode
		{
			get
			{
				return (AnnotationAppearanceMode)this.GetValue(ValueOverlay.OverlayTextBorderModeProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextBorderModeProperty, value);
			}
		}

		/// <summary>
		///  Gets or sets whether the border color of the overlay text should always match the layer color.
		/// </summary>
		[WidgetDefaultBoolean(false)]
		public bool OverlayTextBorderMatchLayer
		{
			get
			{
				return (bool)this.GetValue(ValueOverlay.OverlayTextBorderMatchLayerProperty);
			}
			set
			{
				this.SetValue(ValueOverlay.OverlayTextBorderMatchLayerProperty, value);
			}
		}

		/// <summary>
		/// Event occurs when the overlay text is updated
		/// </summary>
		public event OverlayTextUpdatingEventHandler StylingOverlayText;

		/// <summary>
		/// The frame from the last update, used to clear annotations later.
		/// </summary>
		private AxisAnnotationFrame _annotationFrame;
		private List<Axis> _annotatedAxes;
		/// <summary>
		/// Annotation pools per axis, shared with the frame manager across updates.
		/// </summary>
		private Dictionary<Axis, Pool<AxisAnnotation>> _annotations;

		/// <summary>
		/// Restores the default overlay font when the cached style is unset.
		/// </summary>
		private void PrepareFont()
		{
			if (OverlayTextUtil.IsUnset(this._OverlayTextStyle))
			{
				this._OverlayTextStyle = OverlayTextUtil.GetDefaultOverlayTextFont();
			}
		}

		/// <summary>
		/// value is a pixel coordinate on the axis. NaN means the overlay is not shown, and any
		/// existing annotation frame is cleared.
		/// </summary>
		protected void UpdateAnnotation(double value, bool forceAxisUpdate)
		{
			if (double.IsNaN(value))
			{
				if (this._annotationFrame != null)
				{
					AxisAnnotationFrameManager.Clear(this._annotationFrame);
					// After clearing, the update is forced as new so the cleared frame replaces
					// what the axes show.
					AxisAnnotationFrameManager.UpdateAnnoations(this, this._annotationFrame, true, this._annotations, this._annotatedAxes, forceAxisUpdate, this.AxisAnnotationInterpolatedValuePrecision, this.AxisAnnotationInterpolatedValuePrecision, this.AxisAnnotationFormatLabel, this.AxisAnnotationFormatLabel);
				}
				return;
			}
			
			Brush _brush;

			bool isNew = false;
			// The axis list and pools are created lazily, and isNew is true only on that first
			// call.
			if (this._annotations == null)
			{
				isNew = true;
				this._annotatedAxes = new List<Axis>();
				this._annotations = new Dictionary<Axis, Pool<AxisAnnotation>>();
			}

			// A fresh frame is built on every call and kept for the next clear.
			this._annotationFrame = new AxisAnnotationFrame();
			_brush = this.ActualBrush;
			// Falls back to Brush when ActualBrush has not been resolved.
			if (_brush == null)
			{
				_brush = this.Brush;
			}

            // Any previous overlay text is removed first, so hidden or empty text leaves nothing
            // behind.
            this.ValueOverlayView.ClearOverlayText();
			// Overlay text is only laid out for horizontal and vertical axes, never for angular or
			// radial ones.
			if ((this.Axis.Orientation == AxisOrientation.Horizontal || this.Axis.Orientation == AxisOrientation.Vertical))
			{
				this.PrepareFont();
				var fontInfo = this.OverlayTextStyle;
				
				bool visible =  OverlayTextUtil.IsRenderable(fontInfo, this.OverlayTextVisible);
				
				// The Hidden location suppresses the text even when OverlayTextVisible is true.
				if (this.OverlayTextLocation == OverlayTextLocation.Hidden)
				{
					visible = false;
				}
				// Text is shown only when it is renderable and non-empty.
				if (visible && !string.IsNullOrEmpty(this.OverlayText))
				{
					var isVertical = this.Axis.IsVertical;
					var args = new OverlayTextUpdatingEventArgs();
					args.TextLocation = this.OverlayTextLocation;
					args.TextAngle = this.OverlayTextAngle;
					args.TextVisible = this.OverlayTextVisible;
					args.TextContent = this.OverlayText;
					args.TextColorMode = this.OverlayTextColorMode;
					args.TextColorShift = this.OverlayTextColorShift;
					// When a MatchLayer flag is set, ActualBrush is used in place of the explicit
					// color.
					args.TextColor = this.OverlayTextColorMatchLayer ? this.ActualBrush : this.OverlayTextColor;
					args.BackgroundMode = this.OverlayTextBackgroundMode;
					args.BackgroundShift = this.OverlayTextBackgroundShift;
					args.Background = this.OverlayTextBackgroundMatchLayer ? this.ActualBrush : this.OverlayTextBackground;
					args.BorderMode = this.OverlayTextBorderMode;
					args.BorderShift = this.OverlayTextBorderShift;
					args.BorderStroke = this.OverlayTextBorderMatchLayer ? this.ActualBrush : this.OverlayTextBorderColor;
					args.BorderRadius = this.OverlayTextBorderRadius;
					args.BorderThickness = this.OverlayTextBorderThickness;
					args.ShapeBrush = this.ActualBrush;
					args.ShapeOutline = this.ActualOutline;
					// The flag is deliberately the axis's IsVertical. A value on a vertical axis
					// is drawn as a horizontal line across the plot, and a value on a horizontal
					// axis as a vertical one.
					args.ShapeIsHorizontal = isVertical;
					args.HorizontalMargin = this.OverlayTextHorizontalMargin;
					args.VerticalPadding = this.OverlayTextVerticalPadding;
					args.VerticalMargin = this.OverlayTextVerticalMargin;
					args.HorizontalPadding = this.OverlayTextHorizontalPadding;

					// Handlers may change any of the arguments. Validation runs afterwards so
					// their values are checked too.
					if (this.StylingOverlayText != null)
					{
						this.StylingOverlayText(this,args);
					}
					OverlayTextUtil.ValidateEvent(args);

					var overlayInfo = OverlayTextInfo.From(args);

					// Visibility is read again because the event handler may have turned the text
					// off.
					if (overlayInfo.TextVisible)
					{
						// Exactly one text element and one background rectangle are used.
						this.ValueOverlayView.OverlayTextPool.Count = 1;
                        this.ValueOverlayView.OverlayRectPool.Count = 1;

						overlayInfo.TextFont = fontInfo;
						overlayInfo.TextSize = this.View.MeasureText(overlayInfo.TextContent, overlayInfo.TextFont);
						overlayInfo.TextElement = this.ValueOverlayView.OverlayTextPool[0];
                        overlayInfo.RectElement = this.ValueOverlayView.OverlayRectPool[0];
						if (overlayInfo.ShapeIsHorizontal)
						{
							// Mapping world X 0 and 1 gives the pixel span of the whole world
							// width. NaN marks the coordinate that is not needed. The line's
							// bounds are 1 pixel thick at value, which is already in pixels.
							var start = this.SeriesViewer.FromWorld(new Point(0, double.NaN));
							var end = this.SeriesViewer.FromWorld(new Point(1, double.NaN));

							var actualWidth = end.X - start.X;
							overlayInfo.ShapeBounds = new Rect(start.X, value, actualWidth, 1);
						}
						else
						{
							// Same as the horizontal case, but spanning world Y 0 to 1 for a
							// vertical line at pixel X value.
							var start = this.SeriesViewer.FromWorld(new Point(double.NaN, 0));
							var end = this.SeriesViewer.FromWorld(new Point(double.NaN, 1));

							var actualHeight = end.Y - start.Y;
							overlayInfo.ShapeBounds = new Rect(value, start.Y, 1, actualHeight);
						}

						OverlayTextUtil.UpdateOverlayText(overlayInfo);
						// Font and metrics are applied after UpdateOverlayText has filled the
						// element.
						this.View.EnsureFont(overlayInfo.TextElement, overlayInfo.TextFont);
						this.View.EnsureMetrics(overlayInfo.TextElement, overlayInfo.TextFont);
                        
					}
				}
			}

			
			// When annotations are enabled, exactly one flag is true: the first for a horizontal
			// axis, the opposite one for a vertical axis. Both are false when annotations are
			// disabled.
			bool addAnnotationAxis = !this.Axis.IsVertical && this.IsAxisAnnotationEnabled;
			bool addAnnotationOpposite = this.Axis.IsVertical && this.IsAxisAnnotationEnabled;


			// The value is passed as both X and Y, and the same style settings fill both
			// annotation slots.
			AxisAnnotationFrameManager.Prepare(this._annotationFrame, new Point(value, value), this, this.SeriesViewer, this.GetEffectiveViewport(), _brush, AxisAnnotationBackground, AxisAnnotationBackgroundCornerRadius, AxisAnnotationTextColor, AxisAnnotationOutline, AxisAnnotationPadding, AxisAnnotationStrokeThickness, AxisAnnotationBackground, AxisAnnotationBackgroundCornerRadius, AxisAnnotationTextColor, AxisAnnotationOutline, AxisAnnotationPadding, AxisAnnotationStrokeThickness, addAnnotationAxis, addAnnotationOpposite);
			AxisAnnotationFrameManager.UpdateAnnoations(this, this._annotationFrame, isNew, this._annotations, this._annotatedAxes, forceAxisUpdate, this.AxisAnnotationInterpolatedValuePrecision, this.AxisAnnotationInterpolatedValuePrecision, this.AxisAnnotationFormatLabel, this.AxisAnnotationFormatLabel);
		}

		#endregion



		/// <summary>
		/// Always true for this class.
		/// </summary>
		public override bool IsValueOverlay
        {
            get
            {
                return true;
            }
        }

		/// <summary>
		/// Returns null when no axis is set.
		/// </summary>
		public string GetLabel(double value)
		{
		if (this.Axis != null)
		{
			return this.Axis.GetValueLabel(value);
		}
		return null;
		}

		public string LabelResolved
		{
			get
			{
				var label = GetLabel(this.Value);
				if (label == null)
				{
					// Fallback format with at most two decimals, using the current culture.
					// Example: 3.14159 gives "3.14" and 2 gives "2".
					return string.Format("{0:0.##}", this.Value);
				}
				return label;
			}
		}

    }
}
