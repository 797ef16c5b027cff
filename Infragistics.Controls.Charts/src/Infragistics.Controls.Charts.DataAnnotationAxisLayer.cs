using System;
using System.Windows;
using System.Windows.Media;
using Infragistics.Controls.Charts.Util;
using Infragistics.Framework;
using Infragistics;
using System.Runtime.CompilerServices;

namespace Infragistics.Controls.Charts
{
    /// <summary>
    /// An abstract annotation layer that interacts with an axis.
    /// </summary>
    public abstract class DataAnnotationAxisLayer : AnnotationLayer
    {
        #region Constants

        /// <summary>
        /// Each of these names is used three times: in DependencyProperty.Register, in the change
        /// callback, and in the switch in PropertyUpdatedOverride. WPF requires the registered name
        /// to match the CLR property name for bindings and XAML to resolve, so the constant and the
        /// property must be renamed together.
        /// </summary>
        internal const string AnnotationLabelDisplayModePropertyName = "AnnotationLabelDisplayMode";

        /// <summary>
        /// The registered default is true, so the label shows unless it is turned off.
        /// </summary>
        internal const string AnnotationLabelVisiblePropertyName = "AnnotationLabelVisible";

        /// <summary>
        /// Text, background and border brushes register a default of null, and the property docs
        /// describe null as meaning the colour is worked out automatically.
        /// </summary>
        internal const string AnnotationTextColorPropertyName = "AnnotationTextColor";

        internal const string AnnotationTextColorModePropertyName = "AnnotationTextColorMode";

        /// <summary>
        /// The three shift properties register NaN as their default, and the property docs describe
        /// the value as a percentage of the base colour. NaN never compares equal, even to itself,
        /// so test for it with double.IsNaN rather than ==.
        /// </summary>
        internal const string AnnotationTextColorShiftPropertyName = "AnnotationTextColorShift";

        internal const string AnnotationTextColorMatchLayerPropertyName = "AnnotationTextColorMatchLayer";

        internal const string AnnotationBackgroundPropertyName = "AnnotationBackground";

        /// <summary>
        /// The radius default is converted with ToPixelUnits once, when the dependency property is
        /// registered, not each time it is read.
        /// </summary>
        internal const string AnnotationBorderRadiusPropertyName = "AnnotationBorderRadius";

        internal const string AnnotationBackgroundModePropertyName = "AnnotationBackgroundMode";

        internal const string AnnotationBackgroundShiftPropertyName = "AnnotationBackgroundShift";

        /// <summary>
        /// Background and border match-layer default to true, but text match-layer defaults to
        /// false. Out of the box the label box follows the layer stroke while the text colour does
        /// not.
        /// </summary>
        internal const string AnnotationBackgroundMatchLayerPropertyName = "AnnotationBackgroundMatchLayer";

        internal const string AnnotationBorderMatchLayerPropertyName = "AnnotationBorderMatchLayer";

        internal const string AnnotationBorderColorPropertyName = "AnnotationBorderColor";

        internal const string AnnotationBorderModePropertyName = "AnnotationBorderMode";

        internal const string AnnotationBorderShiftPropertyName = "AnnotationBorderShift";

        /// <summary>
        /// The padding default is a Thickness with NaN on all four sides, which stands for not set.
        /// A plain zero Thickness would mean no padding at all, not unset.
        /// </summary>
        internal const string AnnotationPaddingPropertyName = "AnnotationPadding";

        /// <summary>
        /// The border thickness defaults to NaN, and the remarks on the property describe NaN as
        /// leaving the value to the chart.
        /// </summary>
        internal const string AnnotationBorderThicknessPropertyName = "AnnotationBorderThickness";

        /// <summary>
        /// Both precision properties default to -1, which the remarks describe as leaving the value
        /// to the chart. Any value of zero or more is passed to the numeric format rules.
        /// </summary>
        internal const string AnnotationValueMaxPrecisionPropertyName = "AnnotationValueMaxPrecision";

