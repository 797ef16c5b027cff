/*
 * Keeps this chart control's WPF dependency properties in step with the chart engine held in
 * Implementation, so that bindings, styles and triggers on the control see the engine's values.
 * One handler, driven by a property name, either copies every mirrored value when the name is null
 * or empty, or copies only the value that matches the name. It then raises INotifyPropertyChanged
 * notifications. Read-only values are written through their property keys and writable ones
 * through SetCurrentValue, and each engine text style is split into four WPF font properties with
 * fixed fallbacks. Every step reads Implementation and writes dependency properties, so the
 * handler needs a non-null engine and a call on the control's own dispatcher thread; WPF throws
 * InvalidOperationException when a dependency property is written from another thread.
 */
using Infragistics.Controls.Charts;
using Infragistics.Controls.Toolbar;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Infragistics.Controls.Charts
{
    public abstract partial class XamDomainChart : Control,
        INotifyPropertyChanged,
        IToolbarTarget,
        IWidgetExternalObject
    {
        /// <summary>
        /// Copies values from the chart engine (Implementation) into this control's dependency
        /// properties, then raises PropertyChanged for the names that changed. The propertyName
        /// argument picks the scope. A null or empty name refreshes every mirrored property. Any
        /// other name refreshes only the matching property. Because the method is virtual, a
        /// derived chart can extend this by overriding it and calling the base method.
        /// </summary>
        internal virtual void OnImplementation_PropertyChanged(string propertyName)
        {
            // A null or empty name is the INotifyPropertyChanged convention for "everything may
            // have changed". This branch re-reads every mirrored value, so a full resync also
            // repairs values whose individual notifications were missed.
            if (string.IsNullOrEmpty(propertyName))
            {
                // The Actual*, DomainType, IsDetached and Viewport properties are read-only
                // dependency properties, so they must be written with SetValue through their
                // property keys. SetCurrentValue on the public identifier of a read-only property
                // throws in WPF.
                SetValue(ActualBrushesPropertyKey, Implementation.ActualBrushes);
                // ActualHighlightedItemsSource, and ActualItemsSource on the next line, are also
                // key-only properties, so XAML cannot target them with a binding. A full resync
                // overwrites both with whatever the engine returns, null included, and the control
                // keeps no earlier value to fall back to.
                SetValue(ActualHighlightedItemsSourcePropertyKey, Implementation.ActualHighlightedItemsSource);
                SetValue(ActualItemsSourcePropertyKey, Implementation.ActualItemsSource);
                // The writable properties use SetCurrentValue rather than SetValue. This changes
                // the effective value without replacing a local value or binding the application
                // has set, so mirroring engine values does not break user bindings.
                SetValue(ActualOutlinesPropertyKey, Implementation.ActualOutlines);
                // Each write from here on runs any PropertyChangedCallback and CoerceValueCallback
                // registered for that property synchronously, before the next line executes. A
                // callback that reads another mirrored property during the resync may see that
                // other property's old value, because the resync has not reached it yet. The order
                // of these lines therefore decides which values such a callback observes.
                SetCurrentValue(AlignsGridLinesToPixelsProperty, Implementation.AlignsGridLinesToPixels);
                SetCurrentValue(AnimateSeriesWhenAxisRangeChangesProperty, Implementation.AnimateSeriesWhenAxisRangeChanges);
                // WPF checks each value against the type the property was registered with. If the
                // engine returned a boxed int where the property holds a double, for example,
                // SetCurrentValue would throw ArgumentException on that line. The remaining writes
                // would not run, and the final empty-name notification would never be raised. A
                // value rejected by a ValidateValueCallback stops the resync in the same way.
                SetCurrentValue(AreaFillOpacityProperty, Implementation.AreaFillOpacity);
                SetCurrentValue(AutoCalloutsVisibleProperty, Implementation.AutoCalloutsVisible);
                // Brushes is the writable counterpart of ActualBrushes, which is written through
                // its key at the top. A full resync refreshes both. In the single-name branch,
                // though, a call naming only "Brushes" leaves ActualBrushes as it was. The engine
                // has to report "ActualBrushes" separately, or send an empty name, for the
                // read-only value to follow.
                SetCurrentValue(BrushesProperty, Implementation.Brushes);
                SetCurrentValue(CalloutCollisionModeProperty, Implementation.CalloutCollisionMode);
                SetCurrentValue(CalloutsAllowedPositionsProperty, Implementation.CalloutsAllowedPositions);
                SetCurrentValue(CalloutsAutoLabelPrecisionProperty, Implementation.CalloutsAutoLabelPrecision);
                SetCurrentValue(CalloutsBackgroundProperty, Implementation.CalloutsBackground);
                // The content, label, X and Y member paths are strings copied exactly as the
                // engine holds them. A null or empty path is written unchanged and no default is
                // substituted here. This differs from the text style fonts further down, where a
                // missing part becomes Verdana, 13.0 or Normal.
                SetCurrentValue(CalloutsContentMemberPathProperty, Implementation.CalloutsContentMemberPath);
                // The dark and light text colours are mirrored as two independent properties, and
                // the auto-contrast flag a few lines down is mirrored on its own. This method
                // never chooses between the two colours and never reads the flag. It only copies
                // all three so that the control reflects the engine.
                SetCurrentValue(CalloutsDarkTextColorProperty, Implementation.CalloutsDarkTextColor);
                // When the engine's callout source is null, SetCurrentValue stores null as the
                // current value but leaves any binding the application placed on
                // CalloutsItemsSource attached. The next time that binding's source changes, the
                // binding writes its own value again and replaces the value mirrored here.
                SetCurrentValue(CalloutsItemsSourceProperty, Implementation.CalloutsItemsSource);
                SetCurrentValue(CalloutsLabelMemberPathProperty, Implementation.CalloutsLabelMemberPath);
                SetCurrentValue(CalloutsLeaderBrushProperty, Implementation.CalloutsLeaderBrush);
                SetCurrentValue(CalloutsLightTextColorProperty, Implementation.CalloutsLightTextColor);
                SetCurrentValue(CalloutsOutlineProperty, Implementation.CalloutsOutline);
                // Numbers such as this stroke thickness pass through with no range check in this
                // method. A negative or NaN thickness reaches the dependency property unchanged.
                // Only a coerce or validate callback registered with the property itself could
                // adjust or reject it.
                SetCurrentValue(CalloutsStrokeThicknessProperty, Implementation.CalloutsStrokeThickness);
                SetCurrentValue(CalloutsTextColorProperty, Implementation.CalloutsTextColor);
                // The engine holds one text style object per text element. This control exposes it
                // as four separate WPF font properties. When the style yields nothing for a part,
                // the defaults apply: family "Verdana", size 13.0, weight Normal and style Normal.
                // Font stretch is not derived from the text style.
                SetCurrentValue(CalloutsFontFamilyProperty, FontUtil.GetFontFamily(Implementation.CalloutsTextStyle, "Verdana"));
                // Worked example of the fallbacks: if CalloutsTextStyle yields only a bold weight,
                // the family line above stores Verdana, this line stores 13.0, the weight line
                // stores the bold weight and the style line stores FontStyles.Normal. Each of the
                // four calls reads the engine's CalloutsTextStyle property again rather than
                // reading it once into a local.
                SetCurrentValue(CalloutsFontSizeProperty, FontUtil.GetFontSize(Implementation.CalloutsTextStyle, 13.0));
                SetCurrentValue(CalloutsFontWeightProperty, FontUtil.GetFontWeight(Implementation.CalloutsTextStyle, FontWeights.Normal));
                SetCurrentValue(CalloutsFontStyleProperty, FontUtil.GetFontStyle(Implementation.CalloutsTextStyle, FontStyles.Normal));
                // Only the enabled flag for the callout style updating event is mirrored. This
                // method neither raises that event nor subscribes to it, so whatever the flag
                // governs happens outside this handler.
                SetCurrentValue(CalloutStyleUpdatingEventEnabledProperty, Implementation.CalloutStyleUpdatingEventEnabled);
                SetCurrentValue(CalloutsUseAutoContrastingLabelColorsProperty, Implementation.CalloutsUseAutoContrastingLabelColors);
                // The fill and outline item-colour flags are separate properties. Copying one
                // never changes the other, and in the single-name branch each has its own case, so
                // an engine change to both needs two calls or an empty name to reach both mirrors.
                SetCurrentValue(CalloutsUseItemColorForFillProperty, Implementation.CalloutsUseItemColorForFill);
                SetCurrentValue(CalloutsUseItemColorForOutlineProperty, Implementation.CalloutsUseItemColorForOutline);
                // CalloutsVisible and AutoCalloutsVisible, written near the top, are independent
                // flags. Both are copied as they stand. This method does not derive one from the
                // other or make the two agree.
                SetCurrentValue(CalloutsVisibleProperty, Implementation.CalloutsVisible);
                SetCurrentValue(CalloutsXMemberPathProperty, Implementation.CalloutsXMemberPath);
                SetCurrentValue(CalloutsYMemberPathProperty, Implementation.CalloutsYMemberPath);
                // CommandCompleted is copied like any other value. This method stores whatever
                // object the engine exposes under that name and does not invoke or inspect it.
                SetCurrentValue(CommandCompletedProperty, Implementation.CommandCompleted);
                SetCurrentValue(ComputedPlotAreaMarginModeProperty, Implementation.ComputedPlotAreaMarginMode);
                // The crosshairs annotations are mirrored as two parallel sets of three values,
                // one set per axis: background, precision and text colour. A change reported for
                // one axis in the single-name branch touches only that axis's property and leaves
                // the other axis's three values as they were.
                SetCurrentValue(CrosshairsAnnotationEnabledProperty, Implementation.CrosshairsAnnotationEnabled);
                SetCurrentValue(CrosshairsAnnotationXAxisBackgroundProperty, Implementation.CrosshairsAnnotationXAxisBackground);
                // Precision values are copied exactly as returned. No rounding or bounds are
                // applied here, so a negative or very large precision from the engine is stored
                // unless the property's own registration coerces it.
                SetCurrentValue(CrosshairsAnnotationXAxisPrecisionProperty, Implementation.CrosshairsAnnotationXAxisPrecision);
                SetCurrentValue(CrosshairsAnnotationXAxisTextColorProperty, Implementation.CrosshairsAnnotationXAxisTextColor);
                SetCurrentValue(CrosshairsAnnotationYAxisBackgroundProperty, Implementation.CrosshairsAnnotationYAxisBackground);
                SetCurrentValue(CrosshairsAnnotationYAxisPrecisionProperty, Implementation.CrosshairsAnnotationYAxisPrecision);
                SetCurrentValue(CrosshairsAnnotationYAxisTextColorProperty, Implementation.CrosshairsAnnotationYAxisTextColor);
                SetCurrentValue(CrosshairsDisplayModeProperty, Implementation.CrosshairsDisplayMode);
                // The horizontal and vertical crosshair strokes are separate properties, while the
                // line thickness between them is a single value. Nothing here splits that
                // thickness per direction or derives one stroke from the other.
                SetCurrentValue(CrosshairsLineHorizontalStrokeProperty, Implementation.CrosshairsLineHorizontalStroke);
                SetCurrentValue(CrosshairsLineThicknessProperty, Implementation.CrosshairsLineThickness);
                SetCurrentValue(CrosshairsLineVerticalStrokeProperty, Implementation.CrosshairsLineVerticalStroke);
                // CrosshairsSnapToData closes the crosshairs group. All twelve crosshairs values
                // in this block are refreshed in a full resync. The single-name branch has no
                // crosshairs-wide name, so each of the twelve must be reported by its own name to
                // be refreshed on its own.
                SetCurrentValue(CrosshairsSnapToDataProperty, Implementation.CrosshairsSnapToData);
                // The DataToolTip block is the largest group in the resync. Margins, offsets,
                // flags, text and format settings are copied as single values. Each text element
                // that has an engine text style is expanded into four font properties, with the
                // same fallbacks as the callouts.
                SetCurrentValue(DataToolTipBadgeMarginProperty, Implementation.DataToolTipBadgeMargin);
                SetCurrentValue(DataToolTipBadgeShapeProperty, Implementation.DataToolTipBadgeShape);
                // The default offsets here and the plain DataToolTipPositionOffsetX and Y values
                // further down are two separate pairs. Both pairs are mirrored. This method
                // neither adds them together nor picks one over the other.
                SetCurrentValue(DataToolTipDefaultPositionOffsetXProperty, Implementation.DataToolTipDefaultPositionOffsetX);
                SetCurrentValue(DataToolTipDefaultPositionOffsetYProperty, Implementation.DataToolTipDefaultPositionOffsetY);
                // Excluded and included columns and series are four independent properties.
                // Whatever the engine holds is copied, null included. This method does not merge
                // the included and excluded lists or check them for overlap, so a series listed in
                // both is stored in both mirrors.
                SetCurrentValue(DataToolTipExcludedColumnsProperty, Implementation.DataToolTipExcludedColumns);
                SetCurrentValue(DataToolTipExcludedSeriesProperty, Implementation.DataToolTipExcludedSeries);
                // The grouped position modes for X and Y are copied separately, as are the
                // grouping mode, group row margin and group row visibility that follow. None of
                // these writes depends on another's value.
                SetCurrentValue(DataToolTipGroupedPositionModeXProperty, Implementation.DataToolTipGroupedPositionModeX);
                SetCurrentValue(DataToolTipGroupedPositionModeYProperty, Implementation.DataToolTipGroupedPositionModeY);
                SetCurrentValue(DataToolTipGroupingModeProperty, Implementation.DataToolTipGroupingMode);
                SetCurrentValue(DataToolTipGroupRowMarginProperty, Implementation.DataToolTipGroupRowMargin);
                // The group row's visible flag and its margin are mirrored independently. A hidden
                // row keeps its mirrored margin, since neither write looks at the other value.
                SetCurrentValue(DataToolTipGroupRowVisibleProperty, Implementation.DataToolTipGroupRowVisible);
                SetCurrentValue(DataToolTipGroupTextColorProperty, Implementation.DataToolTipGroupTextColor);
                SetCurrentValue(DataToolTipGroupTextMarginProperty, Implementation.DataToolTipGroupTextMargin);
                // These four lines expand DataToolTipGroupTextStyle with the Verdana, 13.0, Normal
                // and Normal fallbacks. Across the resync, eleven text styles are expanded this
                // way, giving forty-four font writes. Each of the eleven styles also has a
                // matching case in both switches below, so single-name updates cover them too.
                SetCurrentValue(DataToolTipGroupTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipGroupTextStyle, "Verdana"));
                SetCurrentValue(DataToolTipGroupTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipGroupTextStyle, 13.0));
                SetCurrentValue(DataToolTipGroupTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipGroupTextStyle, FontWeights.Normal));
                SetCurrentValue(DataToolTipGroupTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipGroupTextStyle, FontStyles.Normal));
                // The header format culture, date, specifiers, string and time settings are copied
                // separately. No formatting happens in this method and no format pattern is
                // checked, so whatever pattern the engine holds is stored as it is.
                SetCurrentValue(DataToolTipHeaderFormatCultureProperty, Implementation.DataToolTipHeaderFormatCulture);
                SetCurrentValue(DataToolTipHeaderFormatDateProperty, Implementation.DataToolTipHeaderFormatDate);
                SetCurrentValue(DataToolTipHeaderFormatSpecifiersProperty, Implementation.DataToolTipHeaderFormatSpecifiers);
                SetCurrentValue(DataToolTipHeaderFormatStringProperty, Implementation.DataToolTipHeaderFormatString);
                SetCurrentValue(DataToolTipHeaderFormatTimeProperty, Implementation.DataToolTipHeaderFormatTime);
                SetCurrentValue(DataToolTipHeaderRowMarginProperty, Implementation.DataToolTipHeaderRowMargin);
                // The header row's visibility, text, colour, margin and font are independent
                // groups of values. Hiding the row through the visible flag does not clear or
                // reset any of the others in this mirror.
                SetCurrentValue(DataToolTipHeaderRowVisibleProperty, Implementation.DataToolTipHeaderRowVisible);
                SetCurrentValue(DataToolTipHeaderTextProperty, Implementation.DataToolTipHeaderText);
                SetCurrentValue(DataToolTipHeaderTextColorProperty, Implementation.DataToolTipHeaderTextColor);
                SetCurrentValue(DataToolTipHeaderTextMarginProperty, Implementation.DataToolTipHeaderTextMargin);
                // The header text style expands into the four DataToolTipHeaderText font
                // properties. This group is independent of the header text and colour written just
                // above, so a new header colour never disturbs the header font and the reverse
                // holds too.
                SetCurrentValue(DataToolTipHeaderTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipHeaderTextStyle, "Verdana"));
                SetCurrentValue(DataToolTipHeaderTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipHeaderTextStyle, 13.0));
                SetCurrentValue(DataToolTipHeaderTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipHeaderTextStyle, FontWeights.Normal));
                SetCurrentValue(DataToolTipHeaderTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipHeaderTextStyle, FontStyles.Normal));
                SetCurrentValue(DataToolTipIncludedColumnsProperty, Implementation.DataToolTipIncludedColumns);
                SetCurrentValue(DataToolTipIncludedSeriesProperty, Implementation.DataToolTipIncludedSeries);
                // The label display mode and the units display mode further down are separate
                // settings. Each is copied as a single value without reference to the other.
                SetCurrentValue(DataToolTipLabelDisplayModeProperty, Implementation.DataToolTipLabelDisplayMode);
                SetCurrentValue(DataToolTipLabelTextColorProperty, Implementation.DataToolTipLabelTextColor);
                SetCurrentValue(DataToolTipLabelTextMarginProperty, Implementation.DataToolTipLabelTextMargin);
                SetCurrentValue(DataToolTipLabelTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipLabelTextStyle, "Verdana"));
                SetCurrentValue(DataToolTipLabelTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipLabelTextStyle, 13.0));
                SetCurrentValue(DataToolTipLabelTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipLabelTextStyle, FontWeights.Normal));
                SetCurrentValue(DataToolTipLabelTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipLabelTextStyle, FontStyles.Normal));
                // These are the plain tooltip offsets, distinct from the default offsets near the
                // top of the block. In the single-name branch, a change reported for
                // DataToolTipPositionOffsetX alone refreshes only the X value, and Y keeps its
                // previous mirror.
                SetCurrentValue(DataToolTipPositionOffsetXProperty, Implementation.DataToolTipPositionOffsetX);
                SetCurrentValue(DataToolTipPositionOffsetYProperty, Implementation.DataToolTipPositionOffsetY);
                // The flag about updating when series data changes is mirrored as a plain value.
                // This method does not react to series data changes itself; it only copies the
                // flag.
                SetCurrentValue(DataToolTipShouldUpdateWhenSeriesDataChangesProperty, Implementation.DataToolTipShouldUpdateWhenSeriesDataChanges);
                // The summary row is mirrored as four text elements: label, title, units and
                // value. Each has a colour and a four-part font. Label, title and units also carry
                // their text, and only the title has its own margin. The row margin and the
                // summary type are single values between them.
                SetCurrentValue(DataToolTipSummaryLabelTextProperty, Implementation.DataToolTipSummaryLabelText);
                SetCurrentValue(DataToolTipSummaryLabelTextColorProperty, Implementation.DataToolTipSummaryLabelTextColor);
                SetCurrentValue(DataToolTipSummaryLabelTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipSummaryLabelTextStyle, "Verdana"));
                SetCurrentValue(DataToolTipSummaryLabelTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipSummaryLabelTextStyle, 13.0));
                SetCurrentValue(DataToolTipSummaryLabelTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipSummaryLabelTextStyle, FontWeights.Normal));
                SetCurrentValue(DataToolTipSummaryLabelTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipSummaryLabelTextStyle, FontStyles.Normal));
                SetCurrentValue(DataToolTipSummaryRowMarginProperty, Implementation.DataToolTipSummaryRowMargin);
                SetCurrentValue(DataToolTipSummaryTitleTextProperty, Implementation.DataToolTipSummaryTitleText);
                SetCurrentValue(DataToolTipSummaryTitleTextColorProperty, Implementation.DataToolTipSummaryTitleTextColor);
                SetCurrentValue(DataToolTipSummaryTitleTextMarginProperty, Implementation.DataToolTipSummaryTitleTextMargin);
                SetCurrentValue(DataToolTipSummaryTitleTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipSummaryTitleTextStyle, "Verdana"));
                SetCurrentValue(DataToolTipSummaryTitleTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipSummaryTitleTextStyle, 13.0));
                SetCurrentValue(DataToolTipSummaryTitleTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipSummaryTitleTextStyle, FontWeights.Normal));
                SetCurrentValue(DataToolTipSummaryTitleTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipSummaryTitleTextStyle, FontStyles.Normal));
                // DataToolTipSummaryType sits among the summary text settings but carries no text
                // or font of its own. It is a single copied value, and nothing here changes the
                // summary texts to match it.
                SetCurrentValue(DataToolTipSummaryTypeProperty, Implementation.DataToolTipSummaryType);
                SetCurrentValue(DataToolTipSummaryUnitsTextProperty, Implementation.DataToolTipSummaryUnitsText);
                SetCurrentValue(DataToolTipSummaryUnitsTextColorProperty, Implementation.DataToolTipSummaryUnitsTextColor);
                SetCurrentValue(DataToolTipSummaryUnitsTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipSummaryUnitsTextStyle, "Verdana"));
                SetCurrentValue(DataToolTipSummaryUnitsTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipSummaryUnitsTextStyle, 13.0));
                SetCurrentValue(DataToolTipSummaryUnitsTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipSummaryUnitsTextStyle, FontWeights.Normal));
                SetCurrentValue(DataToolTipSummaryUnitsTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipSummaryUnitsTextStyle, FontStyles.Normal));
                // The summary value element has a colour and a font but no text property in this
                // mirror, unlike the label, title and units elements above.
                SetCurrentValue(DataToolTipSummaryValueTextColorProperty, Implementation.DataToolTipSummaryValueTextColor);
                SetCurrentValue(DataToolTipSummaryValueTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipSummaryValueTextStyle, "Verdana"));
                SetCurrentValue(DataToolTipSummaryValueTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipSummaryValueTextStyle, 13.0));
                SetCurrentValue(DataToolTipSummaryValueTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipSummaryValueTextStyle, FontWeights.Normal));
                SetCurrentValue(DataToolTipSummaryValueTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipSummaryValueTextStyle, FontStyles.Normal));
                // The tooltip title element mirrors a colour, a margin and a four-part font, but
                // no title text. The only text values in the tooltip block are the header text,
                // the summary label, title and units texts, and the units text below.
                SetCurrentValue(DataToolTipTitleTextColorProperty, Implementation.DataToolTipTitleTextColor);
                SetCurrentValue(DataToolTipTitleTextMarginProperty, Implementation.DataToolTipTitleTextMargin);
                SetCurrentValue(DataToolTipTitleTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipTitleTextStyle, "Verdana"));
                SetCurrentValue(DataToolTipTitleTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipTitleTextStyle, 13.0));
                SetCurrentValue(DataToolTipTitleTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipTitleTextStyle, FontWeights.Normal));
                SetCurrentValue(DataToolTipTitleTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipTitleTextStyle, FontStyles.Normal));
                SetCurrentValue(DataToolTipUnitsDisplayModeProperty, Implementation.DataToolTipUnitsDisplayMode);
                // The units text, colour, margin and font come next. The units display mode just
                // above is a separate value, and nothing here hides or clears the units text
                // because of it.
                SetCurrentValue(DataToolTipUnitsTextProperty, Implementation.DataToolTipUnitsText);
                SetCurrentValue(DataToolTipUnitsTextColorProperty, Implementation.DataToolTipUnitsTextColor);
                SetCurrentValue(DataToolTipUnitsTextMarginProperty, Implementation.DataToolTipUnitsTextMargin);
                SetCurrentValue(DataToolTipUnitsTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipUnitsTextStyle, "Verdana"));
                SetCurrentValue(DataToolTipUnitsTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipUnitsTextStyle, 13.0));
                SetCurrentValue(DataToolTipUnitsTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipUnitsTextStyle, FontWeights.Normal));
                SetCurrentValue(DataToolTipUnitsTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipUnitsTextStyle, FontStyles.Normal));
                // The value format block mirrors abbreviation, culture, fraction limits, mode,
                // specifiers, format string and grouping. Min and max fractions are copied
                // separately, with no check here that the minimum does not exceed the maximum. For
                // example, engine values 4 for the minimum and 2 for the maximum are both stored
                // as they are.
                SetCurrentValue(DataToolTipValueFormatAbbreviationProperty, Implementation.DataToolTipValueFormatAbbreviation);
                SetCurrentValue(DataToolTipValueFormatCultureProperty, Implementation.DataToolTipValueFormatCulture);
                SetCurrentValue(DataToolTipValueFormatMaxFractionsProperty, Implementation.DataToolTipValueFormatMaxFractions);
                SetCurrentValue(DataToolTipValueFormatMinFractionsProperty, Implementation.DataToolTipValueFormatMinFractions);
                SetCurrentValue(DataToolTipValueFormatModeProperty, Implementation.DataToolTipValueFormatMode);
                SetCurrentValue(DataToolTipValueFormatSpecifiersProperty, Implementation.DataToolTipValueFormatSpecifiers);
                SetCurrentValue(DataToolTipValueFormatStringProperty, Implementation.DataToolTipValueFormatString);
                SetCurrentValue(DataToolTipValueFormatUseGroupingProperty, Implementation.DataToolTipValueFormatUseGrouping);
                // The value row's margin and visibility come first, followed by the value text's
                // colour, margin and font. The row and the text inside it are separate properties,
                // each copied on its own.
                SetCurrentValue(DataToolTipValueRowMarginProperty, Implementation.DataToolTipValueRowMargin);
                SetCurrentValue(DataToolTipValueRowVisibleProperty, Implementation.DataToolTipValueRowVisible);
                SetCurrentValue(DataToolTipValueTextColorProperty, Implementation.DataToolTipValueTextColor);
                SetCurrentValue(DataToolTipValueTextMarginProperty, Implementation.DataToolTipValueTextMargin);
                SetCurrentValue(DataToolTipValueTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipValueTextStyle, "Verdana"));
                SetCurrentValue(DataToolTipValueTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipValueTextStyle, 13.0));
                SetCurrentValue(DataToolTipValueTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipValueTextStyle, FontWeights.Normal));
                SetCurrentValue(DataToolTipValueTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipValueTextStyle, FontStyles.Normal));
                // The two remaining value-text settings, series colours and the text shown when
                // data is missing, close the DataToolTip block. Both are copied without
                // interpretation.
                SetCurrentValue(DataToolTipValueTextUseSeriesColorsProperty, Implementation.DataToolTipValueTextUseSeriesColors);
                SetCurrentValue(DataToolTipValueTextWhenMissingDataProperty, Implementation.DataToolTipValueTextWhenMissingData);
                // DomainType is read-only, like the Actual* properties, and is written through its
                // key.
                SetValue(DomainTypePropertyKey, Implementation.DomainType);
                // ExcludedProperties here and IncludedProperties further down are mirrored
                // independently, like the tooltip's included and excluded lists. This method does
                // not reconcile a name that appears in both.
                SetCurrentValue(ExcludedPropertiesProperty, Implementation.ExcludedProperties);
                // The final value annotations mirror background, precision, text colour and
                // visibility as four separate values. The precision is copied as returned, with no
                // bounds applied here.
                SetCurrentValue(FinalValueAnnotationsBackgroundProperty, Implementation.FinalValueAnnotationsBackground);
                SetCurrentValue(FinalValueAnnotationsPrecisionProperty, Implementation.FinalValueAnnotationsPrecision);
                SetCurrentValue(FinalValueAnnotationsTextColorProperty, Implementation.FinalValueAnnotationsTextColor);
                SetCurrentValue(FinalValueAnnotationsVisibleProperty, Implementation.FinalValueAnnotationsVisible);
                SetCurrentValue(FocusBrushProperty, Implementation.FocusBrush);
                // Focus, highlighting and selection each have a dismiss delay in milliseconds and
                // a transition duration. The delays are copied as plain numbers with no unit
                // conversion, so a zero or negative delay reaches the dependency property
                // unchanged. Each of the six values also has its own case in the single-name
                // branch.
                SetCurrentValue(FocusDismissDelayMillisecondsProperty, Implementation.FocusDismissDelayMilliseconds);
                SetCurrentValue(FocusModeProperty, Implementation.FocusMode);
                SetCurrentValue(FocusTransitionDurationProperty, Implementation.FocusTransitionDuration);
                // GroupSorts is mirrored by value, but the related names GroupSortDescriptions and
                // InitialGroupSortDescriptions have no write in this method. They reach listeners
                // only through the notification switch at the end.
                SetCurrentValue(GroupSortsProperty, Implementation.GroupSorts);
                // HighlightedItemsSource is the writable source, while
                // ActualHighlightedItemsSource near the top is written through a key. Both are
                // refreshed in a full resync. A single-name update, however, refreshes only the
                // one that was named, so the two can differ until the other name or an empty name
                // arrives.
                SetCurrentValue(HighlightedItemsSourceProperty, Implementation.HighlightedItemsSource);
                SetCurrentValue(HighlightedLegendItemVisibilityProperty, Implementation.HighlightedLegendItemVisibility);
                SetCurrentValue(HighlightedValuesDisplayModeProperty, Implementation.HighlightedValuesDisplayMode);
                // Highlighting behaviour, highlighting mode and the legend highlighting mode
                // further down are three separate settings. The resync copies each one and does
                // not derive any of them from IsSeriesHighlightingEnabled.
                SetCurrentValue(HighlightingBehaviorProperty, Implementation.HighlightingBehavior);
                SetCurrentValue(HighlightingDismissDelayMillisecondsProperty, Implementation.HighlightingDismissDelayMilliseconds);
                SetCurrentValue(HighlightingModeProperty, Implementation.HighlightingMode);
                SetCurrentValue(HighlightingTransitionDurationProperty, Implementation.HighlightingTransitionDuration);
                // The horizontal and vertical view scrollbars are mirrored through parallel sets
                // of twelve properties. The horizontal set has a Height where the vertical set has
                // a Width. Corner radius, fill, inset, maximum opacity, mode, outline, position,
                // the auto-track-insets flag, stroke thickness and the two track insets appear in
                // both.
                SetCurrentValue(HorizontalViewScrollbarCornerRadiusProperty, Implementation.HorizontalViewScrollbarCornerRadius);
                SetCurrentValue(HorizontalViewScrollbarFillProperty, Implementation.HorizontalViewScrollbarFill);
                SetCurrentValue(HorizontalViewScrollbarHeightProperty, Implementation.HorizontalViewScrollbarHeight);
                SetCurrentValue(HorizontalViewScrollbarInsetProperty, Implementation.HorizontalViewScrollbarInset);
                // The maximum opacity is passed on without being clamped to the range 0 to 1. A
                // value such as 1.5 from the engine is stored as 1.5 unless the property itself
                // coerces it.
                SetCurrentValue(HorizontalViewScrollbarMaxOpacityProperty, Implementation.HorizontalViewScrollbarMaxOpacity);
                SetCurrentValue(HorizontalViewScrollbarModeProperty, Implementation.HorizontalViewScrollbarMode);
                SetCurrentValue(HorizontalViewScrollbarOutlineProperty, Implementation.HorizontalViewScrollbarOutline);
                SetCurrentValue(HorizontalViewScrollbarPositionProperty, Implementation.HorizontalViewScrollbarPosition);
                SetCurrentValue(HorizontalViewScrollbarShouldAddAutoTrackInsetsProperty, Implementation.HorizontalViewScrollbarShouldAddAutoTrackInsets);
                SetCurrentValue(HorizontalViewScrollbarStrokeThicknessProperty, Implementation.HorizontalViewScrollbarStrokeThickness);
                // The track end and track start insets are two separate values, and the flag about
                // adding automatic track insets is a third. This method copies all three and does
                // not add them together or pick one over another.
                SetCurrentValue(HorizontalViewScrollbarTrackEndInsetProperty, Implementation.HorizontalViewScrollbarTrackEndInset);
                SetCurrentValue(HorizontalViewScrollbarTrackStartInsetProperty, Implementation.HorizontalViewScrollbarTrackStartInset);
                SetCurrentValue(IncludedPropertiesProperty, Implementation.IncludedProperties);
                // InitialFilter, InitialGroups, InitialHighlightFilter, InitialSorts and
                // InitialSummaries are copied by value. This method does not apply any of them to
                // data; it only makes the control's properties match the engine. Their
                // Descriptions and Expressions relatives are not written here at all.
                SetCurrentValue(InitialFilterProperty, Implementation.InitialFilter);
                SetCurrentValue(InitialGroupsProperty, Implementation.InitialGroups);
                SetCurrentValue(InitialHighlightFilterProperty, Implementation.InitialHighlightFilter);
                SetCurrentValue(InitialSortsProperty, Implementation.InitialSorts);
                SetCurrentValue(InitialSummariesProperty, Implementation.InitialSummaries);
                // InvalidateActions is mirrored as a value. This method performs no invalidation
                // itself when it copies it.
                SetCurrentValue(InvalidateActionsProperty, Implementation.InvalidateActions);
                // IsDetached is read-only and, like DomainType, goes through its key. Unlike the
                // writable flags around it, it cannot hold a local value or binding set by the
                // application, so the engine's value always becomes its value.
                SetValue(IsDetachedPropertyKey, Implementation.IsDetached);
                // Horizontal and vertical zoom are two separate flags, with the vertical one two
                // lines down. The series-highlighting flag between them is unrelated to zoom. It
                // falls there only because the resync lists properties in largely alphabetical
                // order.
                SetCurrentValue(IsHorizontalZoomEnabledProperty, Implementation.IsHorizontalZoomEnabled);
                SetCurrentValue(IsSeriesHighlightingEnabledProperty, Implementation.IsSeriesHighlightingEnabled);
                SetCurrentValue(IsVerticalZoomEnabledProperty, Implementation.IsVerticalZoomEnabled);
                // This writes the writable ItemsSource. The read-only ActualItemsSource was
                // written through its key at the top. Both are refreshed in a full resync, so
                // after one both reflect the engine, even if the engine computes one from the
                // other.
                SetCurrentValue(ItemsSourceProperty, Implementation.ItemsSource);
                // Legend holds an object reference. This method stores the engine's legend as the
                // current value without attaching it to anything, and a null legend from the
                // engine clears the current value while leaving any binding on Legend in place.
                SetCurrentValue(LegendProperty, Implementation.Legend);
                SetCurrentValue(LegendHighlightingModeProperty, Implementation.LegendHighlightingMode);
                SetCurrentValue(LegendItemBadgeModeProperty, Implementation.LegendItemBadgeMode);
                SetCurrentValue(LegendItemBadgeShapeProperty, Implementation.LegendItemBadgeShape);
                SetCurrentValue(LegendItemVisibilityProperty, Implementation.LegendItemVisibility);
                // The marker settings are copied one by one. MarkerMaxCount is stored as the
                // engine returns it, so a zero or negative count is not rejected here.
                // MarkerFillOpacity likewise reaches the property without a 0-to-1 clamp.
                SetCurrentValue(MarkerAutomaticBehaviorProperty, Implementation.MarkerAutomaticBehavior);
                // MarkerBrushes and MarkerOutlines are mirrored alongside the series-level Brushes
                // and Outlines. Each of the four is refreshed on its own, and none is derived from
                // another in this method.
                SetCurrentValue(MarkerBrushesProperty, Implementation.MarkerBrushes);
                SetCurrentValue(MarkerFillModeProperty, Implementation.MarkerFillMode);
                SetCurrentValue(MarkerFillOpacityProperty, Implementation.MarkerFillOpacity);
                SetCurrentValue(MarkerMaxCountProperty, Implementation.MarkerMaxCount);
                SetCurrentValue(MarkerOutlineModeProperty, Implementation.MarkerOutlineMode);
                SetCurrentValue(MarkerOutlinesProperty, Implementation.MarkerOutlines);
                SetCurrentValue(MarkerThicknessProperty, Implementation.MarkerThickness);
                SetCurrentValue(MarkerTypesProperty, Implementation.MarkerTypes);
                // OutlineMode and Outlines sit beside the ActualOutlines value written through its
                // key at the top. As with Brushes, a single-name update for Outlines leaves
                // ActualOutlines unchanged.
                SetCurrentValue(OutlineModeProperty, Implementation.OutlineMode);
                SetCurrentValue(OutlinesProperty, Implementation.Outlines);
                // PlotAreaMargin is copied as one value. The horizontal and vertical series margin
                // modes and the computed margin mode are separate properties, and this method does
                // not combine any of them with it.
                SetCurrentValue(PlotAreaMarginProperty, Implementation.PlotAreaMargin);
                // Resolution is copied exactly as the engine reports it. A zero or negative
                // resolution is not rejected here.
                SetCurrentValue(ResolutionProperty, Implementation.Resolution);
                // Selection behaviour, brush, dismiss delay, mode and transition duration are five
                // separate values. A new selection mode does not reset the selection brush or
                // timing in this mirror.
                SetCurrentValue(SelectionBehaviorProperty, Implementation.SelectionBehavior);
                SetCurrentValue(SelectionBrushProperty, Implementation.SelectionBrush);
                SetCurrentValue(SelectionDismissDelayMillisecondsProperty, Implementation.SelectionDismissDelayMilliseconds);
                SetCurrentValue(SelectionModeProperty, Implementation.SelectionMode);
                SetCurrentValue(SelectionTransitionDurationProperty, Implementation.SelectionTransitionDuration);
                SetCurrentValue(SeriesPlotAreaMarginHorizontalModeProperty, Implementation.SeriesPlotAreaMarginHorizontalMode);
                SetCurrentValue(SeriesPlotAreaMarginVerticalModeProperty, Implementation.SeriesPlotAreaMarginVerticalMode);
                // SeriesValueLayerUseLegend and TrendLineLayerUseLegend further down are
                // independent flags. Changing one through the engine refreshes only that one in
                // the single-name branch.
                SetCurrentValue(SeriesValueLayerUseLegendProperty, Implementation.SeriesValueLayerUseLegend);
                SetCurrentValue(ShouldAvoidAxisAnnotationCollisionsProperty, Implementation.ShouldAvoidAxisAnnotationCollisions);
                // ShouldDisplayMockData and ShouldUseSkeletonStyleForMockData are separate flags.
                // This method copies both and shows no mock data itself; it only mirrors the two
                // flags.
                SetCurrentValue(ShouldDisplayMockDataProperty, Implementation.ShouldDisplayMockData);
                SetCurrentValue(ShouldPanOnMaximumZoomProperty, Implementation.ShouldPanOnMaximumZoom);
                SetCurrentValue(ShouldUseSkeletonStyleForMockDataProperty, Implementation.ShouldUseSkeletonStyleForMockData);
                // Subtitle and Title are copied as the engine returns them, null included. Their
                // alignment, foreground and margin are separate properties written next to them.
                SetCurrentValue(SubtitleProperty, Implementation.Subtitle);
                SetCurrentValue(SubtitleAlignmentProperty, Implementation.SubtitleAlignment);
                // Title and subtitle fonts are passed through as separate engine properties
                // without FontUtil conversion, so no defaults are applied to them here.
                SetCurrentValue(SubtitleFontFamilyProperty, Implementation.SubtitleFontFamily);
                // Unlike the eleven text styles, title and subtitle also mirror a font stretch.
                // Each therefore has five font properties: family, size, stretch, style and
                // weight. Each of the five is notified under its own name in the second switch.
                SetCurrentValue(SubtitleFontSizeProperty, Implementation.SubtitleFontSize);
                SetCurrentValue(SubtitleFontStretchProperty, Implementation.SubtitleFontStretch);
                SetCurrentValue(SubtitleFontStyleProperty, Implementation.SubtitleFontStyle);
                SetCurrentValue(SubtitleFontWeightProperty, Implementation.SubtitleFontWeight);
                SetCurrentValue(SubtitleForegroundProperty, Implementation.SubtitleForeground);
                SetCurrentValue(SubtitleMarginProperty, Implementation.SubtitleMargin);
                // This Thickness is the unprefixed value, separate from the marker, trend line,
                // value line, crosshair and scrollbar thicknesses mirrored elsewhere in this
                // method.
                SetCurrentValue(ThicknessProperty, Implementation.Thickness);
                SetCurrentValue(TitleProperty, Implementation.Title);
                SetCurrentValue(TitleAlignmentProperty, Implementation.TitleAlignment);
                SetCurrentValue(TitleFontFamilyProperty, Implementation.TitleFontFamily);
                SetCurrentValue(TitleFontSizeProperty, Implementation.TitleFontSize);
                SetCurrentValue(TitleFontStretchProperty, Implementation.TitleFontStretch);
                SetCurrentValue(TitleFontStyleProperty, Implementation.TitleFontStyle);
                SetCurrentValue(TitleFontWeightProperty, Implementation.TitleFontWeight);
                SetCurrentValue(TitleForegroundProperty, Implementation.TitleForeground);
                SetCurrentValue(TitleMarginProperty, Implementation.TitleMargin);
                // ToolTips, ToolTipStyle and ToolTipType are three independent values. They are
                // separate from the DataToolTip block, and nothing here links a tooltip type to
                // those settings.
                SetCurrentValue(ToolTipsProperty, Implementation.ToolTips);
                SetCurrentValue(ToolTipStyleProperty, Implementation.ToolTipStyle);
                SetCurrentValue(ToolTipTypeProperty, Implementation.ToolTipType);
                // Three duration and easing pairs are mirrored: the general pair and the In and
                // Out pairs. Each of the six values is copied on its own, so this method never
                // derives the In or Out values from the general ones.
                SetCurrentValue(TransitionDurationProperty, Implementation.TransitionDuration);
                SetCurrentValue(TransitionEasingFunctionProperty, Implementation.TransitionEasingFunction);
                SetCurrentValue(TransitionInDurationProperty, Implementation.TransitionInDuration);
                SetCurrentValue(TransitionInEasingFunctionProperty, Implementation.TransitionInEasingFunction);
                SetCurrentValue(TransitionOutDurationProperty, Implementation.TransitionOutDuration);
                SetCurrentValue(TransitionOutEasingFunctionProperty, Implementation.TransitionOutEasingFunction);
                // TrendLineType and TrendLineTypes are distinct properties, singular and plural,
                // and both are mirrored. The single-name branch matches names exactly, so an
                // update naming TrendLineType refreshes only the singular one.
                SetCurrentValue(TrendLineBrushesProperty, Implementation.TrendLineBrushes);
                SetCurrentValue(TrendLineLayerUseLegendProperty, Implementation.TrendLineLayerUseLegend);
                // TrendLinePeriod is copied as returned. A period of zero or less is stored as it
                // is, since nothing here checks it.
                SetCurrentValue(TrendLinePeriodProperty, Implementation.TrendLinePeriod);
                SetCurrentValue(TrendLineThicknessProperty, Implementation.TrendLineThickness);
                SetCurrentValue(TrendLineTypeProperty, Implementation.TrendLineType);
                SetCurrentValue(TrendLineTypesProperty, Implementation.TrendLineTypes);
                // UnknownValuePlotting is mirrored as a single value. This method does not touch
                // any data to apply it.
                SetCurrentValue(UnknownValuePlottingProperty, Implementation.UnknownValuePlotting);
                SetCurrentValue(UseValueForAutoCalloutLabelsProperty, Implementation.UseValueForAutoCalloutLabels);
                // ValueLines, their brushes and their thickness are copied as three separate
                // values. Nothing here checks that the number of brushes fits the number of value
                // lines.
                SetCurrentValue(ValueLinesProperty, Implementation.ValueLines);
                SetCurrentValue(ValueLinesBrushesProperty, Implementation.ValueLinesBrushes);
                SetCurrentValue(ValueLinesThicknessProperty, Implementation.ValueLinesThickness);
                // The vertical scrollbar group mirrors the same settings as the horizontal one
                // above, in the same order. A change to the horizontal bar never refreshes the
                // vertical mirror, and the reverse holds too.
                SetCurrentValue(VerticalViewScrollbarCornerRadiusProperty, Implementation.VerticalViewScrollbarCornerRadius);
                SetCurrentValue(VerticalViewScrollbarFillProperty, Implementation.VerticalViewScrollbarFill);
                SetCurrentValue(VerticalViewScrollbarInsetProperty, Implementation.VerticalViewScrollbarInset);
                SetCurrentValue(VerticalViewScrollbarMaxOpacityProperty, Implementation.VerticalViewScrollbarMaxOpacity);
                SetCurrentValue(VerticalViewScrollbarModeProperty, Implementation.VerticalViewScrollbarMode);
                SetCurrentValue(VerticalViewScrollbarOutlineProperty, Implementation.VerticalViewScrollbarOutline);
                SetCurrentValue(VerticalViewScrollbarPositionProperty, Implementation.VerticalViewScrollbarPosition);
                SetCurrentValue(VerticalViewScrollbarShouldAddAutoTrackInsetsProperty, Implementation.VerticalViewScrollbarShouldAddAutoTrackInsets);
                SetCurrentValue(VerticalViewScrollbarStrokeThicknessProperty, Implementation.VerticalViewScrollbarStrokeThickness);
                SetCurrentValue(VerticalViewScrollbarTrackEndInsetProperty, Implementation.VerticalViewScrollbarTrackEndInset);
                SetCurrentValue(VerticalViewScrollbarTrackStartInsetProperty, Implementation.VerticalViewScrollbarTrackStartInset);
                // VerticalViewScrollbarWidth is the vertical counterpart of
                // HorizontalViewScrollbarHeight. Both are copied as the engine returns them, and
                // neither is checked against the control's actual size.
                SetCurrentValue(VerticalViewScrollbarWidthProperty, Implementation.VerticalViewScrollbarWidth);
                // Viewport is the last of the seven key-only writes in the resync. It is written
                // before WindowRect, so a WindowRect PropertyChangedCallback that runs during the
                // next line already sees the new Viewport.
                SetValue(ViewportPropertyKey, Implementation.Viewport);
                // WindowRect is writable and goes through SetCurrentValue, while Viewport just
                // above goes through a key. A full resync can therefore move WindowRect even when
                // the application has bound it. The binding stays attached and takes over again
                // when its source next changes.
                SetCurrentValue(WindowRectProperty, Implementation.WindowRect);
                // The minimum height and width settings come in two pairs, WindowRectMin and
                // WindowSizeMin. The pairs are mirrored independently. This method does not
                // compare them with the current WindowRect or clamp it to them.
                SetCurrentValue(WindowRectMinHeightProperty, Implementation.WindowRectMinHeight);
                SetCurrentValue(WindowRectMinWidthProperty, Implementation.WindowRectMinWidth);
                SetCurrentValue(WindowSizeMinHeightProperty, Implementation.WindowSizeMinHeight);
                // This is the last write of the full resync. The method then moves to the
                // notification step, where the empty-name branch raises one PropertyChanged event
                // however many values changed. WPF's own dependency property change callbacks have
                // already fired once for each value that differed.
                SetCurrentValue(WindowSizeMinWidthProperty, Implementation.WindowSizeMinWidth);
            }
            else
            {
                // The match is ordinal and case-sensitive. A name with no case here updates no
                // dependency property. Even so, the second switch may still raise a notification
                // for it.
                switch (propertyName)
                {
                    // Worked example: propertyName "ActualBrushes" lands here and writes only this
                    // read-only property through its key. It skips every other case, and the
                    // second switch then raises PropertyChanged once for "ActualBrushes". No other
                    // mirrored property is read from the engine on this path.
                    case "ActualBrushes":
                        SetValue(ActualBrushesPropertyKey, Implementation.ActualBrushes);
                        break;
                    case "ActualHighlightedItemsSource":
                        SetValue(ActualHighlightedItemsSourcePropertyKey, Implementation.ActualHighlightedItemsSource);
                        break;
                    case "ActualItemsSource":
                        SetValue(ActualItemsSourcePropertyKey, Implementation.ActualItemsSource);
                        break;
                    case "ActualOutlines":
                        SetValue(ActualOutlinesPropertyKey, Implementation.ActualOutlines);
                        break;
                    case "AlignsGridLinesToPixels":
                        // For a writable property such as this one, a single-name update changes
                        // only the current value. If the application has set a local value or
                        // binding on AlignsGridLinesToPixels, that remains the base value
                        // underneath. WPF returns to it when the binding next updates or the
                        // current value is cleared.
                        SetCurrentValue(AlignsGridLinesToPixelsProperty, Implementation.AlignsGridLinesToPixels);
                        break;
                    case "AnimateSeriesWhenAxisRangeChanges":
                        SetCurrentValue(AnimateSeriesWhenAxisRangeChangesProperty, Implementation.AnimateSeriesWhenAxisRangeChanges);
                        break;
                    case "AreaFillOpacity":
                        SetCurrentValue(AreaFillOpacityProperty, Implementation.AreaFillOpacity);
                        break;
                    case "AutoCalloutsVisible":
                        SetCurrentValue(AutoCalloutsVisibleProperty, Implementation.AutoCalloutsVisible);
                        break;
                    case "Brushes":
                        // The case labels are compile-time string constants that must equal the
                        // engine's property names exactly. A name renamed on one side and not the
                        // other simply stops matching, and that mirror is then refreshed only by a
                        // full resync.
                        SetCurrentValue(BrushesProperty, Implementation.Brushes);
                        break;
                    case "CalloutCollisionMode":
                        SetCurrentValue(CalloutCollisionModeProperty, Implementation.CalloutCollisionMode);
                        break;
                    case "CalloutsAllowedPositions":
                        SetCurrentValue(CalloutsAllowedPositionsProperty, Implementation.CalloutsAllowedPositions);
                        break;
                    case "CalloutsAutoLabelPrecision":
                        SetCurrentValue(CalloutsAutoLabelPrecisionProperty, Implementation.CalloutsAutoLabelPrecision);
                        break;
                    case "CalloutsBackground":
                        SetCurrentValue(CalloutsBackgroundProperty, Implementation.CalloutsBackground);
                        break;
                    case "CalloutsContentMemberPath":
                        SetCurrentValue(CalloutsContentMemberPathProperty, Implementation.CalloutsContentMemberPath);
                        break;
                    case "CalloutsDarkTextColor":
                        SetCurrentValue(CalloutsDarkTextColorProperty, Implementation.CalloutsDarkTextColor);
                        break;
                    case "CalloutsItemsSource":
                        // Only the callout items source is refreshed here. The callout member
                        // paths have their own cases, so if the engine changes the source and the
                        // paths together, each name must arrive separately, or an empty name must
                        // follow, for all of them to match.
                        SetCurrentValue(CalloutsItemsSourceProperty, Implementation.CalloutsItemsSource);
                        break;
                    case "CalloutsLabelMemberPath":
                        SetCurrentValue(CalloutsLabelMemberPathProperty, Implementation.CalloutsLabelMemberPath);
                        break;
                    case "CalloutsLeaderBrush":
                        SetCurrentValue(CalloutsLeaderBrushProperty, Implementation.CalloutsLeaderBrush);
                        break;
                    case "CalloutsLightTextColor":
                        SetCurrentValue(CalloutsLightTextColorProperty, Implementation.CalloutsLightTextColor);
                        break;
                    case "CalloutsOutline":
                        SetCurrentValue(CalloutsOutlineProperty, Implementation.CalloutsOutline);
                        break;
                    case "CalloutsStrokeThickness":
                        SetCurrentValue(CalloutsStrokeThicknessProperty, Implementation.CalloutsStrokeThickness);
                        break;
                    case "CalloutsTextColor":
                        SetCurrentValue(CalloutsTextColorProperty, Implementation.CalloutsTextColor);
                        break;
                    // A change to the style raises four writes, one for each derived font
                    // property. The style itself has no mirrored dependency property. Every
                    // *TextStyle case below follows the same pattern and uses the same defaults.
                    case "CalloutsTextStyle":
                        // No case here or in the second switch matches a derived name such as
                        // "CalloutsFontSize". Passing a derived font name to this method therefore
                        // writes and notifies nothing, and the style name is the only single-name
                        // input that refreshes these four properties.
                        SetCurrentValue(CalloutsFontFamilyProperty, FontUtil.GetFontFamily(Implementation.CalloutsTextStyle, "Verdana"));
                        SetCurrentValue(CalloutsFontSizeProperty, FontUtil.GetFontSize(Implementation.CalloutsTextStyle, 13.0));
                        SetCurrentValue(CalloutsFontWeightProperty, FontUtil.GetFontWeight(Implementation.CalloutsTextStyle, FontWeights.Normal));
                        SetCurrentValue(CalloutsFontStyleProperty, FontUtil.GetFontStyle(Implementation.CalloutsTextStyle, FontStyles.Normal));
                        break;
                    case "CalloutStyleUpdatingEventEnabled":
                        SetCurrentValue(CalloutStyleUpdatingEventEnabledProperty, Implementation.CalloutStyleUpdatingEventEnabled);
                        break;
                    case "CalloutsUseAutoContrastingLabelColors":
                        SetCurrentValue(CalloutsUseAutoContrastingLabelColorsProperty, Implementation.CalloutsUseAutoContrastingLabelColors);
                        break;
                    case "CalloutsUseItemColorForFill":
                        SetCurrentValue(CalloutsUseItemColorForFillProperty, Implementation.CalloutsUseItemColorForFill);
                        break;
                    case "CalloutsUseItemColorForOutline":
                        SetCurrentValue(CalloutsUseItemColorForOutlineProperty, Implementation.CalloutsUseItemColorForOutline);
                        break;
                    case "CalloutsVisible":
                        // CalloutsVisible is refreshed alone here. AutoCalloutsVisible has its own
                        // case near the top of this switch and is not touched.
                        SetCurrentValue(CalloutsVisibleProperty, Implementation.CalloutsVisible);
                        break;
                    case "CalloutsXMemberPath":
                        SetCurrentValue(CalloutsXMemberPathProperty, Implementation.CalloutsXMemberPath);
                        break;
                    case "CalloutsYMemberPath":
                        SetCurrentValue(CalloutsYMemberPathProperty, Implementation.CalloutsYMemberPath);
                        break;
                    case "CommandCompleted":
                        // CommandCompleted is written with SetCurrentValue like the other writable
                        // values. Whatever the engine exposes is stored and is then re-raised
                        // under the same name in the second switch.
                        SetCurrentValue(CommandCompletedProperty, Implementation.CommandCompleted);
                        break;
                    case "ComputedPlotAreaMarginMode":
                        SetCurrentValue(ComputedPlotAreaMarginModeProperty, Implementation.ComputedPlotAreaMarginMode);
                        break;
                    case "CrosshairsAnnotationEnabled":
                        SetCurrentValue(CrosshairsAnnotationEnabledProperty, Implementation.CrosshairsAnnotationEnabled);
                        break;
                    case "CrosshairsAnnotationXAxisBackground":
                        SetCurrentValue(CrosshairsAnnotationXAxisBackgroundProperty, Implementation.CrosshairsAnnotationXAxisBackground);
                        break;
                    case "CrosshairsAnnotationXAxisPrecision":
                        // Only the X-axis precision is refreshed for this name. The Y-axis
                        // precision has its own case a few lines down, so an engine change to both
                        // axes needs two calls or an empty name.
                        SetCurrentValue(CrosshairsAnnotationXAxisPrecisionProperty, Implementation.CrosshairsAnnotationXAxisPrecision);
                        break;
                    case "CrosshairsAnnotationXAxisTextColor":
                        SetCurrentValue(CrosshairsAnnotationXAxisTextColorProperty, Implementation.CrosshairsAnnotationXAxisTextColor);
                        break;
                    case "CrosshairsAnnotationYAxisBackground":
                        SetCurrentValue(CrosshairsAnnotationYAxisBackgroundProperty, Implementation.CrosshairsAnnotationYAxisBackground);
                        break;
                    case "CrosshairsAnnotationYAxisPrecision":
                        SetCurrentValue(CrosshairsAnnotationYAxisPrecisionProperty, Implementation.CrosshairsAnnotationYAxisPrecision);
                        break;
                    case "CrosshairsAnnotationYAxisTextColor":
                        SetCurrentValue(CrosshairsAnnotationYAxisTextColorProperty, Implementation.CrosshairsAnnotationYAxisTextColor);
                        break;
                    case "CrosshairsDisplayMode":
                        SetCurrentValue(CrosshairsDisplayModeProperty, Implementation.CrosshairsDisplayMode);
                        break;
                    case "CrosshairsLineHorizontalStroke":
                        SetCurrentValue(CrosshairsLineHorizontalStrokeProperty, Implementation.CrosshairsLineHorizontalStroke);
                        break;
                    case "CrosshairsLineThickness":
                        SetCurrentValue(CrosshairsLineThicknessProperty, Implementation.CrosshairsLineThickness);
                        break;
                    case "CrosshairsLineVerticalStroke":
                        SetCurrentValue(CrosshairsLineVerticalStrokeProperty, Implementation.CrosshairsLineVerticalStroke);
                        break;
                    case "CrosshairsSnapToData":
                        SetCurrentValue(CrosshairsSnapToDataProperty, Implementation.CrosshairsSnapToData);
                        break;
                    case "DataToolTipBadgeMargin":
                        SetCurrentValue(DataToolTipBadgeMarginProperty, Implementation.DataToolTipBadgeMargin);
                        break;
                    case "DataToolTipBadgeShape":
                        SetCurrentValue(DataToolTipBadgeShapeProperty, Implementation.DataToolTipBadgeShape);
                        break;
                    case "DataToolTipDefaultPositionOffsetX":
                        SetCurrentValue(DataToolTipDefaultPositionOffsetXProperty, Implementation.DataToolTipDefaultPositionOffsetX);
                        break;
                    case "DataToolTipDefaultPositionOffsetY":
                        SetCurrentValue(DataToolTipDefaultPositionOffsetYProperty, Implementation.DataToolTipDefaultPositionOffsetY);
                        break;
                    case "DataToolTipExcludedColumns":
                        // Each of the four included and excluded list cases refreshes one list. If
                        // the engine changes only the excluded series, for example, the included
                        // series keep their previous mirrored value.
                        SetCurrentValue(DataToolTipExcludedColumnsProperty, Implementation.DataToolTipExcludedColumns);
                        break;
                    case "DataToolTipExcludedSeries":
                        SetCurrentValue(DataToolTipExcludedSeriesProperty, Implementation.DataToolTipExcludedSeries);
                        break;
                    case "DataToolTipGroupedPositionModeX":
                        SetCurrentValue(DataToolTipGroupedPositionModeXProperty, Implementation.DataToolTipGroupedPositionModeX);
                        break;
                    case "DataToolTipGroupedPositionModeY":
                        SetCurrentValue(DataToolTipGroupedPositionModeYProperty, Implementation.DataToolTipGroupedPositionModeY);
                        break;
                    case "DataToolTipGroupingMode":
                        SetCurrentValue(DataToolTipGroupingModeProperty, Implementation.DataToolTipGroupingMode);
                        break;
                    case "DataToolTipGroupRowMargin":
                        SetCurrentValue(DataToolTipGroupRowMarginProperty, Implementation.DataToolTipGroupRowMargin);
                        break;
                    case "DataToolTipGroupRowVisible":
                        SetCurrentValue(DataToolTipGroupRowVisibleProperty, Implementation.DataToolTipGroupRowVisible);
                        break;
                    case "DataToolTipGroupTextColor":
                        SetCurrentValue(DataToolTipGroupTextColorProperty, Implementation.DataToolTipGroupTextColor);
                        break;
                    case "DataToolTipGroupTextMargin":
                        SetCurrentValue(DataToolTipGroupTextMarginProperty, Implementation.DataToolTipGroupTextMargin);
                        break;
                    case "DataToolTipGroupTextStyle":
                        // This is the same four-way expansion as CalloutsTextStyle, aimed at the
                        // DataToolTipGroupText font properties and using the same Verdana, 13.0,
                        // Normal and Normal fallbacks.
                        SetCurrentValue(DataToolTipGroupTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipGroupTextStyle, "Verdana"));
                        SetCurrentValue(DataToolTipGroupTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipGroupTextStyle, 13.0));
                        SetCurrentValue(DataToolTipGroupTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipGroupTextStyle, FontWeights.Normal));
                        SetCurrentValue(DataToolTipGroupTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipGroupTextStyle, FontStyles.Normal));
                        break;
                    case "DataToolTipHeaderFormatCulture":
                        // Each of the five header format settings has its own case. A caller that
                        // changes both the date and time formats must report both names, or an
                        // empty name, for the two mirrors to agree with the engine.
                        SetCurrentValue(DataToolTipHeaderFormatCultureProperty, Implementation.DataToolTipHeaderFormatCulture);
                        break;
                    case "DataToolTipHeaderFormatDate":
                        SetCurrentValue(DataToolTipHeaderFormatDateProperty, Implementation.DataToolTipHeaderFormatDate);
                        break;
                    case "DataToolTipHeaderFormatSpecifiers":
                        SetCurrentValue(DataToolTipHeaderFormatSpecifiersProperty, Implementation.DataToolTipHeaderFormatSpecifiers);
                        break;
                    case "DataToolTipHeaderFormatString":
                        SetCurrentValue(DataToolTipHeaderFormatStringProperty, Implementation.DataToolTipHeaderFormatString);
                        break;
                    case "DataToolTipHeaderFormatTime":
                        SetCurrentValue(DataToolTipHeaderFormatTimeProperty, Implementation.DataToolTipHeaderFormatTime);
                        break;
                    case "DataToolTipHeaderRowMargin":
                        SetCurrentValue(DataToolTipHeaderRowMarginProperty, Implementation.DataToolTipHeaderRowMargin);
                        break;
                    case "DataToolTipHeaderRowVisible":
                        SetCurrentValue(DataToolTipHeaderRowVisibleProperty, Implementation.DataToolTipHeaderRowVisible);
                        break;
                    case "DataToolTipHeaderText":
                        SetCurrentValue(DataToolTipHeaderTextProperty, Implementation.DataToolTipHeaderText);
                        break;
                    case "DataToolTipHeaderTextColor":
                        SetCurrentValue(DataToolTipHeaderTextColorProperty, Implementation.DataToolTipHeaderTextColor);
                        break;
                    case "DataToolTipHeaderTextMargin":
                        SetCurrentValue(DataToolTipHeaderTextMarginProperty, Implementation.DataToolTipHeaderTextMargin);
                        break;
                    case "DataToolTipHeaderTextStyle":
                        SetCurrentValue(DataToolTipHeaderTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipHeaderTextStyle, "Verdana"));
                        SetCurrentValue(DataToolTipHeaderTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipHeaderTextStyle, 13.0));
                        SetCurrentValue(DataToolTipHeaderTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipHeaderTextStyle, FontWeights.Normal));
                        SetCurrentValue(DataToolTipHeaderTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipHeaderTextStyle, FontStyles.Normal));
                        break;
                    case "DataToolTipIncludedColumns":
                        SetCurrentValue(DataToolTipIncludedColumnsProperty, Implementation.DataToolTipIncludedColumns);
                        break;
                    case "DataToolTipIncludedSeries":
                        SetCurrentValue(DataToolTipIncludedSeriesProperty, Implementation.DataToolTipIncludedSeries);
                        break;
                    case "DataToolTipLabelDisplayMode":
                        SetCurrentValue(DataToolTipLabelDisplayModeProperty, Implementation.DataToolTipLabelDisplayMode);
                        break;
                    case "DataToolTipLabelTextColor":
                        SetCurrentValue(DataToolTipLabelTextColorProperty, Implementation.DataToolTipLabelTextColor);
                        break;
                    case "DataToolTipLabelTextMargin":
                        SetCurrentValue(DataToolTipLabelTextMarginProperty, Implementation.DataToolTipLabelTextMargin);
                        break;
                    case "DataToolTipLabelTextStyle":
                        // When a text style changes, the single-name branch reads only that one
                        // style. The other ten text styles keep their mirrored fonts, so one
                        // style's change cannot disturb another style's font properties.
                        SetCurrentValue(DataToolTipLabelTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipLabelTextStyle, "Verdana"));
                        SetCurrentValue(DataToolTipLabelTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipLabelTextStyle, 13.0));
                        SetCurrentValue(DataToolTipLabelTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipLabelTextStyle, FontWeights.Normal));
                        SetCurrentValue(DataToolTipLabelTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipLabelTextStyle, FontStyles.Normal));
                        break;
                    case "DataToolTipPositionOffsetX":
                        SetCurrentValue(DataToolTipPositionOffsetXProperty, Implementation.DataToolTipPositionOffsetX);
                        break;
                    case "DataToolTipPositionOffsetY":
                        SetCurrentValue(DataToolTipPositionOffsetYProperty, Implementation.DataToolTipPositionOffsetY);
                        break;
                    case "DataToolTipShouldUpdateWhenSeriesDataChanges":
                        SetCurrentValue(DataToolTipShouldUpdateWhenSeriesDataChangesProperty, Implementation.DataToolTipShouldUpdateWhenSeriesDataChanges);
                        break;
                    case "DataToolTipSummaryLabelText":
                        SetCurrentValue(DataToolTipSummaryLabelTextProperty, Implementation.DataToolTipSummaryLabelText);
                        break;
                    case "DataToolTipSummaryLabelTextColor":
                        SetCurrentValue(DataToolTipSummaryLabelTextColorProperty, Implementation.DataToolTipSummaryLabelTextColor);
                        break;
                    case "DataToolTipSummaryLabelTextStyle":
                        // The summary label, title, units and value styles each have a separate
                        // case. An engine change that alters all four needs four calls, or one
                        // call with an empty name, to reach every summary font property.
                        SetCurrentValue(DataToolTipSummaryLabelTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipSummaryLabelTextStyle, "Verdana"));
                        SetCurrentValue(DataToolTipSummaryLabelTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipSummaryLabelTextStyle, 13.0));
                        SetCurrentValue(DataToolTipSummaryLabelTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipSummaryLabelTextStyle, FontWeights.Normal));
                        SetCurrentValue(DataToolTipSummaryLabelTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipSummaryLabelTextStyle, FontStyles.Normal));
                        break;
                    case "DataToolTipSummaryRowMargin":
                        SetCurrentValue(DataToolTipSummaryRowMarginProperty, Implementation.DataToolTipSummaryRowMargin);
                        break;
                    case "DataToolTipSummaryTitleText":
                        SetCurrentValue(DataToolTipSummaryTitleTextProperty, Implementation.DataToolTipSummaryTitleText);
                        break;
                    case "DataToolTipSummaryTitleTextColor":
                        SetCurrentValue(DataToolTipSummaryTitleTextColorProperty, Implementation.DataToolTipSummaryTitleTextColor);
                        break;
                    case "DataToolTipSummaryTitleTextMargin":
                        SetCurrentValue(DataToolTipSummaryTitleTextMarginProperty, Implementation.DataToolTipSummaryTitleTextMargin);
                        break;
                    case "DataToolTipSummaryTitleTextStyle":
                        SetCurrentValue(DataToolTipSummaryTitleTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipSummaryTitleTextStyle, "Verdana"));
                        SetCurrentValue(DataToolTipSummaryTitleTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipSummaryTitleTextStyle, 13.0));
                        SetCurrentValue(DataToolTipSummaryTitleTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipSummaryTitleTextStyle, FontWeights.Normal));
                        SetCurrentValue(DataToolTipSummaryTitleTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipSummaryTitleTextStyle, FontStyles.Normal));
                        break;
                    case "DataToolTipSummaryType":
                        // DataToolTipSummaryType has no font or text of its own, so this case is a
                        // plain single write like the margins and colours around it.
                        SetCurrentValue(DataToolTipSummaryTypeProperty, Implementation.DataToolTipSummaryType);
                        break;
                    case "DataToolTipSummaryUnitsText":
                        SetCurrentValue(DataToolTipSummaryUnitsTextProperty, Implementation.DataToolTipSummaryUnitsText);
                        break;
                    case "DataToolTipSummaryUnitsTextColor":
                        SetCurrentValue(DataToolTipSummaryUnitsTextColorProperty, Implementation.DataToolTipSummaryUnitsTextColor);
                        break;
                    case "DataToolTipSummaryUnitsTextStyle":
                        SetCurrentValue(DataToolTipSummaryUnitsTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipSummaryUnitsTextStyle, "Verdana"));
                        SetCurrentValue(DataToolTipSummaryUnitsTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipSummaryUnitsTextStyle, 13.0));
                        SetCurrentValue(DataToolTipSummaryUnitsTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipSummaryUnitsTextStyle, FontWeights.Normal));
                        SetCurrentValue(DataToolTipSummaryUnitsTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipSummaryUnitsTextStyle, FontStyles.Normal));
                        break;
                    case "DataToolTipSummaryValueTextColor":
                        SetCurrentValue(DataToolTipSummaryValueTextColorProperty, Implementation.DataToolTipSummaryValueTextColor);
                        break;
                    case "DataToolTipSummaryValueTextStyle":
                        SetCurrentValue(DataToolTipSummaryValueTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipSummaryValueTextStyle, "Verdana"));
                        SetCurrentValue(DataToolTipSummaryValueTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipSummaryValueTextStyle, 13.0));
                        SetCurrentValue(DataToolTipSummaryValueTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipSummaryValueTextStyle, FontWeights.Normal));
                        SetCurrentValue(DataToolTipSummaryValueTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipSummaryValueTextStyle, FontStyles.Normal));
                        break;
                    case "DataToolTipTitleTextColor":
                        SetCurrentValue(DataToolTipTitleTextColorProperty, Implementation.DataToolTipTitleTextColor);
                        break;
                    case "DataToolTipTitleTextMargin":
                        SetCurrentValue(DataToolTipTitleTextMarginProperty, Implementation.DataToolTipTitleTextMargin);
                        break;
                    case "DataToolTipTitleTextStyle":
                        // DataToolTipTitleTextStyle fills the tooltip title's font properties. It
                        // is unrelated to the chart's own TitleFontFamily and similar properties,
                        // which have their own cases further down and never pass through FontUtil.
                        SetCurrentValue(DataToolTipTitleTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipTitleTextStyle, "Verdana"));
                        SetCurrentValue(DataToolTipTitleTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipTitleTextStyle, 13.0));
                        SetCurrentValue(DataToolTipTitleTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipTitleTextStyle, FontWeights.Normal));
                        SetCurrentValue(DataToolTipTitleTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipTitleTextStyle, FontStyles.Normal));
                        break;
                    case "DataToolTipUnitsDisplayMode":
                        SetCurrentValue(DataToolTipUnitsDisplayModeProperty, Implementation.DataToolTipUnitsDisplayMode);
                        break;
                    case "DataToolTipUnitsText":
                        SetCurrentValue(DataToolTipUnitsTextProperty, Implementation.DataToolTipUnitsText);
                        break;
                    case "DataToolTipUnitsTextColor":
                        SetCurrentValue(DataToolTipUnitsTextColorProperty, Implementation.DataToolTipUnitsTextColor);
                        break;
                    case "DataToolTipUnitsTextMargin":
                        SetCurrentValue(DataToolTipUnitsTextMarginProperty, Implementation.DataToolTipUnitsTextMargin);
                        break;
                    case "DataToolTipUnitsTextStyle":
                        SetCurrentValue(DataToolTipUnitsTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipUnitsTextStyle, "Verdana"));
                        SetCurrentValue(DataToolTipUnitsTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipUnitsTextStyle, 13.0));
                        SetCurrentValue(DataToolTipUnitsTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipUnitsTextStyle, FontWeights.Normal));
                        SetCurrentValue(DataToolTipUnitsTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipUnitsTextStyle, FontStyles.Normal));
                        break;
                    case "DataToolTipValueFormatAbbreviation":
                        SetCurrentValue(DataToolTipValueFormatAbbreviationProperty, Implementation.DataToolTipValueFormatAbbreviation);
                        break;
                    case "DataToolTipValueFormatCulture":
                        SetCurrentValue(DataToolTipValueFormatCultureProperty, Implementation.DataToolTipValueFormatCulture);
                        break;
                    case "DataToolTipValueFormatMaxFractions":
                        // The max and min fractions arrive as separate names. After a change to
                        // only the maximum, for example from 2 to 1, the minimum keeps whatever
                        // value it had, possibly larger, until its own name or an empty name is
                        // passed.
                        SetCurrentValue(DataToolTipValueFormatMaxFractionsProperty, Implementation.DataToolTipValueFormatMaxFractions);
                        break;
                    case "DataToolTipValueFormatMinFractions":
                        SetCurrentValue(DataToolTipValueFormatMinFractionsProperty, Implementation.DataToolTipValueFormatMinFractions);
                        break;
                    case "DataToolTipValueFormatMode":
                        SetCurrentValue(DataToolTipValueFormatModeProperty, Implementation.DataToolTipValueFormatMode);
                        break;
                    case "DataToolTipValueFormatSpecifiers":
                        SetCurrentValue(DataToolTipValueFormatSpecifiersProperty, Implementation.DataToolTipValueFormatSpecifiers);
                        break;
                    case "DataToolTipValueFormatString":
                        SetCurrentValue(DataToolTipValueFormatStringProperty, Implementation.DataToolTipValueFormatString);
                        break;
                    case "DataToolTipValueFormatUseGrouping":
                        SetCurrentValue(DataToolTipValueFormatUseGroupingProperty, Implementation.DataToolTipValueFormatUseGrouping);
                        break;
                    case "DataToolTipValueRowMargin":
                        SetCurrentValue(DataToolTipValueRowMarginProperty, Implementation.DataToolTipValueRowMargin);
                        break;
                    case "DataToolTipValueRowVisible":
                        SetCurrentValue(DataToolTipValueRowVisibleProperty, Implementation.DataToolTipValueRowVisible);
                        break;
                    case "DataToolTipValueTextColor":
                        SetCurrentValue(DataToolTipValueTextColorProperty, Implementation.DataToolTipValueTextColor);
                        break;
                    case "DataToolTipValueTextMargin":
                        SetCurrentValue(DataToolTipValueTextMarginProperty, Implementation.DataToolTipValueTextMargin);
                        break;
                    case "DataToolTipValueTextStyle":
                        SetCurrentValue(DataToolTipValueTextFontFamilyProperty, FontUtil.GetFontFamily(Implementation.DataToolTipValueTextStyle, "Verdana"));
                        SetCurrentValue(DataToolTipValueTextFontSizeProperty, FontUtil.GetFontSize(Implementation.DataToolTipValueTextStyle, 13.0));
                        SetCurrentValue(DataToolTipValueTextFontWeightProperty, FontUtil.GetFontWeight(Implementation.DataToolTipValueTextStyle, FontWeights.Normal));
                        SetCurrentValue(DataToolTipValueTextFontStyleProperty, FontUtil.GetFontStyle(Implementation.DataToolTipValueTextStyle, FontStyles.Normal));
                        break;
                    case "DataToolTipValueTextUseSeriesColors":
                        SetCurrentValue(DataToolTipValueTextUseSeriesColorsProperty, Implementation.DataToolTipValueTextUseSeriesColors);
                        break;
                    case "DataToolTipValueTextWhenMissingData":
                        SetCurrentValue(DataToolTipValueTextWhenMissingDataProperty, Implementation.DataToolTipValueTextWhenMissingData);
                        break;
                    case "DomainType":
                        // DomainType is one of seven read-only mirrors in this switch: the four
                        // Actual values, DomainType, IsDetached and Viewport. These seven are the
                        // only cases that use SetValue with a key; all other cases use
                        // SetCurrentValue.
                        SetValue(DomainTypePropertyKey, Implementation.DomainType);
                        break;
                    case "ExcludedProperties":
                        SetCurrentValue(ExcludedPropertiesProperty, Implementation.ExcludedProperties);
                        break;
                    case "FinalValueAnnotationsBackground":
                        SetCurrentValue(FinalValueAnnotationsBackgroundProperty, Implementation.FinalValueAnnotationsBackground);
                        break;
                    case "FinalValueAnnotationsPrecision":
                        SetCurrentValue(FinalValueAnnotationsPrecisionProperty, Implementation.FinalValueAnnotationsPrecision);
                        break;
                    case "FinalValueAnnotationsTextColor":
                        SetCurrentValue(FinalValueAnnotationsTextColorProperty, Implementation.FinalValueAnnotationsTextColor);
                        break;
                    case "FinalValueAnnotationsVisible":
                        SetCurrentValue(FinalValueAnnotationsVisibleProperty, Implementation.FinalValueAnnotationsVisible);
                        break;
                    case "FocusBrush":
                        SetCurrentValue(FocusBrushProperty, Implementation.FocusBrush);
                        break;
                    case "FocusDismissDelayMilliseconds":
                        // The focus dismiss delay is refreshed alone. The highlighting and
                        // selection delays are separate names further down, so each interaction
                        // type's timing is updated independently.
                        SetCurrentValue(FocusDismissDelayMillisecondsProperty, Implementation.FocusDismissDelayMilliseconds);
                        break;
                    case "FocusMode":
                        SetCurrentValue(FocusModeProperty, Implementation.FocusMode);
                        break;
                    case "FocusTransitionDuration":
                        SetCurrentValue(FocusTransitionDurationProperty, Implementation.FocusTransitionDuration);
                        break;
                    case "GroupSorts":
                        SetCurrentValue(GroupSortsProperty, Implementation.GroupSorts);
                        break;
                    case "HighlightedItemsSource":
                        // HighlightedItemsSource is refreshed on its own. The read-only
                        // ActualHighlightedItemsSource has its own case at the top and is not
                        // written here.
                        SetCurrentValue(HighlightedItemsSourceProperty, Implementation.HighlightedItemsSource);
                        break;
                    case "HighlightedLegendItemVisibility":
                        SetCurrentValue(HighlightedLegendItemVisibilityProperty, Implementation.HighlightedLegendItemVisibility);
                        break;
                    case "HighlightedValuesDisplayMode":
                        SetCurrentValue(HighlightedValuesDisplayModeProperty, Implementation.HighlightedValuesDisplayMode);
                        break;
                    case "HighlightingBehavior":
                        SetCurrentValue(HighlightingBehaviorProperty, Implementation.HighlightingBehavior);
                        break;
                    case "HighlightingDismissDelayMilliseconds":
                        SetCurrentValue(HighlightingDismissDelayMillisecondsProperty, Implementation.HighlightingDismissDelayMilliseconds);
                        break;
                    case "HighlightingMode":
                        SetCurrentValue(HighlightingModeProperty, Implementation.HighlightingMode);
                        break;
                    case "HighlightingTransitionDuration":
                        SetCurrentValue(HighlightingTransitionDurationProperty, Implementation.HighlightingTransitionDuration);
                        break;
                    case "HorizontalViewScrollbarCornerRadius":
                        SetCurrentValue(HorizontalViewScrollbarCornerRadiusProperty, Implementation.HorizontalViewScrollbarCornerRadius);
                        break;
                    case "HorizontalViewScrollbarFill":
                        SetCurrentValue(HorizontalViewScrollbarFillProperty, Implementation.HorizontalViewScrollbarFill);
                        break;
                    case "HorizontalViewScrollbarHeight":
                        // HorizontalViewScrollbarHeight has no vertical counterpart named Height.
                        // The vertical bar's case for this dimension is VerticalViewScrollbarWidth
                        // near the end of the switch.
                        SetCurrentValue(HorizontalViewScrollbarHeightProperty, Implementation.HorizontalViewScrollbarHeight);
                        break;
                    case "HorizontalViewScrollbarInset":
                        SetCurrentValue(HorizontalViewScrollbarInsetProperty, Implementation.HorizontalViewScrollbarInset);
                        break;
                    case "HorizontalViewScrollbarMaxOpacity":
                        SetCurrentValue(HorizontalViewScrollbarMaxOpacityProperty, Implementation.HorizontalViewScrollbarMaxOpacity);
                        break;
                    case "HorizontalViewScrollbarMode":
                        SetCurrentValue(HorizontalViewScrollbarModeProperty, Implementation.HorizontalViewScrollbarMode);
                        break;
                    case "HorizontalViewScrollbarOutline":
                        SetCurrentValue(HorizontalViewScrollbarOutlineProperty, Implementation.HorizontalViewScrollbarOutline);
                        break;
                    case "HorizontalViewScrollbarPosition":
                        SetCurrentValue(HorizontalViewScrollbarPositionProperty, Implementation.HorizontalViewScrollbarPosition);
                        break;
                    case "HorizontalViewScrollbarShouldAddAutoTrackInsets":
                        SetCurrentValue(HorizontalViewScrollbarShouldAddAutoTrackInsetsProperty, Implementation.HorizontalViewScrollbarShouldAddAutoTrackInsets);
                        break;
                    case "HorizontalViewScrollbarStrokeThickness":
                        SetCurrentValue(HorizontalViewScrollbarStrokeThicknessProperty, Implementation.HorizontalViewScrollbarStrokeThickness);
                        break;
                    case "HorizontalViewScrollbarTrackEndInset":
                        SetCurrentValue(HorizontalViewScrollbarTrackEndInsetProperty, Implementation.HorizontalViewScrollbarTrackEndInset);
                        break;
                    case "HorizontalViewScrollbarTrackStartInset":
                        SetCurrentValue(HorizontalViewScrollbarTrackStartInsetProperty, Implementation.HorizontalViewScrollbarTrackStartInset);
                        break;
                    case "IncludedProperties":
                        SetCurrentValue(IncludedPropertiesProperty, Implementation.IncludedProperties);
                        break;
                    case "InitialFilter":
                        // The Initial cases copy the engine's initial filter, groups, highlight
                        // filter, sorts and summaries one name at a time. This method does not
                        // apply them to any data; each case only makes one control property match
                        // the engine.
                        SetCurrentValue(InitialFilterProperty, Implementation.InitialFilter);
                        break;
                    case "InitialGroups":
                        SetCurrentValue(InitialGroupsProperty, Implementation.InitialGroups);
                        break;
                    case "InitialHighlightFilter":
                        SetCurrentValue(InitialHighlightFilterProperty, Implementation.InitialHighlightFilter);
                        break;
                    case "InitialSorts":
                        SetCurrentValue(InitialSortsProperty, Implementation.InitialSorts);
                        break;
                    case "InitialSummaries":
                        SetCurrentValue(InitialSummariesProperty, Implementation.InitialSummaries);
                        break;
                    case "InvalidateActions":
                        SetCurrentValue(InvalidateActionsProperty, Implementation.InvalidateActions);
                        break;
                    case "IsDetached":
                        // IsDetached is written through its key, so the engine's value replaces
                        // the current one outright. The second switch then re-raises the name so
                        // that views bound to it refresh.
                        SetValue(IsDetachedPropertyKey, Implementation.IsDetached);
                        break;
                    case "IsHorizontalZoomEnabled":
                        SetCurrentValue(IsHorizontalZoomEnabledProperty, Implementation.IsHorizontalZoomEnabled);
                        break;
                    case "IsSeriesHighlightingEnabled":
                        SetCurrentValue(IsSeriesHighlightingEnabledProperty, Implementation.IsSeriesHighlightingEnabled);
                        break;
                    case "IsVerticalZoomEnabled":
                        SetCurrentValue(IsVerticalZoomEnabledProperty, Implementation.IsVerticalZoomEnabled);
                        break;
                    case "ItemsSource":
                        // This writes only ItemsSource. ActualItemsSource has its own key-based
                        // case above, so an engine change reported as "ItemsSource" alone leaves
                        // the read-only ActualItemsSource as it was, until "ActualItemsSource" or
                        // an empty name arrives.
                        SetCurrentValue(ItemsSourceProperty, Implementation.ItemsSource);
                        break;
                    case "Legend":
                        // The legend reference is replaced as a whole; the old legend object is
                        // not notified or detached by this case.
                        SetCurrentValue(LegendProperty, Implementation.Legend);
                        break;
                    case "LegendHighlightingMode":
                        SetCurrentValue(LegendHighlightingModeProperty, Implementation.LegendHighlightingMode);
                        break;
                    case "LegendItemBadgeMode":
                        SetCurrentValue(LegendItemBadgeModeProperty, Implementation.LegendItemBadgeMode);
                        break;
                    case "LegendItemBadgeShape":
                        SetCurrentValue(LegendItemBadgeShapeProperty, Implementation.LegendItemBadgeShape);
                        break;
                    case "LegendItemVisibility":
                        SetCurrentValue(LegendItemVisibilityProperty, Implementation.LegendItemVisibility);
                        break;
                    case "MarkerAutomaticBehavior":
                        SetCurrentValue(MarkerAutomaticBehaviorProperty, Implementation.MarkerAutomaticBehavior);
                        break;
                    case "MarkerBrushes":
                        SetCurrentValue(MarkerBrushesProperty, Implementation.MarkerBrushes);
                        break;
                    case "MarkerFillMode":
                        SetCurrentValue(MarkerFillModeProperty, Implementation.MarkerFillMode);
                        break;
                    case "MarkerFillOpacity":
                        SetCurrentValue(MarkerFillOpacityProperty, Implementation.MarkerFillOpacity);
                        break;
                    case "MarkerMaxCount":
                        // A MarkerMaxCount of 0 or a negative number is written exactly as
                        // returned. No case here bounds it.
                        SetCurrentValue(MarkerMaxCountProperty, Implementation.MarkerMaxCount);
                        break;
                    case "MarkerOutlineMode":
                        SetCurrentValue(MarkerOutlineModeProperty, Implementation.MarkerOutlineMode);
                        break;
                    case "MarkerOutlines":
                        SetCurrentValue(MarkerOutlinesProperty, Implementation.MarkerOutlines);
                        break;
                    case "MarkerThickness":
                        SetCurrentValue(MarkerThicknessProperty, Implementation.MarkerThickness);
                        break;
                    case "MarkerTypes":
                        SetCurrentValue(MarkerTypesProperty, Implementation.MarkerTypes);
                        break;
                    case "OutlineMode":
                        SetCurrentValue(OutlineModeProperty, Implementation.OutlineMode);
                        break;
                    case "Outlines":
                        SetCurrentValue(OutlinesProperty, Implementation.Outlines);
                        break;
                    case "PlotAreaMargin":
                        SetCurrentValue(PlotAreaMarginProperty, Implementation.PlotAreaMargin);
                        break;
                    case "Resolution":
                        SetCurrentValue(ResolutionProperty, Implementation.Resolution);
                        break;
                    case "SelectionBehavior":
                        SetCurrentValue(SelectionBehaviorProperty, Implementation.SelectionBehavior);
                        break;
                    case "SelectionBrush":
                        SetCurrentValue(SelectionBrushProperty, Implementation.SelectionBrush);
                        break;
                    case "SelectionDismissDelayMilliseconds":
                        SetCurrentValue(SelectionDismissDelayMillisecondsProperty, Implementation.SelectionDismissDelayMilliseconds);
                        break;
                    case "SelectionMode":
                        SetCurrentValue(SelectionModeProperty, Implementation.SelectionMode);
                        break;
                    case "SelectionTransitionDuration":
                        SetCurrentValue(SelectionTransitionDurationProperty, Implementation.SelectionTransitionDuration);
                        break;
                    case "SeriesPlotAreaMarginHorizontalMode":
                        SetCurrentValue(SeriesPlotAreaMarginHorizontalModeProperty, Implementation.SeriesPlotAreaMarginHorizontalMode);
                        break;
                    case "SeriesPlotAreaMarginVerticalMode":
                        SetCurrentValue(SeriesPlotAreaMarginVerticalModeProperty, Implementation.SeriesPlotAreaMarginVerticalMode);
                        break;
                    case "SeriesValueLayerUseLegend":
                        SetCurrentValue(SeriesValueLayerUseLegendProperty, Implementation.SeriesValueLayerUseLegend);
                        break;
                    case "ShouldAvoidAxisAnnotationCollisions":
                        SetCurrentValue(ShouldAvoidAxisAnnotationCollisionsProperty, Implementation.ShouldAvoidAxisAnnotationCollisions);
                        break;
                    case "ShouldDisplayMockData":
                        // ShouldDisplayMockData and ShouldUseSkeletonStyleForMockData have
                        // separate cases. Turning on mock data in the engine does not by itself
                        // refresh the skeleton style flag here.
                        SetCurrentValue(ShouldDisplayMockDataProperty, Implementation.ShouldDisplayMockData);
                        break;
                    case "ShouldPanOnMaximumZoom":
                        SetCurrentValue(ShouldPanOnMaximumZoomProperty, Implementation.ShouldPanOnMaximumZoom);
                        break;
                    case "ShouldUseSkeletonStyleForMockData":
                        SetCurrentValue(ShouldUseSkeletonStyleForMockDataProperty, Implementation.ShouldUseSkeletonStyleForMockData);
                        break;
                    case "Subtitle":
                        SetCurrentValue(SubtitleProperty, Implementation.Subtitle);
                        break;
                    case "SubtitleAlignment":
                        SetCurrentValue(SubtitleAlignmentProperty, Implementation.SubtitleAlignment);
                        break;
                    case "SubtitleFontFamily":
                        // The subtitle font values are written directly, one property per name, so
                        // "SubtitleFontFamily" changes only the family. No subtitle style name
                        // refreshes all five at once, unlike the tooltip and callout text styles.
                        SetCurrentValue(SubtitleFontFamilyProperty, Implementation.SubtitleFontFamily);
                        break;
                    case "SubtitleFontSize":
                        SetCurrentValue(SubtitleFontSizeProperty, Implementation.SubtitleFontSize);
                        break;
                    case "SubtitleFontStretch":
                        SetCurrentValue(SubtitleFontStretchProperty, Implementation.SubtitleFontStretch);
                        break;
                    case "SubtitleFontStyle":
                        SetCurrentValue(SubtitleFontStyleProperty, Implementation.SubtitleFontStyle);
                        break;
                    case "SubtitleFontWeight":
                        SetCurrentValue(SubtitleFontWeightProperty, Implementation.SubtitleFontWeight);
                        break;
                    case "SubtitleForeground":
                        SetCurrentValue(SubtitleForegroundProperty, Implementation.SubtitleForeground);
                        break;
                    case "SubtitleMargin":
                        SetCurrentValue(SubtitleMarginProperty, Implementation.SubtitleMargin);
                        break;
                    case "Thickness":
                        SetCurrentValue(ThicknessProperty, Implementation.Thickness);
                        break;
                    case "Title":
                        SetCurrentValue(TitleProperty, Implementation.Title);
                        break;
                    case "TitleAlignment":
                        SetCurrentValue(TitleAlignmentProperty, Implementation.TitleAlignment);
                        break;
                    case "TitleFontFamily":
                        // TitleFontFamily is copied straight from the engine with no Verdana
                        // fallback, so a null family from the engine becomes the current value as
                        // it is.
                        SetCurrentValue(TitleFontFamilyProperty, Implementation.TitleFontFamily);
                        break;
                    case "TitleFontSize":
                        SetCurrentValue(TitleFontSizeProperty, Implementation.TitleFontSize);
                        break;
                    case "TitleFontStretch":
                        SetCurrentValue(TitleFontStretchProperty, Implementation.TitleFontStretch);
                        break;
                    case "TitleFontStyle":
                        SetCurrentValue(TitleFontStyleProperty, Implementation.TitleFontStyle);
                        break;
                    case "TitleFontWeight":
                        SetCurrentValue(TitleFontWeightProperty, Implementation.TitleFontWeight);
                        break;
                    case "TitleForeground":
                        SetCurrentValue(TitleForegroundProperty, Implementation.TitleForeground);
                        break;
                    case "TitleMargin":
                        SetCurrentValue(TitleMarginProperty, Implementation.TitleMargin);
                        break;
                    case "ToolTips":
                        SetCurrentValue(ToolTipsProperty, Implementation.ToolTips);
                        break;
                    case "ToolTipStyle":
                        SetCurrentValue(ToolTipStyleProperty, Implementation.ToolTipStyle);
                        break;
                    case "ToolTipType":
                        SetCurrentValue(ToolTipTypeProperty, Implementation.ToolTipType);
                        break;
                    case "TransitionDuration":
                        // The general, In and Out durations each have a separate case. Changing
                        // only the general duration leaves the In and Out mirrors untouched.
                        SetCurrentValue(TransitionDurationProperty, Implementation.TransitionDuration);
                        break;
                    case "TransitionEasingFunction":
                        SetCurrentValue(TransitionEasingFunctionProperty, Implementation.TransitionEasingFunction);
                        break;
                    case "TransitionInDuration":
                        SetCurrentValue(TransitionInDurationProperty, Implementation.TransitionInDuration);
                        break;
                    case "TransitionInEasingFunction":
                        SetCurrentValue(TransitionInEasingFunctionProperty, Implementation.TransitionInEasingFunction);
                        break;
                    case "TransitionOutDuration":
                        SetCurrentValue(TransitionOutDurationProperty, Implementation.TransitionOutDuration);
                        break;
                    case "TransitionOutEasingFunction":
                        SetCurrentValue(TransitionOutEasingFunctionProperty, Implementation.TransitionOutEasingFunction);
                        break;
                    case "TrendLineBrushes":
                        SetCurrentValue(TrendLineBrushesProperty, Implementation.TrendLineBrushes);
                        break;
                    case "TrendLineLayerUseLegend":
                        SetCurrentValue(TrendLineLayerUseLegendProperty, Implementation.TrendLineLayerUseLegend);
                        break;
                    case "TrendLinePeriod":
                        SetCurrentValue(TrendLinePeriodProperty, Implementation.TrendLinePeriod);
                        break;
                    case "TrendLineThickness":
                        SetCurrentValue(TrendLineThicknessProperty, Implementation.TrendLineThickness);
                        break;
                    case "TrendLineType":
                        // The plural TrendLineTypes case follows this one and is matched
                        // separately. A name that differs by one letter selects a different case
                        // and a different property.
                        SetCurrentValue(TrendLineTypeProperty, Implementation.TrendLineType);
                        break;
                    case "TrendLineTypes":
                        SetCurrentValue(TrendLineTypesProperty, Implementation.TrendLineTypes);
                        break;
                    case "UnknownValuePlotting":
                        SetCurrentValue(UnknownValuePlottingProperty, Implementation.UnknownValuePlotting);
                        break;
                    case "UseValueForAutoCalloutLabels":
                        SetCurrentValue(UseValueForAutoCalloutLabelsProperty, Implementation.UseValueForAutoCalloutLabels);
                        break;
                    case "ValueLines":
                        SetCurrentValue(ValueLinesProperty, Implementation.ValueLines);
                        break;
                    case "ValueLinesBrushes":
                        SetCurrentValue(ValueLinesBrushesProperty, Implementation.ValueLinesBrushes);
                        break;
                    case "ValueLinesThickness":
                        SetCurrentValue(ValueLinesThicknessProperty, Implementation.ValueLinesThickness);
                        break;
                    case "VerticalViewScrollbarCornerRadius":
                        SetCurrentValue(VerticalViewScrollbarCornerRadiusProperty, Implementation.VerticalViewScrollbarCornerRadius);
                        break;
                    case "VerticalViewScrollbarFill":
                        SetCurrentValue(VerticalViewScrollbarFillProperty, Implementation.VerticalViewScrollbarFill);
                        break;
                    case "VerticalViewScrollbarInset":
                        SetCurrentValue(VerticalViewScrollbarInsetProperty, Implementation.VerticalViewScrollbarInset);
                        break;
                    case "VerticalViewScrollbarMaxOpacity":
                        SetCurrentValue(VerticalViewScrollbarMaxOpacityProperty, Implementation.VerticalViewScrollbarMaxOpacity);
                        break;
                    case "VerticalViewScrollbarMode":
                        SetCurrentValue(VerticalViewScrollbarModeProperty, Implementation.VerticalViewScrollbarMode);
                        break;
                    case "VerticalViewScrollbarOutline":
                        SetCurrentValue(VerticalViewScrollbarOutlineProperty, Implementation.VerticalViewScrollbarOutline);
                        break;
                    case "VerticalViewScrollbarPosition":
                        SetCurrentValue(VerticalViewScrollbarPositionProperty, Implementation.VerticalViewScrollbarPosition);
                        break;
                    case "VerticalViewScrollbarShouldAddAutoTrackInsets":
                        SetCurrentValue(VerticalViewScrollbarShouldAddAutoTrackInsetsProperty, Implementation.VerticalViewScrollbarShouldAddAutoTrackInsets);
                        break;
                    case "VerticalViewScrollbarStrokeThickness":
                        SetCurrentValue(VerticalViewScrollbarStrokeThicknessProperty, Implementation.VerticalViewScrollbarStrokeThickness);
                        break;
                    case "VerticalViewScrollbarTrackEndInset":
                        SetCurrentValue(VerticalViewScrollbarTrackEndInsetProperty, Implementation.VerticalViewScrollbarTrackEndInset);
                        break;
                    case "VerticalViewScrollbarTrackStartInset":
                        SetCurrentValue(VerticalViewScrollbarTrackStartInsetProperty, Implementation.VerticalViewScrollbarTrackStartInset);
                        break;
                    case "VerticalViewScrollbarWidth":
                        SetCurrentValue(VerticalViewScrollbarWidthProperty, Implementation.VerticalViewScrollbarWidth);
                        break;
                    case "Viewport":
                        SetValue(ViewportPropertyKey, Implementation.Viewport);
                        break;
                    case "WindowRect":
                        // A single-name WindowRect update goes through SetCurrentValue. Viewport,
                        // written through its key in its own case just above, is not recomputed
                        // here, so the two mirrors agree again only after the engine reports
                        // "Viewport" too or sends an empty name.
                        SetCurrentValue(WindowRectProperty, Implementation.WindowRect);
                        break;
                    case "WindowRectMinHeight":
                        SetCurrentValue(WindowRectMinHeightProperty, Implementation.WindowRectMinHeight);
                        break;
                    case "WindowRectMinWidth":
                        SetCurrentValue(WindowRectMinWidthProperty, Implementation.WindowRectMinWidth);
                        break;
                    case "WindowSizeMinHeight":
                        SetCurrentValue(WindowSizeMinHeightProperty, Implementation.WindowSizeMinHeight);
                        break;
                    case "WindowSizeMinWidth":
                        // WindowSizeMinWidth is the last named case. The switch has no default
                        // label, so a name that matches nothing falls out silently, with no
                        // exception and no write.
                        SetCurrentValue(WindowSizeMinWidthProperty, Implementation.WindowSizeMinWidth);
                        break;
                }
            }

            // Notifications are raised only after all values are written, so handlers that read
            // the control's properties see the new values.
            if (string.IsNullOrEmpty(propertyName))
            {
                // The empty string tells bound views that all properties on this object changed.
                // This matches the full resync above.
                OnPropertyChanged("");
            }
            else
            {
                // Only the names listed below are forwarded to PropertyChanged. A name that is not
                // listed updates the dependency property above, if it has one, but raises no
                // notification.
                switch (propertyName)
                {
                    // For a text style change, bound views are told about the four derived font
                    // properties and not about the style name. The property names raised here must
                    // match the names of this control's font properties, or bindings will not
                    // refresh.
                    case "CalloutsTextStyle":
                        // The derived notifications are raised one at a time, so a handler
                        // triggered by CalloutsFontFamily runs before CalloutsFontSize is
                        // announced. All four values were already written by the first switch, so
                        // that handler already reads the new size.
                        OnPropertyChanged("CalloutsFontFamily");
                        OnPropertyChanged("CalloutsFontSize");
                        OnPropertyChanged("CalloutsFontWeight");
                        OnPropertyChanged("CalloutsFontStyle");
                        break;
                    case "DataToolTipGroupTextStyle":
                        // Each group of four is raised in the order family, size, weight and
                        // style, the same order as the writes in the first switch.
                        OnPropertyChanged("DataToolTipGroupTextFontFamily");
                        OnPropertyChanged("DataToolTipGroupTextFontSize");
                        OnPropertyChanged("DataToolTipGroupTextFontWeight");
                        OnPropertyChanged("DataToolTipGroupTextFontStyle");
                        break;
                    case "DataToolTipHeaderTextStyle":
                        OnPropertyChanged("DataToolTipHeaderTextFontFamily");
                        OnPropertyChanged("DataToolTipHeaderTextFontSize");
                        OnPropertyChanged("DataToolTipHeaderTextFontWeight");
                        OnPropertyChanged("DataToolTipHeaderTextFontStyle");
                        break;
                    case "DataToolTipLabelTextStyle":
                        OnPropertyChanged("DataToolTipLabelTextFontFamily");
                        OnPropertyChanged("DataToolTipLabelTextFontSize");
                        OnPropertyChanged("DataToolTipLabelTextFontWeight");
                        OnPropertyChanged("DataToolTipLabelTextFontStyle");
                        break;
                    case "DataToolTipSummaryLabelTextStyle":
                        OnPropertyChanged("DataToolTipSummaryLabelTextFontFamily");
                        OnPropertyChanged("DataToolTipSummaryLabelTextFontSize");
                        OnPropertyChanged("DataToolTipSummaryLabelTextFontWeight");
                        OnPropertyChanged("DataToolTipSummaryLabelTextFontStyle");
                        break;
                    case "DataToolTipSummaryTitleTextStyle":
                        OnPropertyChanged("DataToolTipSummaryTitleTextFontFamily");
                        OnPropertyChanged("DataToolTipSummaryTitleTextFontSize");
                        OnPropertyChanged("DataToolTipSummaryTitleTextFontWeight");
                        OnPropertyChanged("DataToolTipSummaryTitleTextFontStyle");
                        break;
                    case "DataToolTipSummaryUnitsTextStyle":
                        OnPropertyChanged("DataToolTipSummaryUnitsTextFontFamily");
                        OnPropertyChanged("DataToolTipSummaryUnitsTextFontSize");
                        OnPropertyChanged("DataToolTipSummaryUnitsTextFontWeight");
                        OnPropertyChanged("DataToolTipSummaryUnitsTextFontStyle");
                        break;
                    case "DataToolTipSummaryValueTextStyle":
                        OnPropertyChanged("DataToolTipSummaryValueTextFontFamily");
                        OnPropertyChanged("DataToolTipSummaryValueTextFontSize");
                        OnPropertyChanged("DataToolTipSummaryValueTextFontWeight");
                        OnPropertyChanged("DataToolTipSummaryValueTextFontStyle");
                        break;
                    case "DataToolTipTitleTextStyle":
                        // The tooltip title style announces the DataToolTipTitleTextFont names.
                        // The chart's own Title font names are raised separately, in the
                        // pass-through group below, each under its own name.
                        OnPropertyChanged("DataToolTipTitleTextFontFamily");
                        OnPropertyChanged("DataToolTipTitleTextFontSize");
                        OnPropertyChanged("DataToolTipTitleTextFontWeight");
                        OnPropertyChanged("DataToolTipTitleTextFontStyle");
                        break;
                    case "DataToolTipUnitsTextStyle":
                        OnPropertyChanged("DataToolTipUnitsTextFontFamily");
                        OnPropertyChanged("DataToolTipUnitsTextFontSize");
                        OnPropertyChanged("DataToolTipUnitsTextFontWeight");
                        OnPropertyChanged("DataToolTipUnitsTextFontStyle");
                        break;
                    case "DataToolTipValueTextStyle":
                        // DataToolTipValueTextStyle is the last of the eleven style cases. After
                        // it, every remaining label re-raises its own name unchanged.
                        OnPropertyChanged("DataToolTipValueTextFontFamily");
                        OnPropertyChanged("DataToolTipValueTextFontSize");
                        OnPropertyChanged("DataToolTipValueTextFontWeight");
                        OnPropertyChanged("DataToolTipValueTextFontStyle");
                        break;
                    // Every name in this group is re-raised unchanged. The order of the labels has
                    // no effect.
                    case "CalloutsTextColor":
                    // Every name written by the first switch also appears in this switch, either
                    // in this group or as one of the text style cases above. A single-name update
                    // that writes a value therefore always raises a notification as well.
                    case "CalloutsBackground":
                    case "CalloutsUseItemColorForOutline":
                    // Some names in this list are notification-only: GroupDescriptions,
                    // FilterExpressions, HighlightFilterExpressions, SortDescriptions,
                    // SummaryDescriptions, the Initial*Descriptions and *Expressions names,
                    // GroupSortDescriptions, SelectedSeriesItems and FocusedSeriesItems. None of
                    // them has a mirroring case in the first switch. For these names, listeners
                    // are informed but no dependency property value is copied.
                    case "GroupDescriptions":
                    // Worked example: "ActualItemsSource" was written through its key in the first
                    // switch and is re-raised here under the same name. A view bound to
                    // ActualItemsSource refreshes even though it cannot set the property itself.
                    case "ActualItemsSource":
                    // Worked example: "FilterExpressions" passes through the first switch with no
                    // match, writes nothing, and is raised here as it is. A listener that reads
                    // FilterExpressions from the control in response gets whatever that property
                    // returns, not a value copied by this method.
                    case "FilterExpressions":
                    // InvalidateActions is raised here after its value was copied in the first
                    // switch. The notification carries no value, so a listener reads the property
                    // back from the control.
                    case "InvalidateActions":
                    case "MarkerFillOpacity":
                    case "MarkerOutlineMode":
                    case "SelectionBehavior":
                    case "SubtitleAlignment":
                    case "SubtitleFontStyle":
                    case "ValueLinesBrushes":
                    case "CalloutsContentMemberPath":
                    case "DataToolTipExcludedSeries":
                    case "DataToolTipGroupRowMargin":
                    case "DataToolTipIncludedSeries":
                    case "DataToolTipValueRowMargin":
                    case "DataToolTipGroupTextColor":
                    case "DataToolTipLabelTextColor":
                    case "DataToolTipTitleTextColor":
                    case "DataToolTipUnitsTextColor":
                    case "DataToolTipValueTextColor":
                    case "SeriesValueLayerUseLegend":
                    case "VerticalViewScrollbarFill":
                    case "VerticalViewScrollbarMode":
                    case "DataToolTipHeaderRowMargin":
                    case "DataToolTipHeaderTextColor":
                    case "CalloutsAutoLabelPrecision":
                    case "ComputedPlotAreaMarginMode":
                    case "DataToolTipExcludedColumns":
                    case "DataToolTipGroupRowVisible":
                    case "DataToolTipGroupTextMargin":
                    case "DataToolTipIncludedColumns":
                    case "DataToolTipLabelTextMargin":
                    case "DataToolTipPositionOffsetX":
                    case "DataToolTipPositionOffsetY":
                    case "DataToolTipTitleTextMargin":
                    case "DataToolTipUnitsTextMargin":
                    case "DataToolTipValueFormatMode":
                    case "DataToolTipValueRowVisible":
                    case "DataToolTipValueTextMargin":
                    // The expression-list names in this group are raised only when the engine
                    // reports them by name. A full resync raises the empty name instead, which
                    // bound views treat as covering these lists too.
                    case "HighlightFilterExpressions":
                    case "InitialSummaryDescriptions":
                    case "TransitionInEasingFunction":
                    case "VerticalViewScrollbarInset":
                    case "VerticalViewScrollbarWidth":
                    case "DataToolTipSummaryLabelTextColor":
                    case "DataToolTipSummaryTitleTextColor":
                    case "DataToolTipSummaryUnitsTextColor":
                    case "DataToolTipSummaryValueTextColor":
                    case "CalloutStyleUpdatingEventEnabled":
                    case "DataToolTipValueFormatSpecifiers":
                    case "SeriesPlotAreaMarginVerticalMode":
                    case "ActualBrushes":
                    case "InitialFilter":
                    case "InitialGroups":
                    case "MarkerBrushes":
                    case "SelectionMode":
                    case "TitleFontSize":
                    case "TrendLineType":
                    case "ActualHighlightedItemsSource":
                    case "CrosshairsLineVerticalStroke":
                    case "DataToolTipValueFormatString":
                    case "FinalValueAnnotationsVisible":
                    case "HighlightedValuesDisplayMode":
                    case "HorizontalViewScrollbarInset":
                    // InitialGroupSortDescriptions, like the other Initial Descriptions names,
                    // reaches this label without any earlier write. The notification only tells
                    // listeners to re-read the property.
                    case "InitialGroupSortDescriptions":
                    case "UseValueForAutoCalloutLabels":
                    case "VerticalViewScrollbarOutline":
                    case "ActualOutlines":
                    case "MarkerFillMode":
                    case "MarkerMaxCount":
                    case "MarkerOutlines":
                    case "PlotAreaMargin":
                    case "SelectionBrush":
                    case "SubtitleMargin":
                    case "TitleAlignment":
                    case "TitleFontStyle":
                    case "TrendLineTypes":
                    case "AlignsGridLinesToPixels":
                    case "CalloutsLabelMemberPath":
                    case "CalloutsStrokeThickness":
                    case "CrosshairsLineThickness":
                    case "DataToolTipGroupingMode":
                    case "FocusTransitionDuration":
                    case "InitialSortDescriptions":
                    case "IsHorizontalZoomEnabled":
                    case "MarkerAutomaticBehavior":
                    case "TrendLineLayerUseLegend":
                    case "AnimateSeriesWhenAxisRangeChanges":
                    case "DataToolTipDefaultPositionOffsetX":
                    case "DataToolTipDefaultPositionOffsetY":
                    case "DataToolTipHeaderFormatSpecifiers":
                    case "DataToolTipSummaryTitleTextMargin":
                    case "DataToolTipValueFormatUseGrouping":
                    case "HorizontalViewScrollbarMaxOpacity":
                    case "InitialHighlightFilterExpressions":
                    case "SelectionDismissDelayMilliseconds":
                    case "ShouldUseSkeletonStyleForMockData":
                    case "VerticalViewScrollbarCornerRadius":
                    case "AreaFillOpacity":
                    case "CalloutsOutline":
                    case "CalloutsVisible":
                    case "MarkerThickness":
                    case "TitleFontFamily":
                    case "TitleFontWeight":
                    case "TitleForeground":
                    case "TrendLinePeriod":
                    case "AutoCalloutsVisible":
                    case "CalloutsItemsSource":
                    case "CalloutsLeaderBrush":
                    case "CalloutsXMemberPath":
                    case "CalloutsYMemberPath":
                    case "LegendItemBadgeMode":
                    // SummaryDescriptions is notification-only, while InitialSummaries, listed
                    // further down, was also written in the first switch. The two names take
                    // different paths even though both are re-raised here.
                    case "SummaryDescriptions":
                    case "ValueLinesThickness":
                    // SelectedSeriesItems, and FocusedSeriesItems further down, are never read
                    // from the engine in this method. Listeners that react to these names must
                    // fetch the items from the control.
                    case "SelectedSeriesItems":
                    case "SubtitleFontStretch":
                    case "WindowRectMinHeight":
                    case "WindowSizeMinHeight":
                    case "Brushes":
                    case "CalloutCollisionMode":
                    case "CrosshairsSnapToData":
                    case "DataToolTipUnitsText":
                    case "HighlightingBehavior":
                    case "LegendItemBadgeShape":
                    case "LegendItemVisibility":
                    case "TransitionInDuration":
                    case "UnknownValuePlotting":
                    case "CalloutsAllowedPositions":
                    case "InitialFilterExpressions":
                    case "InitialGroupDescriptions":
                    case "TransitionEasingFunction":
                    case "CalloutsDarkTextColor":
                    case "ExcludedProperties":
                    case "IncludedProperties":
                    case "FocusedSeriesItems":
                    case "SubtitleFontFamily":
                    case "SubtitleFontWeight":
                    case "SubtitleForeground":
                    case "TransitionDuration":
                    case "TrendLineThickness":
                    case "WindowRectMinWidth":
                    case "WindowSizeMinWidth":
                    case "CrosshairsDisplayMode":
                    case "DataToolTipBadgeShape":
                    case "DataToolTipHeaderText":
                    case "GroupSortDescriptions":
                    case "IsVerticalZoomEnabled":
                    case "ShouldDisplayMockData":
                    case "TransitionOutDuration":
                    case "CalloutsLightTextColor":
                    case "DataToolTipBadgeMargin":
                    case "DataToolTipSummaryType":
                    case "HighlightedItemsSource":
                    case "InitialHighlightFilter":
                    case "LegendHighlightingMode":
                    case "ShouldPanOnMaximumZoom":
                    case "CalloutsUseAutoContrastingLabelColors":
                    case "CalloutsUseItemColorForFill":
                    case "DataToolTipHeaderFormatDate":
                    case "DataToolTipHeaderFormatTime":
                    case "CrosshairsAnnotationEnabled":
                    case "DataToolTipSummaryUnitsText":
                    case "DataToolTipHeaderRowVisible":
                    case "DataToolTipHeaderTextMargin":
                    case "DataToolTipLabelDisplayMode":
                    case "DataToolTipUnitsDisplayMode":
                    case "DataToolTipSummaryLabelText":
                    case "DataToolTipSummaryRowMargin":
                    case "DataToolTipSummaryTitleText":
                    case "HorizontalViewScrollbarFill":
                    case "HorizontalViewScrollbarMode":
                    case "IsSeriesHighlightingEnabled":
                    case "SelectionTransitionDuration":
                    case "TransitionOutEasingFunction":
                    case "CrosshairsLineHorizontalStroke":
                    case "DataToolTipHeaderFormatCulture":
                    case "FinalValueAnnotationsPrecision":
                    case "FinalValueAnnotationsTextColor":
                    case "HighlightingTransitionDuration":
                    case "HorizontalViewScrollbarOutline":
                    case "CommandCompleted":
                    case "HighlightingMode":
                    case "InitialSummaries":
                    // SortDescriptions is re-raised without a write, while InitialSorts, near the
                    // end of this group, was copied first. Both names reach listeners in the same
                    // way here.
                    case "SortDescriptions":
                    case "SubtitleFontSize":
                    case "TitleFontStretch":
                    case "TrendLineBrushes":
                    case "CrosshairsAnnotationXAxisBackground":
                    case "CrosshairsAnnotationYAxisBackground":
                    case "DataToolTipValueTextUseSeriesColors":
                    case "DataToolTipValueTextWhenMissingData":
                    case "HorizontalViewScrollbarCornerRadius":
                    case "ShouldAvoidAxisAnnotationCollisions":
                    case "CrosshairsAnnotationXAxisPrecision":
                    case "CrosshairsAnnotationXAxisTextColor":
                    case "CrosshairsAnnotationYAxisPrecision":
                    case "CrosshairsAnnotationYAxisTextColor":
                    case "DataToolTipValueFormatAbbreviation":
                    case "DataToolTipValueFormatMaxFractions":
                    case "DataToolTipValueFormatMinFractions":
                    case "SeriesPlotAreaMarginHorizontalMode":
                    case "VerticalViewScrollbarTrackEndInset":
                    case "DataToolTipGroupedPositionModeX":
                    case "DataToolTipGroupedPositionModeY":
                    case "FinalValueAnnotationsBackground":
                    case "HighlightedLegendItemVisibility":
                    case "HorizontalViewScrollbarPosition":
                    case "VerticalViewScrollbarMaxOpacity":
                    case "DataToolTipHeaderFormatString":
                    case "DataToolTipValueFormatCulture":
                    case "FocusDismissDelayMilliseconds":
                    case "HorizontalViewScrollbarHeight":
                    case "VerticalViewScrollbarPosition":
                    case "DataToolTipShouldUpdateWhenSeriesDataChanges":
                    // Read-only names such as DomainType, IsDetached and Viewport are raised here
                    // too. Views bound to them refresh even though the first switch wrote them
                    // through keys rather than SetCurrentValue.
                    case "DomainType":
                    case "FocusBrush":
                    case "GroupSorts":
                    case "IsDetached":
                    case "Resolution":
                    case "ValueLines":
                    case "WindowRect":
                    case "FocusMode":
                    case "Thickness":
                    case "HighlightingDismissDelayMilliseconds":
                    case "HorizontalViewScrollbarTrackEndInset":
                    case "VerticalViewScrollbarStrokeThickness":
                    case "VerticalViewScrollbarTrackStartInset":
                    case "HorizontalViewScrollbarShouldAddAutoTrackInsets":
                    case "HorizontalViewScrollbarStrokeThickness":
                    case "HorizontalViewScrollbarTrackStartInset":
                    case "InitialSorts":
                    case "ToolTipStyle":
                    case "ItemsSource":
                    case "MarkerTypes":
                    case "OutlineMode":
                    case "TitleMargin":
                    case "ToolTipType":
                    case "Legend":
                    case "Outlines":
                    case "Subtitle":
                    case "ToolTips":
                    case "Viewport":
                    case "Title":
                    // VerticalViewScrollbarShouldAddAutoTrackInsets is the last label of the
                    // shared group. Every label from the top of the group down to here falls
                    // through to the single call below.
                    case "VerticalViewScrollbarShouldAddAutoTrackInsets":
                        // The engine's own property name is reused as the control's property name.
                        // This only works for properties whose names are identical on both sides.
                        OnPropertyChanged(propertyName);
                        // After this break the method returns. It has no return value, so a caller
                        // cannot tell whether the name matched anything.
                        break;
                }
            }
        }
    }
}
