using System;
using System.Windows.Media;
using System.Windows;
using System.Collections.Generic;
using Infragistics.Controls.Charts.Util;
using System.Windows.Shapes;
using Infragistics;
using System.Linq;
using System.Runtime.CompilerServices;
using Infragistics.Collections;

namespace Infragistics.Controls.Charts
{
	/// <summary>
	/// A base class drawing custom data annotations on a chart.
	/// </summary>
	public abstract class DataAnnotationShapeLayer : DataAnnotationAxisLayer
    {
        #region Properties
        #region Annotation Custom

        #region AnnotationShapeVisible
        /// <summary>
        /// Identifies the <see cref="AnnotationShapeVisible"/> dependency property.
        /// </summary>
		public static readonly DependencyProperty AnnotationShapeVisibleProperty = DependencyProperty.Register(AnnotationShapeVisiblePropertyName, typeof(bool), typeof(DataAnnotationShapeLayer), new PropertyMetadata(true, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(AnnotationShapeVisiblePropertyName, e.OldValue, e.NewValue);
        }));

        internal const string AnnotationShapeVisiblePropertyName = "AnnotationShapeVisible";

        /// <summary>
        /// Gets or sets whether the line or shape used to mark data points is visible.
        /// </summary>
        /// <remarks>
        /// <para class="body">Setting the AnnotationShapeVisible property to false hides the shape.  This is useful in the case of focusing attention on the overlay text.</para>
        /// </remarks>
        [WidgetDefaultBoolean(true)]
        public bool AnnotationShapeVisible
        {
            get
            {
                return (bool)base.GetValue(DataAnnotationShapeLayer.AnnotationShapeVisibleProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.AnnotationShapeVisibleProperty, value);
            }
        }
        #endregion
        #endregion

        #region Items Source