        internal const string AnnotationValueMinPrecisionPropertyName = "AnnotationValueMinPrecision";

        /// <summary>
        /// TargetAxis and TargetMode are kept apart from the appearance names because their changes
        /// go through the re-target path rather than the dirty flag.
        /// </summary>
        internal const string TargetAxisPropertyName = "TargetAxis";

        internal const string TargetModePropertyName = "TargetMode";

        #endregion

        #region DependencyProperties

        /// <summary>
        /// Identifies the AnnotationLabelDisplayMode dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationLabelDisplayModeProperty =
            DependencyProperty.Register(AnnotationLabelDisplayModePropertyName,
                                        typeof(DataAnnotationDisplayMode), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(DataAnnotationDisplayMode.Auto,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationLabelDisplayModePropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationLabelVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationLabelVisibleProperty =
            DependencyProperty.Register(AnnotationLabelVisiblePropertyName,
                                        typeof(bool), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(true,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationLabelVisiblePropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationTextColor dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationTextColorProperty =
            DependencyProperty.Register(AnnotationTextColorPropertyName,
                                        typeof(Brush), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(null,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationTextColorPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationTextColorMode dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationTextColorModeProperty =
            DependencyProperty.Register(AnnotationTextColorModePropertyName,
                                        typeof(AnnotationAppearanceMode), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(AnnotationAppearanceMode.Auto,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationTextColorModePropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationTextColorShift dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationTextColorShiftProperty =
            DependencyProperty.Register(AnnotationTextColorShiftPropertyName,
                                        typeof(double), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(Double.NaN,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationTextColorShiftPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationTextColorMatchLayer dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationTextColorMatchLayerProperty =
            DependencyProperty.Register(AnnotationTextColorMatchLayerPropertyName,
                                        typeof(bool), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(false,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationTextColorMatchLayerPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationBackgroundProperty =
            DependencyProperty.Register(AnnotationBackgroundPropertyName,
                                        typeof(Brush), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(null,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationBackgroundPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationBorderRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationBorderRadiusProperty =
            DependencyProperty.Register(AnnotationBorderRadiusPropertyName,
                                        typeof(double), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(3.0.ToPixelUnits(),
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationBorderRadiusPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationBackgroundMode dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationBackgroundModeProperty =
            DependencyProperty.Register(AnnotationBackgroundModePropertyName,
                                        typeof(AnnotationAppearanceMode), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(AnnotationAppearanceMode.Auto,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationBackgroundModePropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationBackgroundShift dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationBackgroundShiftProperty =
            DependencyProperty.Register(AnnotationBackgroundShiftPropertyName,
                                        typeof(double), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(Double.NaN,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationBackgroundShiftPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationBackgroundMatchLayer dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationBackgroundMatchLayerProperty =
            DependencyProperty.Register(AnnotationBackgroundMatchLayerPropertyName,
                                        typeof(bool), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(true,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationBackgroundMatchLayerPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationBorderMatchLayer dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationBorderMatchLayerProperty =
            DependencyProperty.Register(AnnotationBorderMatchLayerPropertyName,
                                        typeof(bool), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(true,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationBorderMatchLayerPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationBorderColor dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationBorderColorProperty =
            DependencyProperty.Register(AnnotationBorderColorPropertyName,
                                        typeof(Brush), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(null,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationBorderColorPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationBorderMode dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationBorderModeProperty =
            DependencyProperty.Register(AnnotationBorderModePropertyName,
                                        typeof(AnnotationAppearanceMode), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(AnnotationAppearanceMode.Auto,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationBorderModePropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationBorderShift dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationBorderShiftProperty =
            DependencyProperty.Register(AnnotationBorderShiftPropertyName,
                                        typeof(double), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(Double.NaN,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationBorderShiftPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationPadding dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationPaddingProperty =
            DependencyProperty.Register(AnnotationPaddingPropertyName,
                                        typeof(Thickness), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(new Thickness(Double.NaN, Double.NaN, Double.NaN, Double.NaN),
                                                             (o, e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)o).RaisePropertyChanged(AnnotationPaddingPropertyName, e.OldValue,
                                                                                                                   e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationBorderThickness dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationBorderThicknessProperty =
            DependencyProperty.Register(AnnotationBorderThicknessPropertyName,
                                        typeof(double), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(Double.NaN,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationBorderThicknessPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationValueMaxPrecision dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationValueMaxPrecisionProperty =
            DependencyProperty.Register(AnnotationValueMaxPrecisionPropertyName,
                                        typeof(int), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(-1,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationValueMaxPrecisionPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the AnnotationValueMinPrecision dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationValueMinPrecisionProperty =
            DependencyProperty.Register(AnnotationValueMinPrecisionPropertyName,
                                        typeof(int), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(-1,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(AnnotationValueMinPrecisionPropertyName, e.OldValue, e.NewValue);
                                                             }));
        /// <summary>
        /// Identifies the TargetAxis dependency property.
        /// </summary>
        public static readonly DependencyProperty TargetAxisProperty =
            DependencyProperty.Register(TargetAxisPropertyName,
                                        typeof(Axis), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(null,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(TargetAxisPropertyName, e.OldValue, e.NewValue);
                                                             }));

        /// <summary>
        /// Identifies the TargetMode dependency property.
        /// </summary>
        public static readonly DependencyProperty TargetModeProperty =
            DependencyProperty.Register(TargetModePropertyName,
                                        typeof(DataAnnotationTargetMode), typeof(DataAnnotationAxisLayer),
                                        new PropertyMetadata(DataAnnotationTargetMode.Auto,
                                                             (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                             {
                                                                 ((DataAnnotationAxisLayer)sender).RaisePropertyChanged(TargetModePropertyName, e.OldValue, e.NewValue);
                                                             }));
        #endregion

        #region Properties

        /// <summary>
        /// The flag starts out true, so DirtyAnnotation does nothing until something clears it.
        /// Within this class it is only ever set, never reset, so the render-on-change path depends
        /// on whatever clears the flag after a draw.
        /// </summary>
        internal bool _dataAnnotationDirty = true;

        /// <summary>
        /// Returns whether or not this layer requires a render surface.
        /// </summary>
        protected override bool RequiresPrepare()
        {
            // This always returns true, so every instance of this layer asks for a render surface,
            // whatever its settings.
            return true;
        }

        /// <summary>
        /// Mark other annotation property value as dirty that a re-rerender is needed.
        /// </summary>
        protected virtual void DirtyAnnotation()
        {
            // This guard merges a burst of appearance changes into one RenderSeries call. The
            // first change after the flag is cleared sets it and renders, and any further changes
            // are dropped until the flag is cleared again. Because of this, a change made while
            // the flag is still true does not render by itself.
            if (!_dataAnnotationDirty)
            {
                // The flag must be set before RenderSeries runs. If that render triggers another
                // property change, the nested DirtyAnnotation call then finds the flag true and
                // returns, instead of calling back into RenderSeries again.
                _dataAnnotationDirty = true;
                // Appearance changes pass false here, while target changes in
                // PropertyUpdatedOverride pass true. Keep the two paths separate if either
                // argument is changed.
                RenderSeries(false);
            }
        }

        /// <summary>
        /// Gets or sets the display mode of the annotation label.
        /// </summary>
        [WidgetDefaultString("auto")]
        [SuppressWidgetMemberCopy]
        public DataAnnotationDisplayMode AnnotationLabelDisplayMode
        {
            get
            {
                // GetValue returns object, so the cast must match the registered type. If the
                // registration type changes, every cast here has to change with it.
                return (DataAnnotationDisplayMode)GetValue(AnnotationLabelDisplayModeProperty);
            }
            set
            {
                // SetValue goes through the dependency property system, which calls the registered
                // change callback only when the value actually differs. Setting the same value
                // again does not redraw.
                SetValue(AnnotationLabelDisplayModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether to show the annotation label (e.g. value display).
        /// </summary>
        [WidgetDefaultBoolean(true)]
        public bool AnnotationLabelVisible
        {
            get
            {
                return (bool)GetValue(AnnotationLabelVisibleProperty);
            }
            set
            {
                SetValue(AnnotationLabelVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the text fill <see cref="Brush"/> of the annotation.
        /// This can be set to <c>null</c> to specify automatic distinction based on annotation style.
        /// </summary>
        public Brush AnnotationTextColor
        {
            get
            {
                // This returns null when no brush has been set, and null stands for automatic
                // colouring, not a missing value.
                return (Brush)GetValue(AnnotationTextColorProperty);
            }
            set
            {
                SetValue(AnnotationTextColorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets how the annotation will calculate the text fill Brush (based on appearance).
        /// </summary>
        [WidgetDefaultString("auto")]
        public AnnotationAppearanceMode AnnotationTextColorMode
        {
            get
            {
                return (AnnotationAppearanceMode)GetValue(AnnotationTextColorModeProperty);
            }
            set
            {
                SetValue(AnnotationTextColorModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the amount to shift the text fill Brush from the base Brush color.
        /// This should be a percentage of the color.
        /// </summary>
        [WidgetDefaultNumber(Double.NaN)]
        public Double AnnotationTextColorShift
        {
            get
            {
                // This can return NaN, which is the registered default, so callers must check for
                // NaN before using it as a percentage.
                return (Double)GetValue(AnnotationTextColorShiftProperty);
            }
            set
            {
                SetValue(AnnotationTextColorShiftProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether to match the <see cref="AxisLayer.Appearance"/>'s title text fill brush.
        /// </summary>
        [WidgetDefaultBoolean(false)]
        public bool AnnotationTextColorMatchLayer
        {
            get
            {
                return (bool)GetValue(AnnotationTextColorMatchLayerProperty);
            }
            set
            {
                SetValue(AnnotationTextColorMatchLayerProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the background <see cref="Brush"/> of the annotation.
        /// This can be set to <c>null</c> to specify automatic distinction based on annotation style.
        /// </summary>
        public Brush AnnotationBackground
        {
            get
            {
                return (Brush)GetValue(AnnotationBackgroundProperty);
            }
            set
            {
                SetValue(AnnotationBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the border radius of the value display.
        /// </summary>
        [WidgetDefaultNumber(3.0)]
        public double AnnotationBorderRadius
        {
            get
            {
                return (double)GetValue(AnnotationBorderRadiusProperty);
            }
            set
            {
                SetValue(AnnotationBorderRadiusProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets how the annotation will calculate the background Brush (based on appearance).
        /// </summary>
        [WidgetDefaultString("auto")]
        public AnnotationAppearanceMode AnnotationBackgroundMode
        {
            get
            {
                return (AnnotationAppearanceMode)GetValue(AnnotationBackgroundModeProperty);
            }
            set
            {
                SetValue(AnnotationBackgroundModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the amount to shift the annotation's background Brush from the base Brush color.
        /// This should be a percentage of the color.
        /// </summary>
        [WidgetDefaultNumber(Double.NaN)]
        public Double AnnotationBackgroundShift
        {
            get
            {
                return (Double)GetValue(AnnotationBackgroundShiftProperty);
            }
            set
            {
                SetValue(AnnotationBackgroundShiftProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the annotation will match its background fill brush with the <see cref="AxisLayer.Appearance"/>'s stroke.
        /// </summary>
        [WidgetDefaultBoolean(true)]
        public bool AnnotationBackgroundMatchLayer
        {
            get
            {
                return (bool)GetValue(AnnotationBackgroundMatchLayerProperty);
            }
            set
            {
                SetValue(AnnotationBackgroundMatchLayerProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the annotation will match its border fill brush with the <see cref="AxisLayer.Appearance"/>'s stroke.
        /// </summary>
        [WidgetDefaultBoolean(true)]
        public bool AnnotationBorderMatchLayer
        {
            get
            {
                return (bool)GetValue(AnnotationBorderMatchLayerProperty);
            }
            set
            {
                SetValue(AnnotationBorderMatchLayerProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the border stroke <see cref="Brush"/> of the annotation.
        /// This can be set to <c>null</c> to specify automatic distinction based on annotation style.
        /// </summary>
        public Brush AnnotationBorderColor
        {
            get
            {
                return (Brush)GetValue(AnnotationBorderColorProperty);
            }
            set
            {
                SetValue(AnnotationBorderColorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets how the annotation will calculate the border stroke Brush (based on appearance).
        /// </summary>
        [WidgetDefaultString("auto")]
        public AnnotationAppearanceMode AnnotationBorderMode
        {
            get
            {
                return (AnnotationAppearanceMode)GetValue(AnnotationBorderModeProperty);
            }
            set
            {
                SetValue(AnnotationBorderModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the amount to shift the annotation's border stroke Brush from the base Brush color.
        /// This should be a percentage of the color.
        /// </summary>
        [WidgetDefaultNumber(Double.NaN)]
        public Double AnnotationBorderShift
        {
            get
            {
                return (Double)GetValue(AnnotationBorderShiftProperty);
            }
            set
            {
                SetValue(AnnotationBorderShiftProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the padding between the annotation's value text, axis annotation, and annotation borders.
        /// </summary>
        [WidgetPropertyToFlatten("AnnotationPadding")]
        [JSSuppressWidgetMember]
        public Thickness AnnotationPadding
        {
            get
            {
                // Each side may be NaN by default. Check every side separately, because one NaN
                // side does not mean the others are NaN.
                return (Thickness)GetValue(AnnotationPaddingProperty);
            }
            set
            {
                SetValue(AnnotationPaddingProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the stroke thickness of the value display.
        /// </summary>
        /// <remarks>Setting this value to 'Nan' will specify that Infragistics should control this value.</remarks>
        [WidgetDefaultNumber(Double.NaN)]
        public double AnnotationBorderThickness
        {
            get
            {
                // NaN is the default here, so check with double.IsNaN before using this as a
                // stroke width.
                return (double)GetValue(AnnotationBorderThicknessProperty);
            }
            set
            {
                SetValue(AnnotationBorderThicknessProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum precision that should be shown on this annotation. Both of these options must have a value greater or equal to zero.
        /// </summary>
        /// <remarks>Setting this value to -1 will specify that Infragistics should control this value.
        /// Setting this value to any other number abides by the constraints listed in the documentation
        /// for NumericFormatSpecifier.</remarks>
        [WidgetDefaultNumber(-1)]
        public int AnnotationValueMaxPrecision
        {
            get
            {
                // A result of -1 means the chart chooses the precision. Only values of zero or
                // more are real digit counts.
                return (int)GetValue(AnnotationValueMaxPrecisionProperty);
            }
            set
            {
                SetValue(AnnotationValueMaxPrecisionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the minimum precision that should be shown on this annotation. Both of these options must have a value greater or equal to zero.
        /// </summary>
        /// <remarks>Setting this value to -1 will specify that Infragistics should control this value.
        /// Setting this value to any other number abides by the constraints listed in the documentation
        /// for NumericFormatSpecifier.</remarks>
        [WidgetDefaultNumber(-1)]
        public int AnnotationValueMinPrecision
        {
            get
            {
                // Like the maximum, -1 is the "chart decides" value. Nothing in this class checks
                // that the minimum stays at or below the maximum.
                return (int)GetValue(AnnotationValueMinPrecisionProperty);
            }
            set
            {
                SetValue(AnnotationValueMinPrecisionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the axis that this annotation layer is referencing. It will attempt to reference an axis automatically if unset.
        /// </summary>
        [WFSuppressWidgetMember]
        [JsonAPITreatAsRef]
        public Axis TargetAxis
        {
            get
            {
                // This is null until it is set. With TargetMode on Auto, the docs say the layer
                // then looks for an axis itself, so callers should pass the result through
                // IsAxisValid before mapping values.
                return (Axis)GetValue(TargetAxisProperty);
            }
            set
            {
                SetValue(TargetAxisProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the the mode that this annotation will operate in
        /// </summary>
        /// <remarks>
        /// If set to Auto (Default), then the annotation will attempt to locate its TargetAxis if one is not set.
        ///
        /// If set to RangeBreak, then the annotation will attempt to locate its TargetRangeBreak if one is not set.
        ///
        /// If set to TimeBreak, then the annotation will attempt to locate its TargetTimeBreak if one is not set.
        /// </remarks>
        [WidgetDefaultString("auto")]
        [SuppressWidgetMemberCopy]
        public DataAnnotationTargetMode TargetMode
        {
            get
            {
                // Auto is the default. The docs say the other modes look for a range break or time
                // break target instead of an axis.
                return (DataAnnotationTargetMode)GetValue(TargetModeProperty);
            }
            set
            {
                SetValue(TargetModeProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Returns whether the given axis is valid, i.e. initialized and used for coordinate mapping.
        /// </summary>
        protected bool IsAxisValid(Axis axis)
        {
            // The null check comes first, so a missing axis returns false without calling IsValid.
            // Callers can pass TargetAxis directly while it is still unset.
            return axis != null && axis.IsValid();
        }

        /// <summary>
        /// PropertyUpdatedOverride from notifiable
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="propertyName"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        protected override void PropertyUpdatedOverride(object sender, string propertyName, object oldValue, object newValue)
        {

            // The base handling runs first, so its reaction to the change is already in place
            // before this layer marks itself dirty or re-renders.
            base.PropertyUpdatedOverride(sender, propertyName, oldValue, newValue);

            // The case labels are the constants declared above, and they match the names the
            // dependency property callbacks raise. Renaming a constant keeps both sides in step,
            // but a literal string typed here would not.
            switch (propertyName)
            {
                // Only the names listed here mark the annotation dirty.
                // AnnotationValueMaxPrecision and AnnotationValueMinPrecision are not listed, so
                // changes to them only reach the base handling. A new appearance property must be
                // added to this list to trigger a redraw.
                case AnnotationPaddingPropertyName:
                case AnnotationBackgroundPropertyName:
                case AnnotationBorderModePropertyName:
                case AnnotationBackgroundModePropertyName:
                case AnnotationTextColorShiftPropertyName:
                case AnnotationBackgroundShiftPropertyName:
                case AnnotationBorderThicknessPropertyName:
                case AnnotationBackgroundMatchLayerPropertyName:
                case AnnotationBorderColorPropertyName:
                case AnnotationBorderShiftPropertyName:
                case AnnotationBorderMatchLayerPropertyName:
                case AnnotationLabelDisplayModePropertyName:
                case AnnotationBorderRadiusPropertyName:
                case AnnotationLabelVisiblePropertyName:
                case AnnotationTextColorPropertyName:
                case AnnotationTextColorModePropertyName:
                case AnnotationTextColorMatchLayerPropertyName:
                    DirtyAnnotation();
                    break;
                // Target changes skip the dirty flag completely, so they always render, even while
                // an appearance render is pending. The axis to annotate may be different, which is
                // why the dirty-flag shortcut is not used.
                case TargetAxisPropertyName:
                case TargetModePropertyName:
                    // This runs on every TargetAxis or TargetMode change, including a change to
                    // null, which leaves the layer to look for an axis itself.
                    RenderSeries(true);
                    break;
            }
        }
    }
}