        #region ItemsUseWorldCoordinates
        /// <summary>
        /// Identifies the <see cref="ItemsUseWorldCoordinates"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsUseWorldCoordinatesProperty = DependencyProperty.Register(ItemsUseWorldCoordinatesPropertyName, typeof(bool), typeof(DataAnnotationShapeLayer), new PropertyMetadata(false, (sender, e) =>
        {
            ((DataAnnotationShapeLayer)sender).RaisePropertyChanged(ItemsUseWorldCoordinatesPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string ItemsUseWorldCoordinatesPropertyName = "ItemsUseWorldCoordinates";

        /// <summary>
        /// Gets or sets whether the values in the items source are expected to use the world scale.
        /// </summary>
        /// <remarks>
        /// <para class="body">A value of false causes the items source values to be interpreted by the axis just like a crosshair, as displayed in axis units.
        /// A value of true causes the items source values to use world fractional coordinates, where (0, 0) represents the upper left corner of the view,
        /// and (1, 1) represents the bottom right. The actual value of the world scale depends on how the chart is zoomed or panned. Using world coordinates
        /// allows the annotations to be seen as they are if the chart is panned or zoomed in any way. For large datasets and smaller annotations, the use
        /// of the world scale causes the annotation to be clipped to the chart as a whole but not to the axes.</para>
        /// <para class="body">Note: Unlike the X and Y properties, which clamp the value of data points to the range of the axis.
        /// ItemsSource values outside that range may not appear. ItemsSource values, when Number.NEGATIVE_INFINITY is given to the x or y properties
        /// of any style, Number.NEGATIVE_INFINITY translates to World.MinX/MinY in world scale for calculating the value. If Number.POSITIVE_INFINITY
        /// is given, 1.0 is translate to World.MaxX/MaxY in world scale.</para>
        /// </remarks>
        [WidgetDefaultBoolean(false)]
        public bool ItemsUseWorldCoordinates
        {
            get
            {
                return (bool)base.GetValue(DataAnnotationShapeLayer.ItemsUseWorldCoordinatesProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.ItemsUseWorldCoordinatesProperty, value);
            }
        }

        #endregion
        #endregion

        #region Overlay Text

        #region OverlayTextLocation
        /// <summary>
        /// Identifies the <see cref="OverlayTextLocation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextLocationProperty = DependencyProperty.Register(OverlayTextLocationPropertyName, typeof(OverlayTextLocation), typeof(DataAnnotationShapeLayer), new PropertyMetadata(OverlayTextLocation.Auto, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextLocationPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextLocationPropertyName = "OverlayTextLocation";

        /// <summary>
        /// Gets or sets where to put the data annotations overlay text relative to the shape.
        /// </summary>
        /// <remarks>
        /// <para class="body">This property supports auto detection of likely good positions for the text, by using the value of 'Auto'.
        /// Auto only considers horizontal positioning for the text. Also, the vertical and horizontal margins still apply to text
        /// placement when the mode is set to auto.</para>
        /// </remarks>
        [WidgetDefaultString("auto")]
		public OverlayTextLocation OverlayTextLocation
        {
            get
            {
                return (OverlayTextLocation)base.GetValue(DataAnnotationShapeLayer.OverlayTextLocationProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextLocationProperty, value);
            }
        }
        #endregion

        #region OverlayTextHorizontalMargin
        /// <summary>
        /// Identifies the <see cref="OverlayTextHorizontalMargin"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextHorizontalMarginProperty = DependencyProperty.Register(OverlayTextHorizontalMarginPropertyName, typeof(double), typeof(DataAnnotationShapeLayer), new PropertyMetadata(double.NaN, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextHorizontalMarginPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextHorizontalMarginPropertyName = "OverlayTextHorizontalMargin";

        /// <summary>
        /// Gets or sets the horizontal padding between the overlay text and a corner of the crosshrair when the mode is set to 'auto'.
        /// </summary>
        [WidgetDefaultNumber(double.NaN)]
        public double OverlayTextHorizontalMargin
        {
            get
            {
                return (double)base.GetValue(DataAnnotationShapeLayer.OverlayTextHorizontalMarginProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextHorizontalMarginProperty, value);
            }
        }
        #endregion

        #region OverlayTextVerticalMargin
        /// <summary>
        /// Identifies the <see cref="OverlayTextVerticalMargin"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextVerticalMarginProperty = DependencyProperty.Register(OverlayTextVerticalMarginPropertyName, typeof(double), typeof(DataAnnotationShapeLayer), new PropertyMetadata(double.NaN, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextVerticalMarginPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextVerticalMarginPropertyName = "OverlayTextVerticalMargin";

        /// <summary>
        /// Gets or sets the vertical padding between the overlay text and a corner of the crosshrair when the mode is set to 'auto'.
        /// </summary>
        [WidgetDefaultNumber(double.NaN)]
        public double OverlayTextVerticalMargin
        {
            get
            {
                return (double)base.GetValue(DataAnnotationShapeLayer.OverlayTextVerticalMarginProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextVerticalMarginProperty, value);
            }
        }
        #endregion

        #region OverlayTextHorizontalPadding
        /// <summary>
        /// Identifies the <see cref="OverlayTextHorizontalPadding"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextHorizontalPaddingProperty = DependencyProperty.Register(OverlayTextHorizontalPaddingPropertyName, typeof(double), typeof(DataAnnotationShapeLayer), new PropertyMetadata(double.NaN, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextHorizontalPaddingPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextHorizontalPaddingPropertyName = "OverlayTextHorizontalPadding";

        /// <summary>
        /// Gets or sets the horizontal distance between the overlay text and its background.
        /// </summary>
        [WidgetDefaultNumber(double.NaN)]
        public double OverlayTextHorizontalPadding
        {
            get
            {
                return (double)base.GetValue(DataAnnotationShapeLayer.OverlayTextHorizontalPaddingProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextHorizontalPaddingProperty, value);
            }
        }
        #endregion

        #region OverlayTextVerticalPadding
        /// <summary>
        /// Identifies the <see cref="OverlayTextVerticalPadding"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextVerticalPaddingProperty = DependencyProperty.Register(OverlayTextVerticalPaddingPropertyName, typeof(double), typeof(DataAnnotationShapeLayer), new PropertyMetadata(double.NaN, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextVerticalPaddingPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextVerticalPaddingPropertyName = "OverlayTextVerticalPadding";

        /// <summary>
        /// Gets or sets the vertical distance between the overlay text and its background.
        /// </summary>
        [WidgetDefaultNumber(double.NaN)]
        public double OverlayTextVerticalPadding
        {
            get
            {
                return (double)base.GetValue(DataAnnotationShapeLayer.OverlayTextVerticalPaddingProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextVerticalPaddingProperty, value);
            }
        }
        #endregion

        #region OverlayTextAngle
        /// <summary>
        /// Identifies the <see cref="OverlayTextAngle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextAngleProperty = DependencyProperty.Register(OverlayTextAnglePropertyName, typeof(double), typeof(DataAnnotationShapeLayer), new PropertyMetadata(double.NaN, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextAnglePropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextAnglePropertyName = "OverlayTextAngle";

        /// <summary>
        /// Gets or sets the angle, in degrees, at which the overlay text will be rotated.
        /// </summary>
        /// <remarks>
        /// <para class="body">Setting the OverlayTextAngle property defines how much rotation should be applied to the overlay text. Each annotation can
        /// override this.</para>
        /// </remarks>
        [WidgetDefaultNumber(double.NaN)]
        public double OverlayTextAngle
        {
            get
            {
                return (double)base.GetValue(DataAnnotationShapeLayer.OverlayTextAngleProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextAngleProperty, value);
            }
        }
        #endregion

        #region OverlayTextColor
        /// <summary>
        /// Identifies the <see cref="OverlayTextColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextColorProperty = DependencyProperty.Register(OverlayTextColorPropertyName, typeof(Brush), typeof(DataAnnotationShapeLayer), new PropertyMetadata(null, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextColorPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextColorPropertyName = "OverlayTextColor";

        /// <summary>
        /// Gets or sets the color used to display the text that is overlayed to the annotation.
        /// </summary>
        /// <remarks>
        /// <para class="body">This defines the default text color, but this property can be overridden per annotation.</para>
        /// </remarks>
        public Brush OverlayTextColor
        {
            get
            {
                return (Brush)base.GetValue(DataAnnotationShapeLayer.OverlayTextColorProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextColorProperty, value);
            }
        }
        #endregion

        #region OverlayTextBackground
        /// <summary>
        /// Identifies the <see cref="OverlayTextBackground"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextBackgroundProperty = DependencyProperty.Register(OverlayTextBackgroundPropertyName, typeof(Brush), typeof(DataAnnotationShapeLayer), new PropertyMetadata(null, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextBackgroundPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextBackgroundPropertyName = "OverlayTextBackground";

        /// <summary>
        /// Gets or sets the background color of the overlay text.
        /// </summary>
        /// <remarks>
        /// <para class="body">This defines the default background, but this property can be overridden per annotation.</para>
        /// </remarks>
        public Brush OverlayTextBackground
        {
            get
            {
                return (Brush)base.GetValue(DataAnnotationShapeLayer.OverlayTextBackgroundProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextBackgroundProperty, value);
            }
        }
        #endregion

        #region OverlayTextBorderColor
        /// <summary>
        /// Identifies the <see cref="OverlayTextBorderColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextBorderColorProperty = DependencyProperty.Register(OverlayTextBorderColorPropertyName, typeof(Brush), typeof(DataAnnotationShapeLayer), new PropertyMetadata(null, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextBorderColorPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextBorderColorPropertyName = "OverlayTextBorderColor";

        /// <summary>
        /// Gets or sets the color of the border around the overlay text.
        /// </summary>
        /// <remarks>
        /// <para class="body">This defines the default border color, but this property can be overridden per annotation.</para>
        /// </remarks>
        public Brush OverlayTextBorderColor
        {
            get
            {
                return (Brush)base.GetValue(DataAnnotationShapeLayer.OverlayTextBorderColorProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextBorderColorProperty, value);
            }
        }
        #endregion

        #region OverlayTextBorderRadius
        /// <summary>
        /// Identifies the <see cref="OverlayTextBorderRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextBorderRadiusProperty = DependencyProperty.Register(OverlayTextBorderRadiusPropertyName, typeof(double), typeof(DataAnnotationShapeLayer), new PropertyMetadata(double.NaN, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextBorderRadiusPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextBorderRadiusPropertyName = "OverlayTextBorderRadius";

        /// <summary>
        /// Gets or sets the radius of the rounded corners of the border around the overlay text.
        /// </summary>
        /// <remarks>
        /// <para class="body">This defines the default border radius, but this property can be overridden per annotation.</para>
        /// </remarks>
        [WidgetDefaultNumber(double.NaN)]
        public double OverlayTextBorderRadius
        {
            get
            {
                return (double)base.GetValue(DataAnnotationShapeLayer.OverlayTextBorderRadiusProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextBorderRadiusProperty, value);
            }
        }
        #endregion

        #region OverlayTextBorderThickness
        /// <summary>
        /// Identifies the <see cref="OverlayTextBorderThickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextBorderThicknessProperty = DependencyProperty.Register(OverlayTextBorderThicknessPropertyName, typeof(double), typeof(DataAnnotationShapeLayer), new PropertyMetadata(1.0, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextBorderThicknessPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextBorderThicknessPropertyName = "OverlayTextBorderThickness";

        /// <summary>
        /// Gets or sets the thickness of the border around the overlay text.
        /// </summary>
        /// <remarks>
        /// <para class="body">This defines the default border thickness, but this property can be overridden per annotation.</para>
        /// </remarks>
        [WidgetDefaultNumber(1.0)]
        public double OverlayTextBorderThickness
        {
            get
            {
                return (double)base.GetValue(DataAnnotationShapeLayer.OverlayTextBorderThicknessProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextBorderThicknessProperty, value);
            }
        }
        #endregion

        #region OverlayTextVisible
        /// <summary>
        /// Identifies the <see cref="OverlayTextVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextVisibleProperty = DependencyProperty.Register(OverlayTextVisiblePropertyName, typeof(bool), typeof(DataAnnotationShapeLayer), new PropertyMetadata(true, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextVisiblePropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextVisiblePropertyName = "OverlayTextVisible";

        /// <summary>
        /// Gets or sets whether the overlay text is visible.
        /// </summary>
        /// <remarks>
        /// <para class="body">Setting the OverlayTextVisible property to false hides the text overlay for all visible annotations.</para>
        /// </remarks>
        [WidgetDefaultBoolean(true)]
        public bool OverlayTextVisible
        {
            get
            {
                return (bool)base.GetValue(DataAnnotationShapeLayer.OverlayTextVisibleProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextVisibleProperty, value);
            }
        }
        #endregion

        #region OverlayTextMemberPath
        /// <summary>
        /// Identifies the <see cref="OverlayTextMemberPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextMemberPathProperty = DependencyProperty.Register(OverlayTextMemberPathPropertyName, typeof(string), typeof(DataAnnotationShapeLayer), new PropertyMetadata(null, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextMemberPathPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextMemberPathPropertyName = "OverlayTextMemberPath";

        /// <summary>
        /// Gets or sets the property of each data item to use for text in the overlay.
        /// </summary>
        /// <remarks>
        /// Setting this sets the property that the overlay text column is represented on 
        /// the generalized ItemsSource interface in the item that is passed in. When the
        /// ItemsSource is set to a data source of items that are not objects, ignore this
        /// setting and use the OverlayText property to set a static text overlay value for
        /// all annotations.
        /// </remarks>
        [XamTwoWayProperty(true)]
        [WidgetDefaultString("null")]
        public string OverlayTextMemberPath
        {
            get
            {
                return (string)base.GetValue(DataAnnotationShapeLayer.OverlayTextMemberPathProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextMemberPathProperty, value);
            }
        }
        #endregion

        #region OverlayTextColumn
        internal const string OverlayTextColumnPropertyName = "OverlayTextColumn";

        private IFastItemColumn<object> _OverlayTextColumn;
        protected internal IFastItemColumn<object> OverlayTextColumn
        {
            get 
            { 
                return this._OverlayTextColumn; 
            }
            set 
            {
                if (_OverlayTextColumn != value)
                {
                    IFastItemColumn<object> oldValue = _OverlayTextColumn;
                    _OverlayTextColumn = value;
                    RaisePropertyChanged(OverlayTextColumnPropertyName, oldValue, _OverlayTextColumn);
                }
            }
        }
        #endregion

        #region OverlayText
        /// <summary>
        /// Identifies the <see cref="OverlayText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextProperty = DependencyProperty.Register(OverlayTextPropertyName, typeof(string), typeof(DataAnnotationShapeLayer), new PropertyMetadata(null, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextPropertyName = "OverlayText";

        /// <summary>
        /// Gets or sets the text to display in the center of each data annotation.
        /// </summary>
        /// <remarks>
        /// <para class="body">Setting this property applies the same text to all annotations. Instead,  bind OverlayTextMemberPath
        /// to a property on a collection of data annotation objects.</para>
        /// </remarks>
        [XamTwoWayProperty(true)]
        [WidgetDefaultString("null")]
        public string OverlayText
        {
            get
            {
                return (string)base.GetValue(DataAnnotationShapeLayer.OverlayTextProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextProperty, value);
            }
        }
        #endregion

        #region OverlayTextColorShift
        /// <summary>
        /// Identifies the <see cref="OverlayTextColorShift"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextColorShiftProperty = DependencyProperty.Register(OverlayTextColorShiftPropertyName, typeof(double), typeof(DataAnnotationShapeLayer), new PropertyMetadata(double.NaN, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextColorShiftPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextColorShiftPropertyName = "OverlayTextColorShift";

        /// <summary>
        /// Gets or sets the amount by which to shift the text color based on the marker color.
        /// </summary>
        [WidgetDefaultNumber(double.NaN)]
        public double OverlayTextColorShift
        {
            get
            {
                return (double)base.GetValue(DataAnnotationShapeLayer.OverlayTextColorShiftProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextColorShiftProperty, value);
            }
        }
        #endregion

        #region OverlayTextColorMode
        /// <summary>
        /// Identifies the <see cref="OverlayTextColorMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextColorModeProperty = DependencyProperty.Register(OverlayTextColorModePropertyName, typeof(AnnotationAppearanceMode), typeof(DataAnnotationShapeLayer), new PropertyMetadata(AnnotationAppearanceMode.Auto, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextColorModePropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextColorModePropertyName = "OverlayTextColorMode";

        /// <summary>
        /// Gets or sets whether the overlay text color is shifted or matched to the associated annotation.
        /// </summary>
        /// <remarks>
        /// <para class="body">The default 'Auto' option resolves to 'Opacity' when FillOpacity is not full, and to 'Brightness' otherwise. 
        /// Setting this property to 'Brightness' or 'Saturation' will shift the color of the overlay text slightly away from the annotation color to make the text more or 
        /// less conspicuous. Setting this property to 'Opacity' will apply an opacity to the overlay text rendering which is equal to the current 
        /// fill opacity of the series. Setting it to 'Custom' will interpret the OverlayTextColor property as the literal text color and ignore the annotation color.
        /// The default range to shift the color is between 0 and 1, and so a ColorShift value of 0.1 will shift the overlay text color by 10% in the selected direction.
        /// Setting a different value for this shift amount will change how drastic the shift is.</para>
        ///</remarks>
        [WidgetDefaultString("auto")]
        public AnnotationAppearanceMode OverlayTextColorMode
        {
            get
            {
                return (AnnotationAppearanceMode)base.GetValue(DataAnnotationShapeLayer.OverlayTextColorModeProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextColorModeProperty, value);
            }
        }
        #endregion

        #region OverlayTextColorMatchLayer
        /// <summary>
        /// Identifies the <see cref="OverlayTextColorMatchLayer"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextColorMatchLayerProperty = DependencyProperty.Register(OverlayTextColorMatchLayerPropertyName, typeof(bool), typeof(DataAnnotationShapeLayer), new PropertyMetadata(true, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextColorMatchLayerPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextColorMatchLayerPropertyName = "OverlayTextColorMatchLayer";

        /// <summary>
        /// Gets or sets whether the label color for layers matches its marker color or the SeriesViewer LabelTextColor.
        /// </summary>
        /// <remarks>
        /// <para class="body">The alignment of the colors takes any color shift or opacity setting into account. For example, a shift mode with
        /// a background color shift of 0.1 will shift the background color 10% in the background shift direction for the overlay.</para>
        /// </remarks>
        [WidgetDefaultBoolean(true)]
        public bool OverlayTextColorMatchLayer
        {
            get
            {
                return (bool)base.GetValue(DataAnnotationShapeLayer.OverlayTextColorMatchLayerProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextColorMatchLayerProperty, value);
            }
        }
        #endregion

        #region OverlayTextBackgroundShift
        /// <summary>
        /// Identifies the <see cref="OverlayTextBackgroundShift"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextBackgroundShiftProperty = DependencyProperty.Register(OverlayTextBackgroundShiftPropertyName, typeof(double), typeof(DataAnnotationShapeLayer), new PropertyMetadata(double.NaN, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextBackgroundShiftPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextBackgroundShiftPropertyName = "OverlayTextBackgroundShift";

        /// <summary>
        /// Gets or sets the amount by which to shift the overlay text background color based on the annotation color.
        /// </summary>
        [WidgetDefaultNumber(double.NaN)]
        public double OverlayTextBackgroundShift
        {
            get
            {
                return (double)base.GetValue(DataAnnotationShapeLayer.OverlayTextBackgroundShiftProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextBackgroundShiftProperty, value);
            }
        }
        #endregion

        #region OverlayTextBackgroundMode
        /// <summary>
        /// Identifies the <see cref="OverlayTextBackgroundMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextBackgroundModeProperty = DependencyProperty.Register(OverlayTextBackgroundModePropertyName, typeof(AnnotationAppearanceMode), typeof(DataAnnotationShapeLayer), new PropertyMetadata(AnnotationAppearanceMode.Auto, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextBackgroundModePropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextBackgroundModePropertyName = "OverlayTextBackgroundMode";

        /// <summary>
        /// Gets or sets whether the text background color is shifted or matched to the annotation color.
        /// </summary>
        /// <remarks>
        /// <para class="body">The default 'Auto' option resolves to 'Opacity' when FillOpacity is not full, and to 'Brightness' otherwise. 
        /// Setting this property to 'Brightness' or 'Saturation' will shift the color of the background slightly away from the annotation color to make the text more or 
        /// less conspicuous. Setting this property to 'Opacity' or 'DashPattern' will apply an opacity to the the droplines that are
        /// rendered that corresponds to the series fill color. Setting it to 'Custom' will interpret the OverlayTextBackground property 
        /// as the literal background color and ignore the marker color. 
        /// The default range to shift the color is between 0 and 1, and so a  'ColorShift' value of 0.2 will shift the color by 20% in the selected direction.
        /// Setting a different value for this shift amount will change how drastic the shift is.</para>
        ///</remarks>
        [WidgetDefaultString("auto")]
        public AnnotationAppearanceMode OverlayTextBackgroundMode
        {
            get
            {
                return (AnnotationAppearanceMode)base.GetValue(DataAnnotationShapeLayer.OverlayTextBackgroundModeProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextBackgroundModeProperty, value);
            }
        }
        #endregion

        #region OverlayTextBackgroundMatchLayer
        /// <summary>
        /// Identifies the <see cref="OverlayTextBackgroundMatchLayer"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextBackgroundMatchLayerProperty = DependencyProperty.Register(OverlayTextBackgroundMatchLayerPropertyName, typeof(bool), typeof(DataAnnotationShapeLayer), new PropertyMetadata(false, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextBackgroundMatchLayerPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextBackgroundMatchLayerPropertyName = "OverlayTextBackgroundMatchLayer";

        /// <summary>
        /// Gets or sets whether the background color for text overlay matches its marker color or the SeriesViewer LabelTextColor.
        /// </summary>
        /// <remarks>
        /// <para class="body">The alignment of the colors takes any color shift or opacity setting into account. For example, a shift mode with
        /// a background color shift of 0.1 will shift the background color 10% in the background shift direction for the overlay.</para>
        /// </remarks>
        [WidgetDefaultBoolean(false)]
        public bool OverlayTextBackgroundMatchLayer
        {
            get
            {
                return (bool)base.GetValue(DataAnnotationShapeLayer.OverlayTextBackgroundMatchLayerProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextBackgroundMatchLayerProperty, value);
            }
        }
        #endregion

        #region OverlayTextBorderShift
        /// <summary>
        /// Identifies the <see cref="OverlayTextBorderShift"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextBorderShiftProperty = DependencyProperty.Register(OverlayTextBorderShiftPropertyName, typeof(double), typeof(DataAnnotationShapeLayer), new PropertyMetadata(double.NaN, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextBorderShiftPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextBorderShiftPropertyName = "OverlayTextBorderShift";

        /// <summary>
        /// Gets or sets the amount by which to shift the text borders based on the annotation color.
        /// </summary>
        [WidgetDefaultNumber(double.NaN)]
        public double OverlayTextBorderShift
        {
            get
            {
                return (double)base.GetValue(DataAnnotationShapeLayer.OverlayTextBorderShiftProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextBorderShiftProperty, value);
            }
        }
        #endregion

        #region OverlayTextBorderMode
        /// <summary>
        /// Identifies the <see cref="OverlayTextBorderMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextBorderModeProperty = DependencyProperty.Register(OverlayTextBorderModePropertyName, typeof(AnnotationAppearanceMode), typeof(DataAnnotationShapeLayer), new PropertyMetadata(AnnotationAppearanceMode.Auto, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextBorderModePropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextBorderModePropertyName = "OverlayTextBorderMode";

        /// <summary>
        /// Gets or sets whether the text border color is shifted or matched to the annotation color.
        /// </summary>
        /// <remarks>
        /// <para class="body">The default 'Auto' option resolves to 'Opacity' when FillOpacity is not full, and to 'Brightness' otherwise. 
        /// Setting this property to 'Brightness' or 'Saturation' will shift the color of the border slightly away from the annotation color to make the text more or 
        /// less conspicuous. Setting this property to 'Opacity' will apply an opacity to the the droplines that is rendered that corresponds to the series
        /// border color. Setting it to 'Custom' will interpret the OverlayTextBorder property as the literal border color and ignore the annotation color.
        /// The default range to shift the color is between 0 and 1, and so a 'ColorShift' value of 0.2 will shift the color by 20% in the selected direction.
        /// Setting a different value for this shift amount will change how drastic the shift is.</para>
        ///</remarks>
        [WidgetDefaultString("auto")]
        public AnnotationAppearanceMode OverlayTextBorderMode
        {
            get
            {
                return (AnnotationAppearanceMode)base.GetValue(DataAnnotationShapeLayer.OverlayTextBorderModeProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextBorderModeProperty, value);
            }
        }
        #endregion

        #region OverlayTextBorderMatchLayer
        /// <summary>
        /// Identifies the <see cref="OverlayTextBorderMatchLayer"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextBorderMatchLayerProperty = DependencyProperty.Register(OverlayTextBorderMatchLayerPropertyName, typeof(bool), typeof(DataAnnotationShapeLayer), new PropertyMetadata(false, (sender, e) =>
        {
			((DataAnnotationShapeLayer)sender).RaisePropertyChanged(OverlayTextBorderMatchLayerPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextBorderMatchLayerPropertyName = "OverlayTextBorderMatchLayer";

        /// <summary>
        /// Gets or sets whether the label border color matches its marker color or the SeriesViewer LabelBorderColor.
        /// </summary>
        /// <remarks>
        /// <para class="body">The alignment of the colors takes any color shift and opacity settings into account. For example, a shift mode with with 
        /// a border color shift of 0.1 will shift the border color 10% in the border shift direction for the overlay.</para>
        /// </remarks>
        [WidgetDefaultBoolean(false)]
        public bool OverlayTextBorderMatchLayer
        {
            get
            {
                return (bool)base.GetValue(DataAnnotationShapeLayer.OverlayTextBorderMatchLayerProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextBorderMatchLayerProperty, value);
            }
        }
        #endregion

        #region OverlayTextFontFamily
        /// <summary>
        /// Identifies the <see cref="OverlayTextFontFamily"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextFontFamilyProperty = DependencyProperty.Register(OverlayTextFontFamilyPropertyName, typeof(FontFamily), typeof(DataAnnotationShapeLayer), new PropertyMetadata(Defaults.DataAnnotationOverlayFontFamily, (s, e) =>
        {
			((DataAnnotationShapeLayer)s).RaisePropertyChanged(OverlayTextFontFamilyPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextFontFamilyPropertyName = "OverlayTextFontFamily";
        private FontInfo _OverlayTextStyle;
        /// <summary>
        /// Gets or sets the font family of the font used to display overlay text annotations.
        /// </summary>
        public FontFamily OverlayTextFontFamily
        {
            get
            {
                return (FontFamily)base.GetValue(DataAnnotationShapeLayer.OverlayTextFontFamilyProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextFontFamilyProperty, value);
            }
        }
        #endregion

        #region OverlayTextFontSize
        /// <summary>
        /// Identifies the <see cref="OverlayTextFontSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextFontSizeProperty = DependencyProperty.Register(OverlayTextFontSizePropertyName, typeof(double), typeof(DataAnnotationShapeLayer), new PropertyMetadata(Defaults.DataAnnotationOverlayFontSize, (s, e) =>
        {
			((DataAnnotationShapeLayer)s).RaisePropertyChanged(OverlayTextFontSizePropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextFontSizePropertyName = "OverlayTextFontSize";

        /// <summary>
        /// Gets or sets the font size of the font used to display overlay text annotations.
        /// </summary>
        public double OverlayTextFontSize
        {
            get
            {
                return (double)base.GetValue(DataAnnotationShapeLayer.OverlayTextFontSizeProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextFontSizeProperty, value);
            }
        }
        #endregion

        #region OverlayTextFontStretch
        /// <summary>
        /// Identifies the <see cref="OverlayTextFontStretch"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextFontStretchProperty = DependencyProperty.Register(OverlayTextFontStretchPropertyName, typeof(FontStretch), typeof(DataAnnotationShapeLayer), new PropertyMetadata(Defaults.DataAnnotationOverlayFontStretch, (s, e) =>
        {
			((DataAnnotationShapeLayer)s).RaisePropertyChanged(OverlayTextFontStretchPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextFontStretchPropertyName = "OverlayTextFontStretch";

        /// <summary>
        /// Gets or sets the font stretch of the font used to display overlay text annotations.
        /// </summary>
        public FontStretch OverlayTextFontStretch
        {
            get
            {
                return (FontStretch)base.GetValue(DataAnnotationShapeLayer.OverlayTextFontStretchProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextFontStretchProperty, value);
            }
        }
        #endregion

        #region OverlayTextFontStyle
        /// <summary>
        /// Identifies the <see cref="OverlayTextFontStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextFontStyleProperty = DependencyProperty.Register(OverlayTextFontStylePropertyName, typeof(FontStyle), typeof(DataAnnotationShapeLayer), new PropertyMetadata(Defaults.DataAnnotationOverlayFontStyle, (s, e) =>
        {
			((DataAnnotationShapeLayer)s).RaisePropertyChanged(OverlayTextFontStylePropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextFontStylePropertyName = "OverlayTextFontStyle";

        /// <summary>
        /// Gets or sets the font style of the font used to display overlay text annotations.
        /// </summary>
        public FontStyle OverlayTextFontStyle
        {
            get
            {
                return (FontStyle)base.GetValue(DataAnnotationShapeLayer.OverlayTextFontStyleProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextFontStyleProperty, value);
            }
        }
        #endregion

        #region OverlayTextFontWeight
        /// <summary>
        /// Identifies the <see cref="OverlayTextFontWeight"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayTextFontWeightProperty = DependencyProperty.Register(OverlayTextFontWeightPropertyName, typeof(FontWeight), typeof(DataAnnotationShapeLayer), new PropertyMetadata(Defaults.DataAnnotationOverlayFontWeight, (s, e) =>
        {
			((DataAnnotationShapeLayer)s).RaisePropertyChanged(OverlayTextFontWeightPropertyName, e.OldValue, e.NewValue);
        }));

        internal const string OverlayTextFontWeightPropertyName = "OverlayTextFontWeight";

        /// <summary>
        /// Gets or sets the font weight of the font used to display overlay text annotations.
        /// </summary>
        public FontWeight OverlayTextFontWeight
        {
            get
            {
                return (FontWeight)base.GetValue(DataAnnotationShapeLayer.OverlayTextFontWeightProperty);
            }
            set
            {
                base.SetValue(DataAnnotationShapeLayer.OverlayTextFontWeightProperty, value);
            }
        }
        #endregion
        #endregion

        internal FontInfo OverlayTextStyle
        {
            get { return _OverlayTextStyle; }
            set { _OverlayTextStyle = value; }
        }
        #endregion

        internal List<DataAnnotationItem> _dataAnnotations = new List<DataAnnotationItem>();
        private List<Axis> _annotatedAxes;
        private Dictionary<Axis, Pool<AxisAnnotation>> _annotations;

        #region Events

		#region StylingOverlayText
        /// <summary>
        /// Occurs when an overlay on the shape layer is being prepared to be drawn.
        /// </summary>
        /// <remarks>
        /// <para class="body">This event allows the developer to examine the value of the overlay text, and by changing which item is passed in to that value, 
        /// influence how the overlay is drawn at render time. For example, if the overlay is being used to display dates, the developer may wish to trim them 
        /// down to their year. This event gives the opportunity to do this in a destructive manner.</para>
        /// <para class="body">It is important that this event be bound as early as possible in the application life cycle to prevent layer pool misses. To 
        /// accomplish this, it is recommended that the event be bound in the constructor.</para>
        /// </remarks>
		public event OverlayTextUpdatingEventHandler StylingOverlayText;

		#endregion

		#region StylingShapeAnnotation
        /// <summary>
        /// Occurs when one of the shapes is added.
        /// </summary>
		public event DataAnnotationShapeStyleEventHandler StylingShapeAnnotation;

		#endregion

		#region StylingAxisAnnotation
        /// <summary>
        /// Occurs when one of the axis annotations is added.
        /// </summary>
		public event DataAnnotationLabelStyleEventHandler StylingAxisAnnotation;

		#endregion

		#endregion

		#region Property Updates
		/// <summary>
		/// Handles changes to the properties of this layer.
		/// </summary>
		/// <param name="sender">The object whose property changed.</param>
		/// <param name="propertyName">The name of the changed property.</param>
		/// <param name="oldValue">The previous value.</param>
		/// <param name="newValue">The new value.</param>
		protected override void PropertyUpdatedOverride(object sender, string propertyName, object oldValue, object newValue)
		{
			// CrosshairPoint changes are swallowed before reaching the base class, so pointer
			// movement never dirties or re-renders this layer.
			if (propertyName == "CrosshairPoint")
			{
				return;
			}

			base.PropertyUpdatedOverride(sender, propertyName, oldValue, newValue);

			switch (propertyName)
			{
				case SeriesViewerPropertyName:
					// When the layer is detached from its viewer, the active frame is emptied and
					// pushed through the annotation manager with modified and forceAxisUpdate set.
					// This clears axis annotations already placed, which would otherwise stay on
					// the old axes.
					if (newValue == null && this._annotations != null && this._annotations.Count > 0)
					{
						DataAnnotationShapeLayerFrame frame;
						// While a transition runs, the transition frame is the one being drawn, so
						// it is the one that must be cleared.
						if (AnimationActive())
						{
							frame = (DataAnnotationShapeLayerFrame)this.TransitionFrame;
						}
						else
						{
							frame = (DataAnnotationShapeLayerFrame)this.CurrentFrame;
						}
						frame.Clear();
						UpdateAnnotationOn(frame, true, true);
					}
					break;

				case AnnotationShapeVisiblePropertyName:
				case AreaFillOpacityPropertyName:
					RenderSeries(true);
					break;

				case ItemsUseWorldCoordinatesPropertyName:
				case OverlayTextColumnPropertyName:
				case OverlayTextVisiblePropertyName:
				case OverlayTextLocationPropertyName:
				case OverlayTextAnglePropertyName:
				case OverlayTextColorPropertyName:
				case OverlayTextColorShiftPropertyName:
				case OverlayTextColorModePropertyName:
				case OverlayTextColorMatchLayerPropertyName:
				case OverlayTextBackgroundPropertyName:
				case OverlayTextBackgroundShiftPropertyName:
				case OverlayTextBackgroundModePropertyName:
				case OverlayTextBackgroundMatchLayerPropertyName:
				case OverlayTextBorderColorPropertyName:
				case OverlayTextBorderShiftPropertyName:
				case OverlayTextBorderModePropertyName:
				case OverlayTextBorderMatchLayerPropertyName:
				case OverlayTextBorderThicknessPropertyName:
				case OverlayTextBorderRadiusPropertyName:
				case OverlayTextHorizontalMarginPropertyName:
				case OverlayTextVerticalMarginPropertyName:
				case OverlayTextHorizontalPaddingPropertyName:
				case OverlayTextVerticalPaddingPropertyName:
					DirtyAnnotation();
					break;

				case FastItemsSourcePropertyName:
					OnItemsSourceChanged(oldValue, newValue);
					DirtyAnnotation();
					break;

				case OverlayTextFontFamilyPropertyName:
				case OverlayTextFontSizePropertyName:
				case OverlayTextFontStretchPropertyName:
				case OverlayTextFontStylePropertyName:
				case OverlayTextFontWeightPropertyName:
					// The cached font is rebuilt from all five properties whenever any one of them
					// changes.
					this._OverlayTextStyle = OverlayTextUtil.ResolveFont(this.OverlayTextFontSize, this.OverlayTextFontFamily, this.OverlayTextFontWeight, this.OverlayTextFontStyle, this.OverlayTextFontStretch);
					DirtyAnnotation();
					break;

				case OverlayTextMemberPathPropertyName:
				case OverlayTextPropertyName:
					// The overlay column is registered only while an items source exists. Without
					// one, OnItemsSourceChanged registers it later when a source arrives. The old
					// column is deregistered before the new one is registered, so a changed path
					// never leaves two columns on the source.
					if (this.FastItemsSource != null)
					{
						this.FastItemsSource.DeregisterColumn((IFastItemColumnPropertyName)this.OverlayTextColumn);
						this.OverlayTextColumn = RegisterObjectColumn(this.OverlayTextMemberPath);
					}
					break;
			}
		}

		internal bool IsValidMemberPath(string memberPath)
		{
			return !string.IsNullOrEmpty(memberPath);
		}

		protected override IFastItemColumn<double> RegisterDoubleColumn(string memberPath)
		{
			if (this.FastItemsSource == null)
			{
				return null;
			}
			if (!IsValidMemberPath(memberPath))
			{
				return null;
			}
			return base.RegisterDoubleColumn(memberPath);
		}

		protected override IFastItemColumn<object> RegisterObjectColumn(string memberPath)
		{
			if (this.FastItemsSource == null)
			{
				return null;
			}
			if (!IsValidMemberPath(memberPath))
			{
				return null;
			}
			return base.RegisterObjectColumn(memberPath);
		}

		internal void DeregisterColumn(IFastItemColumnPropertyName column)
		{
			if (this.FastItemsSource != null)
			{
				this.FastItemsSource.DeregisterColumn(column);
			}
		}

		/// <summary>
		/// Called when the items source of this layer changes.
		/// </summary>
		/// <param name="oldValue">The previous items source.</param>
		/// <param name="newValue">The new items source.</param>
		protected virtual void OnItemsSourceChanged(object oldValue, object newValue)
		{
			// Annotation items are index-aligned with the source rows, so any source change throws
			// them away. They are rebuilt by GenerateAnnotations once the annotation is dirtied.
			this._dataAnnotations.Clear();
			if (oldValue is IFastItemsSource)
			{
				((IFastItemsSource)oldValue).DeregisterColumn((IFastItemColumnPropertyName)this.OverlayTextColumn);
				this.OverlayTextColumn = null;
			}
			if (newValue is IFastItemsSource)
			{
				this.OverlayTextColumn = RegisterObjectColumn(this.OverlayTextMemberPath);
			}
		}

		/// <summary>
		/// Updates the data annotations when the items source reports a change.
		/// </summary>
		/// <param name="action">The kind of change.</param>
		/// <param name="position">The position of the first changed item.</param>
		/// <param name="count">The number of changed items.</param>
		/// <param name="propertyName">The name of the changed property.</param>
		protected override void DataUpdatedOverride(FastItemsSourceEventAction action, int position, int count, string propertyName)
		{
			base.DataUpdatedOverride(action, position, count, propertyName);
			switch (action)
			{
				case FastItemsSourceEventAction.Change:
					// Only the first changed position is regenerated, even when count is greater
					// than one.
					GenerateAnnotationShape(position);
					break;
				case FastItemsSourceEventAction.Insert:
					// New items are inserted at the same positions as the source rows, which keeps
					// _dataAnnotations index-aligned. Each one is generated right after insertion,
					// so GenerateAnnotationShape always sees a list entry at its index.
					for (int i = position; i < position + count; i++)
					{
						DataAnnotationItem annItem = new DataAnnotationItem();
						this._dataAnnotations.Insert(i, annItem);
						GenerateAnnotationShape(i);
					}
					break;
				case FastItemsSourceEventAction.Remove:
					// Removal needs no regeneration. Later items shift down with their rows, but
					// their DataIndex is reassigned during PrepareSeries.
					this._dataAnnotations.RemoveRange(position, count);
					break;
				case FastItemsSourceEventAction.Replace:
					for (int i = position; i < position + count; i++)
					{
						GenerateAnnotationShape(i);
					}
					break;
				case FastItemsSourceEventAction.Reset:
					GenerateAnnotations();
					break;
			}
			// Every data change re-renders, including change kinds the switch does not handle.
			RenderSeries(true);
		}
		#endregion

        #region Size
        internal virtual bool ShapeAnnotationIsFilled 
        {
            get
            {
                return true;
            }
        }
         #endregion 

        #region Constructor
        /// <summary>
		/// Initializes a new instance of the <see cref="DataAnnotationShapeLayer"/> class.
		/// </summary>
		public DataAnnotationShapeLayer()
		{
			DataAnnotationShapeLayerFrame frameBefore = new DataAnnotationShapeLayerFrame();
			DataAnnotationShapeLayerFrame frameCurrent = new DataAnnotationShapeLayerFrame();
			DataAnnotationShapeLayerFrame frameAfter = new DataAnnotationShapeLayerFrame();
			// This value is not used.
			double seconds = this.TransitionDuration.TotalSeconds;

			this.PreviousFrame = frameBefore;
			this.CurrentFrame = frameCurrent;
			this.TransitionFrame = frameAfter;

			this.DefaultStyleKey = typeof(DataAnnotationShapeLayer);
		}
		#endregion

		#region SeriesView
		protected override SeriesView CreateView()
		{
			return new DataAnnotationShapeLayerView(this);
		}

		/// <summary>
		/// Called when the view is created.
		/// </summary>
		/// <param name="view">The created view.</param>
		protected internal override void OnViewCreated(SeriesView view)
		{
			base.OnViewCreated(view);
			this.DataAnnotationView = (DataAnnotationShapeLayerView)view;
		}

		/// <summary>
		/// Gets or sets the DataAnnotationShapeLayerView that was created for this DataAnnotationShapeLayer.
		/// </summary>
		protected DataAnnotationShapeLayerView DataAnnotationView { get; set; }
		#endregion

		#region Content
		#region Initialization
		internal virtual void OnInitDefaults()
		{
			this.Thickness = Defaults.DataAnnotationShapeThickness;
			this.CachedActualThickness = Defaults.DataAnnotationShapeThickness;
			this.ActualThickness = Defaults.DataAnnotationShapeThickness;

			this.AreaFillOpacity = Defaults.DataAnnotationShapeFillOpacity;

			this.AnnotationBorderThickness = Defaults.DataAnnotationLabelThickness;

			this._OverlayTextStyle = OverlayTextUtil.GetDefaultOverlayTextFont();
		}
		#endregion

		#region Updates
		/// <summary>
		/// Called when a plot area or overlay recreated the content it holds.
		/// </summary>
		protected internal override void OnBeforeContentRefresh()
		{
			base.OnBeforeContentRefresh();
			// Work happens only when content is dirty or an animation is running. This avoids
			// regenerating annotations on every refresh.
			if (this.ContentInfo.IsDirty || AnimationActive())
			{
				// The dirty flag is cleared before regeneration, so a change raised during
				// GenerateAnnotations marks the annotation dirty again instead of being lost.
				if (this._dataAnnotationDirty)
				{
					this._dataAnnotationDirty = false;
					this.GenerateAnnotations();
				}

				if (AnimationActive())
				{
					UpdateAnnotations((DataAnnotationShapeLayerFrame)this.TransitionFrame, false);
				}
				else
				{
					UpdateAnnotations((DataAnnotationShapeLayerFrame)this.CurrentFrame, false);
				}
			}
		}

		/// <summary>
		/// Loads the data annotation items based on the items source.
		/// </summary>
		protected virtual void GenerateAnnotations()
		{
			// This rebuilds from scratch with one item per source row. An absent or empty source
			// leaves the list empty, so nothing is drawn.
			this._dataAnnotations.Clear();
			if (this.FastItemsSource == null || this.FastItemsSource.Count == 0)
				return;

			for (int i = 0; i < this.FastItemsSource.Count; i++)
			{
				DataAnnotationItem annItem = new DataAnnotationItem();
				this._dataAnnotations.Add(annItem);

				GenerateAnnotationShape(i);
			}
		}

        /// <summary>
        /// Loads the data annotation values for a particular data point.
        /// </summary>
        /// <param name="index">The data point position in the model data.</param>
        protected virtual void GenerateAnnotationShape(int index)
        {

        }

		/// <summary>
		/// The axis annotation pools are created on the first update only. That first call passes
		/// modified = true so the manager builds them fully.
		/// </summary>
		protected void UpdateAnnotations(DataAnnotationShapeLayerFrame frame, bool forceAxisUpdate)
		{
			bool modified = false;
			if (this._annotations == null)
			{
				modified = true;
				this._annotatedAxes = new List<Axis>();
				this._annotations = new Dictionary<Axis, Pool<AxisAnnotation>>();
			}
			UpdateAnnotationOn(frame, modified, forceAxisUpdate);
		}

		private void UpdateAnnotationOn(DataAnnotationShapeLayerFrame frame, bool modified, bool forceAxisUpdate)
		{
			DataAnnotationShapeFrameManager.UpdateAnnotations(this, frame, modified, this._annotations, this._annotatedAxes, forceAxisUpdate, this.AnnotationValueMinPrecision, this.AnnotationValueMaxPrecision);
		}
		#endregion
		#endregion

        #region Preparation

		#region Frames
		/// <summary>
		/// Prepare the specified <see cref="DataAnnotationShapeLayerFrame"/> for this <see cref="DataAnnotationShapeLayer"/>.
		/// </summary>
		/// <param name="frame">The <see cref="DataAnnotationShapeLayerFrame"/> to populate.</param>
		/// <param name="view">The DataAnnotationShapeLayerView for this DataAnnotationShapeLayer.</param>
		protected override void PrepareFrame(Frame frame, SeriesView view)
		{
			base.PrepareFrame(frame, view);

			DataAnnotationShapeLayerFrame f = (DataAnnotationShapeLayerFrame)frame;

            // This is always true here. Each prepared axis receives the same flag.
            bool useInterpolation = true;
			// The frame is cleared before it is refilled, so frame lists hold only the axes
			// prepared in this pass.
			f.Clear();

			this.PrepareSeriesCount = 0;
			// An explicit TargetAxis overrides TargetMode. When one is set, chart axes are not
			// scanned.
			if (this.TargetAxis != null)
			{
				if (IsAxisValid(this.TargetAxis))
				{
					PrepareSeries(TargetAxis, f, useInterpolation);
				}
			}
			else if (this.SeriesViewer is XamDataChart)
			{
				XamDataChart chart = (XamDataChart)this.SeriesViewer;

				bool areAllOtherAxesCategory = true;
				// AutoXY also annotates a horizontal numeric axis, but only when no other valid
				// axis is non-numeric. An example is a scatter chart with numeric X and Y axes.
				foreach (Axis axis in chart.Axes)
				{
					if (IsAxisValid(axis) && !axis.IsNumeric)
					{
						areAllOtherAxesCategory = false;
					}
				}

				foreach (Axis axis in chart.Axes)
				{
					if (IsAxisValid(axis))
					{
						if (this.TargetMode == DataAnnotationTargetMode.AutoXY)
						{
							// In AutoXY mode, category axes are always annotated.
							if (axis is CategoryAxisBase)
							{
								PrepareSeries(axis, f, useInterpolation);
							}
							else if (axis.IsNumeric && !axis.IsVertical && areAllOtherAxesCategory)
							{
								PrepareSeries(axis, f, useInterpolation);
							}
						}
						else
						{
							if (this.TargetMode == DataAnnotationTargetMode.DataSourceAxes && (axis.IsCategory || axis.IsDateTime))
							{
								PrepareSeries(axis, f, useInterpolation);
							}
							else if (this.TargetMode == DataAnnotationTargetMode.CategoryAxes && axis.IsCategory)
							{
								PrepareSeries(axis, f, useInterpolation);
							}
							else if (this.TargetMode == DataAnnotationTargetMode.TimeAxes && axis.IsDateTime)
							{
								PrepareSeries(axis, f, useInterpolation);
							}
							else if (this.TargetMode == DataAnnotationTargetMode.NumericXAxes && axis.IsNumeric && !axis.IsVertical)
							{
								PrepareSeries(axis, f, useInterpolation);
							}
							else if (this.TargetMode == DataAnnotationTargetMode.NumericYAxes && axis.IsNumeric && axis.IsVertical)
							{
								PrepareSeries(axis, f, useInterpolation);
							}
							else if (this.TargetMode == DataAnnotationTargetMode.VerticalAxes && axis.IsVertical)
							{
								PrepareSeries(axis, f, useInterpolation);
							}
							else if (this.TargetMode == DataAnnotationTargetMode.HorizontalAxes && !axis.IsVertical)
							{
								PrepareSeries(axis, f, useInterpolation);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Populates the given data annotation layer frame with all the data for the data annotation.
		/// </summary>
		/// <param name="axis">The axis being targeted.</param>
		/// <param name="f">The frame to populate.</param>
		/// <param name="useInterpolation">True to use interpolation, otherwise false.</param>
		private void PrepareSeries(Axis axis, DataAnnotationShapeLayerFrame f, bool useInterpolation)
		{
            // Axes and scaler params are reset first. If either axis cannot be resolved, the early
            // return leaves them null, and IsValidAnnotationAt then reports every index as
            // invalid.
            XAxis = null;
            YAxis = null;

            XParams = null;
            YParams = null;

			Rect e = this.GetEffectiveViewport();
			Rect wr = this.SeriesViewer.ActualWindowRect;

			if (axis.IsVertical)
			{
				YAxis = axis;
				// A crossing axis is preferred as the partner. Otherwise the first chart axis of
				// the other orientation is used.
				if (YAxis.CrossingAxis != null)
				{
					XAxis = YAxis.CrossingAxis;
				}
				else
				{
					XAxis = GetOppositeAxis(axis);
				}
				this.IsTargetingHorizontalAxis = false;
			}
			else
			{
				XAxis = axis;
				if (XAxis.CrossingAxis != null)
				{
					YAxis = XAxis.CrossingAxis;
				}
				else
				{
					YAxis = GetOppositeAxis(axis);
				}
				this.IsTargetingHorizontalAxis = true;
			}

			if (XAxis == null) { return; }
			if (YAxis == null) { return; }

			this.YParams = new ScalerParams(wr, YAxis.ViewportRect, YAxis.IsInverted);
			this.XParams = new ScalerParams(wr, XAxis.ViewportRect, XAxis.IsInverted);

			this.XParams.EffectiveViewportRect = e;
			this.YParams.EffectiveViewportRect = e;

			double t = this.ActualThickness;

			Brush brush = this.GetBrush();

			// A missing layer brush or outline falls back to opaque black (255, 0, 0, 0) so shapes
			// are never drawn without a stroke or fill.
			if (brush == null)
			{
				brush = BrushUtil.FromArgb(255, 0, 0, 0);
			}

			// Unfilled shapes are stroked with the main brush rather than the outline brush.
			Brush outline = this.ShapeAnnotationIsFilled ? this.GetOutline() : brush;
			
			if (outline == null)
			{
				outline = BrushUtil.FromArgb(255, 0, 0, 0);
			}

			// The layer brush and outline are shifted once per pass. Per-item brushes set by
			// GenerateAnnotationShape are kept as they are and are not shifted.
			brush = OverlayTextUtil.Shift(brush, this.ActualShiftAmount, this.ActualAppearanceMode);
			outline = OverlayTextUtil.Shift(outline, this.ActualShiftAmount, this.ActualAppearanceMode);

			bool isHorizontal = this.IsTargetingHorizontalAxis;

			// Annotations are regenerated on every prepare so that shape points reflect the
			// current axes and params set just above.
			GenerateAnnotations();
			this.DataAnnotationView.ClearOverlayText();
			this.PrepareFont();
			FontInfo font = this.OverlayTextStyle;

            bool renderOverlay = OverlayTextUtil.IsRenderable(font, this.OverlayTextVisible);
			// Hidden location suppresses overlays even when OverlayTextVisible is true.
			if (this.OverlayTextLocation == Infragistics.Controls.Charts.OverlayTextLocation.Hidden)
			{
				renderOverlay = false;
			}

			if (renderOverlay)
			{
				// The text and rect pools are sized to one element per data annotation so that
				// RenderFrame can fetch elements by the same index i. This sizing happens only
				// when overlays will render.
				this.DataAnnotationView.OverlayTextPool.Count = this._dataAnnotations.Count;
				this.DataAnnotationView.OverlayRectPool.Count = this._dataAnnotations.Count;
			}

			for (int i = 0; i < this._dataAnnotations.Count; i++)
			{
				DataAnnotationItem info = this._dataAnnotations[i];
				// DataIndex is reassigned from list position on every pass. This keeps it correct
				// after removals shift items.
				info.DataIndex = i;
                info.ShapeBrush = info.ShapeBrush != null ? info.ShapeBrush : brush;
                info.ShapeOutline = info.ShapeOutline != null ? info.ShapeOutline : outline;
                if (this.ShapeAnnotationIsFilled)
                {
                    // Fill opacity is applied to per-item brushes too. Because the item is rebuilt
                    // on each prepare, the opacity does not compound.
                    info.ShapeBrush = BrushUtil.ModifyOpacity(info.ShapeBrush, this.AreaFillOpacity);
                }

                // A NaN item thickness means unset, so the layer's ActualThickness is used.
                info.ShapeThickness = !double.IsNaN(info.ShapeThickness) ? info.ShapeThickness : t;

                // info.ShapePoints, info.LabelPoints, were generated in GenerateAnnotations
				info.ShapeBoundsT = double.MaxValue;
				info.ShapeBoundsL = double.MaxValue;
				info.ShapeBoundsR = double.MinValue;
				info.ShapeBoundsB = double.MinValue;

				System.Collections.Generic.List<Point> openPolylinePixels = new System.Collections.Generic.List<Point>();
				for (int j = 0; j < info.ShapePoints.Count; j++)
				{
					// Compute points on the Shape
					var p = info.ShapePoints[j];
					// Points for the polyline may extend to -1 and 2 in world space, which lets
					// lines run past the view edge. Bounds use points clipped to 0..1 so overlay
					// text stays positioned inside the view.
					var shapePointPixel = this.ScaleToPixel(p.ShapePoint);
					openPolylinePixels.Add(shapePointPixel);

					var shapePixelsClippedToWorldRect = this.ScaleToPixel(p.ShapePoint, true);
					info.ShapeBoundsT = Math.Min(shapePixelsClippedToWorldRect.Y, info.ShapeBoundsT);
					info.ShapeBoundsB = Math.Max(shapePixelsClippedToWorldRect.Y, info.ShapeBoundsB);
					info.ShapeBoundsL = Math.Min(shapePixelsClippedToWorldRect.X, info.ShapeBoundsL);
					info.ShapeBoundsR = Math.Max(shapePixelsClippedToWorldRect.X, info.ShapeBoundsR);
				}
				List<DataAnnotationInfo> points = new List<DataAnnotationInfo>();
				points.AddRange(info.ShapePoints);
				points.AddRange(info.LabelPoints);

                // The styling handler runs after defaults are resolved and before values are
                // copied to the frame, so its changes to brushes, thickness or closure take
                // effect.
                if (this.StylingShapeAnnotation != null)
                {
                    this.StylingShapeAnnotation(this, info);
                }

				// Save prepared values to frame
				f.ShapePositions.Add(openPolylinePixels);
				f.ShapeClosed.Add(info.IsShapeClosed);
				f.ShapeBrushes.Add(info.ShapeBrush);
				f.ShapeOutlines.Add(info.ShapeOutline);
				f.ShapeThickness.Add(info.ShapeThickness);
                // Visibility is the same for every item. Per-item hiding is not read from the
                // item.
                f.ShapeVisible.Add(this.AnnotationShapeVisible);

				Brush ab = this.AnnotationBackground;
				if (ab == null)
				{
					// With no explicit label background, AnnotationBackgroundMatchLayer picks the
					// shifted layer brush; otherwise the default label background is used.
					ab = this.AnnotationBackgroundMatchLayer ? brush : Defaults.DataAnnotationLabelBackground;
				}

				Brush aboc = this.AnnotationBorderColor;
				if (aboc == null)
				{
					aboc = this.AnnotationBorderMatchLayer ? outline : Defaults.DataAnnotationLabelBorderStroke;
				}

				// The text color matches whatever actually draws the shape: the outline for filled
				// shapes, the brush for outlined ones.
				Brush abol = this.ShapeAnnotationIsFilled ? info.ShapeOutline : info.ShapeBrush; 

                Brush atc = this.AnnotationTextColor;
				if (atc == null)
				{
					// In the else branch AnnotationTextColor is already null here, so the text
					// color stays null when match-layer is off.
					atc = this.AnnotationTextColorMatchLayer ? abol : this.AnnotationTextColor;
				}

				var abt = OverlayTextUtil.ResolveValue(this.AnnotationBorderThickness, Defaults.DataAnnotationLabelBorderThickness);
				var abr = OverlayTextUtil.ResolveValue(this.AnnotationBorderRadius, Defaults.DataAnnotationLabelBorderRadius);
                
                // Prepare axes annotations
				foreach (DataAnnotationInfo da in points)
				{
					// Per-point colors set during generation win. Only null ones take the
					// layer-level values.
					if (da.BorderColor == null)
					{
						da.BorderColor = aboc;
					}
					if (da.Background == null)
					{
						da.Background = ab;
					}
					if (da.TextColor == null)
					{
						da.TextColor = atc;
					}

					// Shifts are applied after defaults are filled in, so they also affect
					// per-point colors.
					da.BorderColor = OverlayTextUtil.Shift(da.BorderColor, this.AnnotationBorderShift, this.AnnotationBorderMode);
					da.Background = OverlayTextUtil.Shift(da.Background, this.AnnotationBackgroundShift, this.AnnotationBackgroundMode);
					// The text color is derived from the already shifted background, so the shift
					// order matters for contrast.
					da.TextColor = OverlayTextUtil.GetForeground(da.Background, da.TextColor, this.AnnotationTextColorShift, this.AnnotationTextColorMode);

					if (double.IsNaN(da.BorderThickness))
					{
						da.BorderThickness = abt;
					}
					if (double.IsNaN(da.BorderRadius))
					{
						da.BorderRadius = abr;
					}
					
					// This is the unclipped pixel, so an infinite coordinate maps to world -1 or 2
					// before it is converted back to axis and window values.
					var shapePointPixel = this.ScaleToPixel(da.ShapePoint);

					da.XAxisPixel = shapePointPixel.X;
					da.YAxisPixel = shapePointPixel.Y;
					da.XAxisWindow = this.ToWorldX(shapePointPixel.X);
					da.YAxisWindow = this.ToWorldY(shapePointPixel.Y);
					// Axis values are computed only for visible axis labels. Hidden ones stay NaN,
					// so FormatValue yields null for DataValue and AxisValue modes.
					da.XAxisValue = da.XAxisLabelVisible ? this.XAxis.GetUnscaledValue(shapePointPixel.X, this.XParams) : double.NaN;
					da.YAxisValue = da.YAxisLabelVisible ? this.YAxis.GetUnscaledValue(shapePointPixel.Y, this.YParams) : double.NaN;
					da.XAxisLabel = FormatAnnotation(this.XAxis, da, true);
					da.YAxisLabel = FormatAnnotation(this.YAxis, da, false);
					da.DataIndex = info.DataIndex;

                    if (this.StylingAxisAnnotation != null)
                    {
                        this.StylingAxisAnnotation(this, da);
                    }
				}

				if (this.AnnotationLabelVisible)
				{
					for( int l = 0; l < points.Count; ++l)
					{
						DataAnnotationInfo p = points[l];
						bool xLabelExists = !string.IsNullOrEmpty(p.XAxisLabel);
						bool yLabelExists = !string.IsNullOrEmpty(p.YAxisLabel);

						DataAnnotationShapeFrameManager.Prepare(
							f,
							p.XAxisValue,
							p.YAxisValue,
							p.XAxisLabel,
							p.YAxisLabel,
							p.TextColor,
							p.Background,
							p.BorderColor,
							p.BorderThickness,
							p.BorderRadius,
							this.AnnotationPadding,
							xLabelExists,
							yLabelExists,
							XAxis,
							YAxis,
							XParams,
							YParams);
					}
				}

				// A fixed OverlayText takes precedence over the member path column. An empty
				// string counts as unset.
				string content = this.OverlayText;
				if (string.IsNullOrEmpty(content))
				{
					content = GetLabelAt(i, this.OverlayTextColumn);
				}

				Size s = new Size(0, 0);
				// The position starts as NaN, so the text is not drawn unless it is rendered and
				// positioned.
				Point pt = new Point(double.NaN, double.NaN);

				var evt = new OverlayTextUpdatingEventArgs();
				evt.DataIndex = i;
				evt.BackgroundMode = this.OverlayTextBackgroundMode;
				evt.BackgroundShift = this.OverlayTextBackgroundShift;
				// Match-layer options use the shifted layer brush, not any per-item ShapeBrush.
				evt.Background = this.OverlayTextBackgroundMatchLayer ? brush : this.OverlayTextBackground;
				evt.BorderMode = this.OverlayTextBorderMode;
				evt.BorderShift = this.OverlayTextBorderShift;
				evt.BorderStroke = this.OverlayTextBorderMatchLayer ? brush : this.OverlayTextBorderColor;
				evt.BorderRadius = this.OverlayTextBorderRadius;
				evt.BorderThickness = this.OverlayTextBorderThickness;
				evt.TextLocation = this.OverlayTextLocation;
				evt.TextAngle = this.OverlayTextAngle;
				evt.TextVisible = this.OverlayTextVisible;
				evt.TextContent = content;
				evt.TextColorMode = this.OverlayTextColorMode;
				evt.TextColorShift = this.OverlayTextColorShift;
				evt.TextColor = this.OverlayTextColorMatchLayer ? brush : this.OverlayTextColor;
				evt.ShapeBrush = brush;
				evt.ShapeOutline = outline;
				// This is the inverse of IsTargetingHorizontalAxis. When the layer targets a
				// horizontal axis the shape is treated as vertical, and the reverse when it
				// targets a vertical one.
				evt.ShapeIsHorizontal = !isHorizontal;
				evt.HorizontalMargin = this.OverlayTextHorizontalMargin;
				evt.VerticalPadding = this.OverlayTextVerticalPadding;
				evt.VerticalMargin = this.OverlayTextVerticalMargin;
				evt.HorizontalPadding = this.OverlayTextHorizontalPadding;
				if (this.StylingOverlayText != null)
				{
					this.StylingOverlayText(this, evt);
				}
				// Validation runs after the handler, so values the handler supplies are checked
				// before use.
				OverlayTextUtil.ValidateEvent(evt);

				// Prepare overlay text annotations
				if (renderOverlay && !string.IsNullOrEmpty(evt.TextContent))
				{
					// Resolve the size of the text to be rendered based on measurement
					s = this.View.MeasureText(evt.TextContent, font);

					// Resolve the position based on location
					pt = OverlayTextUtil.GetTextPosition(
						evt.TextLocation,
						s,
						evt.TextAngle,
                        evt.HorizontalMargin,
                        evt.VerticalMargin,
                        evt.HorizontalPadding,
                        evt.VerticalPadding,
						info.ShapeBounds,
						isHorizontal);
				}

                // Done preparing at this point.

				// Every item stores its overlay values, so overlay lists stay index-aligned with
				// the shape lists. A non-plottable position is skipped at render time.
				{
                    // Store the prepared values in the frame for each one of the different annotations being displayed.
                    f.OverlayTextBorderThickness.Add(evt.BorderThickness);
					f.OverlayTextBorderColor.Add(evt.BorderStroke);
					f.OverlayTextBorderRadius.Add(evt.BorderRadius);
					f.OverlayTextBackground.Add(evt.Background);
					f.OverlayTextSize.Add(s);
					f.OverlayTextFont.Add(font);
					f.OverlayTextColor.Add(evt.TextColor);
					f.OverlayTextAngle.Add(evt.TextAngle);
					f.OverlayTextContent.Add(evt.TextContent);
                    f.OverlayTextHorizontalPadding.Add(evt.HorizontalPadding);
                    f.OverlayTextVerticalPadding.Add(evt.VerticalPadding);
                    f.OverlayTextHorizontalMargin.Add(evt.HorizontalMargin);
                    f.OverlayTextVerticalMargin.Add(evt.VerticalMargin);
                    f.OverlayTextVisible.Add(evt.TextVisible);
					f.OverlayTextPositionX.Add(pt.X);
					f.OverlayTextPositionY.Add(pt.Y);

				} // end store overlay values

			} // end for each data point

		} // end PrepareSeries that takes (Axis, f, bool)

        private void PrepareFont()
        {
            // The font is reset to the default when unset, so measurement always gets a usable
            // font.
            if (OverlayTextUtil.IsUnset(this._OverlayTextStyle))
            {
                this._OverlayTextStyle = OverlayTextUtil.GetDefaultOverlayTextFont();
            }
        }

        internal string FormatValue(Axis axis, double value, int minPrecision, int maxPrecision)
        {
            if (double.IsNaN(value))
            {
                return null;
            }

            // A non-negative min precision formats with a number specifier. When max is zero or
            // negative the min is used as max, so with min 2 and max -1, 3.14159 shows as "3.14".
            if (minPrecision >= 0)
            {
                var nfs = new Infragistics.Controls.NumberFormatSpecifier();
                nfs.MinimumFractionDigits = minPrecision;
                nfs.MaximumFractionDigits = maxPrecision > 0 ? maxPrecision : minPrecision;

                var formatter = new Infragistics.Controls.BindingFormatter();
                formatter.FormatString = "{0}";
                formatter.FormatSpecifiers = new object[] { nfs };

                return formatter.Format(value);
            }

            var formatDigits = 0;
            if (maxPrecision >= 0)
            {
                formatDigits = maxPrecision;
            }
            else if (axis.IsNumeric)
            {
                var interval = axis.ResolveActualInterval();
                // Without explicit precision, digits come from the axis interval plus one. For an
                // interval of 0.05, -floor(log10 0.05) = 2, so 3 digits are used. Intervals of 1
                // or more give 0 digits, then 1 after the increment. A zero interval gives 0
                // digits, then 1.
                formatDigits = interval == 0.0 ? 0 : (int)Math.Max(-Math.Floor(Math.Log10(interval)), 0.0);
                formatDigits++;
            }

            // Rounding uses the current culture's ToString.
            return Math.Round(value, formatDigits).ToString();
        }

        internal string FormatAnnotation(Axis axis, DataAnnotationInfo info, bool isXAxisLabel)
        {
            var value = isXAxisLabel ? info.DataValueX : info.DataValueY;
            var label = isXAxisLabel ? info.DataLabelX : info.DataLabelY;
            var axisValue = isXAxisLabel ? info.XAxisValue : info.YAxisValue;
            var pixel = isXAxisLabel ? info.XAxisPixel : info.YAxisPixel;
            var window = isXAxisLabel ? info.XAxisWindow : info.YAxisWindow;
            var mode = isXAxisLabel ? info.XAxisDisplayMode : info.YAxisDisplayMode;

            if (mode == DataAnnotationDisplayMode.Hidden)
            {
                return null;
            }

            // The layer-wide mode replaces only per-point Default modes. An explicit per-point
            // mode wins.
            if (this.AnnotationLabelDisplayMode != DataAnnotationDisplayMode.Default && mode == DataAnnotationDisplayMode.Default)
            {
                mode = this.AnnotationLabelDisplayMode;
            }

            if (mode == DataAnnotationDisplayMode.Default)
            {
                // In Default mode a label beats a value. With neither, null is returned and no
                // label is drawn.
                if (!string.IsNullOrEmpty(label))
                {
                    // When no special format is required, and there is a data label, we will use label.
                    return label;
                }

                // When we are using the value because label is not provided
                if (!double.IsNaN(value))
                {
                    return this.FormatValue(axis, value, this.AnnotationValueMinPrecision, this.AnnotationValueMaxPrecision);
                }
            }
            else
            {
                if (mode == DataAnnotationDisplayMode.DataValue)
                {
                    return this.FormatValue(axis, value, this.AnnotationValueMinPrecision, this.AnnotationValueMaxPrecision);
                }
                
                if (mode == DataAnnotationDisplayMode.DataLabel)
                {
                    if (string.IsNullOrEmpty(label))
                    {
                        return null;
                    }
                    return label;
                }
                
                if (mode == DataAnnotationDisplayMode.PixelValue)
                {
                    var min = this.AnnotationValueMinPrecision;
                    // Pixel values default to 0 decimals when precision is unset (negative).
                    if (min < 0)
                    {
                        min = 0;
                    }
                    var max = this.AnnotationValueMaxPrecision;
                    if (max < 0)
                    {
                        max = 0;
                    }
                    return this.FormatValue(axis, pixel, min, max);
                }
                
                if (mode == DataAnnotationDisplayMode.WindowValue)
                {
                    var min = this.AnnotationValueMinPrecision;
                    // Window values lie in 0..1, so unset precision defaults to 2 decimals.
                    if (min < 0)
                    {
                        min = 2;
                    }
                    var max = this.AnnotationValueMaxPrecision;
                    if (max < 0)
                    {
                        max = 2;
                    }
                    return this.FormatValue(axis, window, min, max);
                }
                
                if (mode == DataAnnotationDisplayMode.AxisValue)
                {
                    if (axis.IsNumeric)
                    {
                        return this.FormatValue(axis, axisValue, this.AnnotationValueMinPrecision, this.AnnotationValueMaxPrecision);
                    }
                    // Non-numeric axes label the raw data value through the axis, not the unscaled
                    // pixel value.
                    return axis.GetValueLabel(value);
                }
            }

            return null;
        }

        #endregion

        #endregion

        #region Rendering

        #region Frames
        /// <summary>
		/// Applies the given <see cref="Frame"/> to the DataAnnotationShapeLayerView element tree.
		/// </summary>
		/// <param name="frame">The frame from which to redraw the data annotation.</param>
		/// <param name="view">The DataAnnotationShapeLayerView for this DataAnnotationShapeLayer.</param>
		protected override void RenderFrame(Frame frame, SeriesView view)
		{
			base.RenderFrame(frame, view);

			var linePool = this.DataAnnotationView.LinePool;
			DataAnnotationShapeLayerFrame f = (DataAnnotationShapeLayerFrame)frame;

			int count = f.ShapePositions.Count;
			int lineCount = 0;

			double t = view.Viewport.Top;
			double l = view.Viewport.Left;
			double r = view.Viewport.Right;
			double b = view.Viewport.Bottom;

			double minX = Math.Min(l, r);
			double minY = Math.Min(t, b);
			double maxX = Math.Max(l, r);
			double maxY = Math.Max(t, b);

			for (int i = 0; i < count; ++i)
			{
				if (f.ShapeVisible[i])
				{
					Path p = null;
					// Paths are taken from the pool only for visible shapes. lineCount is the next
					// free slot, and the pool is trimmed to it afterwards.
					var t1 = FetchPath(linePool, lineCount, i, f);
					p = t1.Item1;
					lineCount = t1.Item2;

					bool isTrue = true;

					// A list of all the path figures from point to point.
					System.Collections.Generic.List<PathFigure> pathFigures = new System.Collections.Generic.List<PathFigure>();

					// The figure being built up.
					PathFigure shapePathFigure = null;
					foreach (Point q in f.ShapePositions[i])
					{
						// A non-plottable point (NaN) breaks the polyline. The current figure is
						// kept and a new figure starts at the next plottable point. For example,
						// points A, B, NaN, C, D give two figures, A-B and C-D.
						if (!q.IsPlottable())
						{
							isTrue = true;

							// Add figure to list of figures before breaking for the next point.
							if (shapePathFigure != null && shapePathFigure.Segments.Count > 0)
							{
								// A figure is added only once it has a segment, so a lone point
								// between gaps draws nothing.
								pathFigures.Add(shapePathFigure);
							}
							shapePathFigure = null;
						}
						else if (isTrue)
						{
							isTrue = false;
							shapePathFigure = new PathFigure();
							shapePathFigure.StartPoint = q;
						}
						else
						{
							// The figure is non-null here because the first plottable point always
							// creates one.
							var seg = new LineSegment() { Point = q };
							shapePathFigure.Segments.Add(seg);
						}

					}

					// Add the last one
					if (shapePathFigure != null && shapePathFigure.Segments.Count > 0)
					{
						pathFigures.Add(shapePathFigure);
					}

					var pathGeom = new PathGeometry();
					foreach (var fig in pathFigures)
					{
						// The closed flag applies to every figure of the shape, so a shape split
						// by gaps closes each piece separately.
						fig.IsClosed = f.ShapeClosed[i];
						pathGeom.Figures.Add(fig);
					}
					p.Data = pathGeom;

					// Overlay lists hold one entry per shape and are read here by shape index i.
					// Entries without text or with a non-plottable position are not drawn.
					if (i < f.OverlayTextContent.Count && !string.IsNullOrEmpty(f.OverlayTextContent[i]) && new Point(f.OverlayTextPositionX[i], f.OverlayTextPositionY[i]).IsPlottable())
					{
						OverlayTextInfo evt = new OverlayTextInfo();
						evt.Background = f.OverlayTextBackground[i];
						evt.TextColor = f.OverlayTextColor[i];
						evt.VerticalPadding = f.OverlayTextVerticalPadding[i];
						evt.HorizontalPadding = f.OverlayTextHorizontalPadding[i];
						evt.HorizontalMargin = f.OverlayTextHorizontalMargin[i];
						evt.VerticalMargin = f.OverlayTextVerticalMargin[i];
						evt.BorderThickness = f.OverlayTextBorderThickness[i];
						evt.BorderStroke = f.OverlayTextBorderColor[i];
						evt.BorderRadius = f.OverlayTextBorderRadius[i];
						evt.TextLocation = this.OverlayTextLocation;
						evt.TextAngle = f.OverlayTextAngle[i];
						evt.TextVisible = f.OverlayTextVisible[i];
						evt.TextContent = f.OverlayTextContent[i];
						evt.TextFont = f.OverlayTextFont[i];
						evt.TextSize = f.OverlayTextSize[i];
						evt.TextElement = this.DataAnnotationView.OverlayTextPool[i];
						evt.RectElement = this.DataAnnotationView.OverlayRectPool[i];
						var xx = f.OverlayTextPositionX[i];
						var yy = f.OverlayTextPositionY[i];
						evt.TextPosition = new Point(xx, yy);

						OverlayTextUtil.SetBackground(evt.RectElement, evt.Background, evt.BorderStroke, evt.BorderThickness, evt.BorderRadius);
						OverlayTextUtil.SetForeground(evt.TextElement, evt.TextColor);
						OverlayTextUtil.RenderOverlayText(evt);
						OverlayTextUtil.RenderOverlayRect(evt);

						this.View.EnsureFont(evt.TextElement, evt.TextFont);
						this.View.EnsureMetrics(evt.TextElement, evt.TextFont);
					}
				}
			}

			// Pooled paths past the last visible shape are released.
			linePool.Count = lineCount;

			// Axis annotations are refreshed after the shapes. During animation an axis update is
			// forced.
			if (AnimationActive())
			{
				UpdateAnnotations((DataAnnotationShapeLayerFrame)this.TransitionFrame, true);
			}
			else
			{
				UpdateAnnotations((DataAnnotationShapeLayerFrame)this.CurrentFrame, false);
			}
		}

		private Tuple<Path, int> FetchPath(Pool<Path> linePool, int lineCount, int i, DataAnnotationShapeLayerFrame f)
        {
            Path p = linePool[lineCount];
            ++lineCount;

            p.StrokeThickness = f.ShapeThickness[i];
            p.Stroke = f.ShapeOutlines[i];
            p.Fill = f.ShapeBrushes[i];

            p.StrokeLineJoin = this.LineJoin;
            p.StrokeStartLineCap = this.StartCap;
            p.StrokeEndLineCap = this.EndCap;
            p.StrokeDashCap = this.DashCap;
            p.StrokeMiterLimit = this.MiterLimit;

            var da = this.ActualDashArray;
            if (da != null)
            {
                // The dash array is copied per path so that paths do not share one collection.
                p.StrokeDashArray = ShapeUtil.Duplicate(da);
            }
            else
            {
                p.StrokeDashArray = null;
            }
            return new Tuple<Path, int>(p, lineCount);
        }
		#endregion
		#endregion

		#region Appearance
		protected override AnnotationAppearanceMode GetDefaultAppearanceMode()
		{
			return AnnotationAppearanceMode.DashPattern;
		}

		protected override double GetDefaultBrightnessShift()
		{
			return 0.1d;
		}

		protected override double GetDefaultSaturationShift()
		{
			return -0.4d;
		}

        protected override double GetDefaultOpacityShift()
        {
            return double.NaN;
        }

		protected override void UpdateAppearanceSettings()
		{
			base.UpdateAppearanceSettings();

			// after this is called, the ActualShiftAmount will be correctly set
			this.ActualShiftAmount = this.GetResolvedShiftAmount();
		}

		protected override double GetResolvedShiftAmount()
		{
			if (double.IsNaN(this.ShiftAmount))
			{
				// A NaN ShiftAmount means use the mode's default: 0.1 for brightness, -0.4 for
				// saturation. DashPattern and Opacity default to NaN.
				switch (this.ActualAppearanceMode)
				{
					case AnnotationAppearanceMode.BrightnessShift:
						return this.GetDefaultBrightnessShift();
					case AnnotationAppearanceMode.SaturationShift:
						return this.GetDefaultSaturationShift();
					case AnnotationAppearanceMode.DashPattern:
					case AnnotationAppearanceMode.OpacityShift:
						return this.GetDefaultOpacityShift();
				}
			}
			// An explicit ShiftAmount wins in every mode. Modes not listed above also return it
			// even when NaN.
			return this.ShiftAmount;
		}

		private DoubleCollection _defaultDashPattern;
		
		protected override DoubleCollection GetDefaultDashArray()
		{
			// The default dash pattern is built once and cached, with a dash of 2 and a gap of 4
			// device-independent units converted to pixels.
			if (this._defaultDashPattern == null)
			{
				this._defaultDashPattern = new DoubleCollection();
				_defaultDashPattern.Add(DeviceUtils.ToPixelUnits(2));
				_defaultDashPattern.Add(DeviceUtils.ToPixelUnits(4));
			}
			return this._defaultDashPattern;
		}

		#endregion

		private int PrepareSeriesCount;
		internal Axis XAxis;
		internal Axis YAxis;
		internal ScalerParams XParams;
		internal ScalerParams YParams;

		#region Data

		/// <summary>
		/// Gets the data value at the given index from the given column.
		/// </summary>
		/// <param name="index">The element index to read from.</param>
		/// <param name="column">The column to read from.</param>
		/// <returns>The string value at that index in the given column.</returns>
		internal string GetLabelAt(int index, IFastItemColumn<object> column)
        {
            // An out-of-range index or a null cell gives null text, so that item gets no overlay.
            if (column == null || index >= column.Count())
                return null;
            object val = column[index];
            if (val == null)
                return null;
            return val.ToString();
        }

		/// <summary>
		/// Gets the data value at the given index from the given column.
		/// </summary>
		/// <param name="index">The element index to read from.</param>
		/// <param name="column">The column to read from.</param>
		/// <returns>The double value at that index in the given column.</returns>
		internal double GetValueAt(int index, IFastItemColumn<double> column)
        {
            if (column == null || index >= column.Count())
                return double.NaN;
            return column[index];
        }

		/// <summary>
		/// Gets the data value at the given index from the given column.
		/// </summary>
		/// <param name="index">The element index to read from.</param>
		/// <param name="column">The column to read from.</param>
		/// <returns>The Point value at that index in the given column.</returns>
		internal Point GetPointAt(int index, IFastItemColumn<object> column)
        {
            if (column == null || index >= column.Count())
                return new Point(double.NaN, double.NaN);
            object val = column[index];
            // Only boxed Point values are accepted. Any other type gives a NaN point, which breaks
            // the polyline.
            if (val == null || val.GetType() != typeof(Point))
                return new Point(double.NaN, double.NaN);
            return (Point)column[index];
        }
		#endregion

		#region Interpolate
		private Point ScaleToPixel(Point annotationPoint, bool clipToWorldRect = false)
        {
            // Infinite coordinates map to -1 or 2 in world space when unclipped, so lines extend
            // past the view. When clipped they map to 0 or 1, the view edges.
            int worldMax = clipToWorldRect ? 1 : 2;
            int worldMin = clipToWorldRect ? 0 : -1;
            double xPixel;
            double yPixel;
            if (this.ItemsUseWorldCoordinates)
            {
                xPixel = annotationPoint.X;
                yPixel = annotationPoint.Y;
                if (double.IsInfinity(xPixel) && xPixel > 0)
                {
					xPixel = worldMax;
                }
                if (double.IsInfinity(xPixel) && xPixel < 0)
                {
					xPixel = worldMin;
                }
                
                if (double.IsInfinity(yPixel) && yPixel > 0)
                {
					yPixel = worldMax;
                }
                if (double.IsInfinity(yPixel) && yPixel < 0)
                {
					yPixel = worldMin;
                }

                // In world mode the point is converted straight to pixels. NaN passes through and
                // marks a gap.
                var p = this.SeriesViewer.FromWorld(new Point(xPixel, yPixel));
                return p;
            }
            else
            {
                double xValue = annotationPoint.X;
                double yValue = annotationPoint.Y;

                bool hasXPixel = false;
                bool hasYPixel = false;

                if (double.IsInfinity(xValue) && xValue > 0)
                {
                    // An infinite axis value is replaced by the floored pixel of the world edge
                    // and marked as already a pixel, so it skips axis scaling.
                    xValue = Math.Floor(this.FromWorldX(worldMax));
                    hasXPixel = true;
                }
                if (double.IsInfinity(xValue) && xValue < 0)
                {
                    xValue = Math.Floor(this.FromWorldX(worldMin));
                    hasXPixel = true;
                }
                if (double.IsInfinity(yValue) && yValue > 0)
                {
                    yValue = Math.Floor(this.FromWorldY(worldMax));
                    hasYPixel = true;
                }
                if (double.IsInfinity(yValue) && yValue < 0)
                {
                    yValue = Math.Floor(this.FromWorldY(worldMin));
                    hasYPixel = true;
                }
                
                // NaN values are left alone so that gaps survive scaling.
                if (!hasXPixel && !double.IsNaN(xValue))
                {
                    xValue = this.XAxis.GetScaledValue(xValue, this.XParams);
                }
                if (!hasYPixel && !double.IsNaN(yValue))
                {
                    yValue = this.YAxis.GetScaledValue(yValue, this.YParams);
                }

                return new Point(xValue, yValue);
            }

        }

		internal double FromAxisX(double value)
		{
			return this.XAxis.GetScaledValue(value, this.XParams);
		}

		internal double FromAxisY(double value)
		{
			return this.YAxis.GetScaledValue(value, this.YParams);
		}

		internal virtual bool IsValidAnnotationAt(int index)
		{
			if (this.XAxis == null)
			{
				return false;
			}
			if (this.YAxis == null)
			{
				return false;
			}
			if (this.XParams == null)
			{
				return false;
			}
			if (this.YParams == null)
			{
				return false;
			}
			if (this.FastItemsSource == null)
			{
				return false;
			}
			// The index must be within both the source and the annotation list, since Remove or
			// Insert events may briefly leave them out of step.
			if (index < 0 || index >= this.FastItemsSource.Count)
			{
				return false;
			}
			if (this._dataAnnotations == null)
			{
				return false;
			}
			if (index < 0 || index >= this._dataAnnotations.Count)
			{
				return false;
			}
			return true;
		}

		private Axis GetOppositeAxis(Axis targetAxis)
		{
			if (this.SeriesViewer is XamDataChart)
			{
				XamDataChart chart = (XamDataChart)this.SeriesViewer;
				foreach (Axis axis in chart.Axes)
				{
					// This returns the first chart axis of the opposite orientation. With several
					// such axes, chart order decides which one is used.
					if (axis.IsVertical && !targetAxis.IsVertical)
					{
						return axis;
					}
					if (!axis.IsVertical && targetAxis.IsVertical)
					{
						return axis;
					}
				}
			}
			return null;
		}
		#endregion 

		#region Crosshair


		public bool IsTargetingHorizontalAxis { get; private set; }

		/// <summary>
		/// Transforms world data to pixel data.
		/// </summary>
		/// <param name="world">The world data.</param>
		/// <returns>The pixel data.</returns>
		public Point FromWorld(Point world)
		{
			return this.SeriesViewer.FromWorld(world);
		}

		/// <summary>
		/// Transforms a world X coordinate into a pixel X coordinate.
		/// </summary>
		/// <param name="x">The world X coordinate.</param>
		/// <returns>The pixel X coordinate.</returns>
		public double FromWorldX(double x)
		{
			// NaN is passed for the unused coordinate. Only X of the result is read.
			return this.SeriesViewer.FromWorld(new Point(x, double.NaN)).X;
		}


		/// <summary>
		/// Transforms a world Y coordinate into a pixel Y coordinate.
		/// </summary>
		/// <param name="y">The world Y coordinate.</param>
		/// <returns>The pixel Y coordinate.</returns>
		public double FromWorldY(double y)
		{
			return this.SeriesViewer.FromWorld(new Point(double.NaN, y)).Y;
		}

		/// <summary>
		/// Transforms pixel data to world data.
		/// </summary>
		/// <param name="pixel">The pixel data.</param>
		/// <returns>The world data.</returns>
		public Point ToWorld(Point pixel)
		{
			return this.SeriesViewer.ToWorld(pixel);
		}

		/// <summary>
		/// Transforms a pixel X coordinate into a world X coordinate.
		/// </summary>
		/// <param name="x">The pixel X coordinate.</param>
		/// <returns>The world X coordinate.</returns>
		public double ToWorldX(double x)
		{
			return this.SeriesViewer.ToWorld(new Point(x, double.NaN)).X;
		}

		/// <summary>
		/// Transforms a pixel Y coordinate into a world Y coordinate.
		/// </summary>
		/// <param name="y">The pixel Y coordinate.</param>
		/// <returns>The world Y coordinate.</returns>
		public double ToWorldY(double y)
		{
			return this.SeriesViewer.ToWorld(new Point(double.NaN, y)).Y;
		}
		#endregion
	}
}
