using Infragistics.Controls.Charts;
using Infragistics.Controls.Charts.Util;
using Infragistics.Shared;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Controls.Charts
{
	/// <summary>
	/// Abstract base class for all data annotation layers that show a range of values.
	/// </summary>
	public abstract class DataAnnotationRangeLayer : DataAnnotationShapeLayer
	{
		#region Dependency Properties

		#region StartLabelTextColor

		/// <summary>
		/// This name is used three times: in the registration, in the change callback, and as a
		/// case label in PropertyUpdatedOverride. It must match the CLR property name
		/// StartLabelTextColor, or WPF bindings and XAML that use the property name will not find
		/// the dependency property.
		/// </summary>
		internal const string StartLabelTextColorPropertyName = "StartLabelTextColor";
		
		/// <summary>
		/// Identifies the <see cref="StartLabelTextColor"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty StartLabelTextColorProperty =
			DependencyProperty.Register(StartLabelTextColorPropertyName,
										typeof(Brush),
										typeof(DataAnnotationRangeLayer),
										new PropertyMetadata(null,
															 delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
															 {
																 ((DataAnnotationRangeLayer)sender).RaisePropertyChanged(
																	 StartLabelTextColorPropertyName, e.OldValue, e.NewValue);
															 }));

		/// <summary>
		/// Returns or sets the text color for the start label.
		/// </summary>
		/// <remarks>
		/// There are three types of labels shown for range annotations - one for the start, one for the end, and one for the center/middle. This color impacts the color used for the start label.
		/// </remarks>
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBorderColor"/> 

		public Brush StartLabelTextColor
		{
			get
			{
				// The cast holds because the property is registered with type Brush. The default
				// is null, so a label that has not been styled returns null here.
				return (Brush)this.GetValue(StartLabelTextColorProperty);
			}
			set
			{
				// The wrapper only calls SetValue. Bindings, styles and animations bypass it, so
				// any logic added here would not run for them; put side effects in the metadata
				// callback instead.
				this.SetValue(StartLabelTextColorProperty, value);
			}
		}
		#endregion // StartLabelTextColor

		#region StartLabelBackground

		/// <summary>
		/// The registration, the callback and the switch case all use this one value. If it no
		/// longer matches the property name StartLabelBackground, bindings break and changes stop
		/// redrawing the annotation.
		/// </summary>
		internal const string StartLabelBackgroundPropertyName = "StartLabelBackground";

		/// <summary>
		/// Identifies the <see cref="StartLabelBackground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty StartLabelBackgroundProperty =
			DependencyProperty.Register(StartLabelBackgroundPropertyName,
										typeof(Brush),
										typeof(DataAnnotationRangeLayer),
										new PropertyMetadata(null,
															 delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
															 {
																 ((DataAnnotationRangeLayer)sender).RaisePropertyChanged(
																	 StartLabelBackgroundPropertyName, e.OldValue, e.NewValue);
															 }));

		/// <summary>
		/// Returns or sets the background for the start label.
		/// </summary>
		/// <remarks>
		/// There are three types of labels shown for range annotations - one for the start, one for the end, and one for the center/middle. This color impacts the color used for the start label.
		/// </remarks>
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBorderColor"/> 

		public Brush StartLabelBackground
		{
			get
			{
				// The default is null, so this returns null until a background is set.
				return (Brush)this.GetValue(StartLabelBackgroundProperty);
			}
			set
			{
				// Keep this as a plain SetValue. The change callback, not this setter, raises the
				// notification.
				this.SetValue(StartLabelBackgroundProperty, value);
			}
		}
		#endregion // StartLabelBackground

		#region StartLabelBorderColor

		/// <summary>
		/// This must match the CLR property name StartLabelBorderColor. The switch in
		/// PropertyUpdatedOverride keys on this same const to redraw.
		/// </summary>
		internal const string StartLabelBorderColorPropertyName = "StartLabelBorderColor";

		/// <summary>
		/// Identifies the <see cref="StartLabelBorderColor"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty StartLabelBorderColorProperty =
			DependencyProperty.Register(StartLabelBorderColorPropertyName,
										typeof(Brush),
										typeof(DataAnnotationRangeLayer),
										new PropertyMetadata(null,
															 delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
															 {
																 ((DataAnnotationRangeLayer)sender).RaisePropertyChanged(
																	 StartLabelBorderColorPropertyName, e.OldValue, e.NewValue);
															 }));

		/// <summary>
		/// Returns or sets the border color for the start label.
		/// </summary>
		/// <remarks>
		/// There are three types of labels shown for range annotations - one for the start, one for the end, and one for the center/middle. This color impacts the color used for the start label.
		/// </remarks>
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBorderColor"/> 

		public Brush StartLabelBorderColor
		{
			get
			{
				// This returns null when no border brush has been assigned.
				return (Brush)this.GetValue(StartLabelBorderColorProperty);
			}
			set
			{
				// Extra work placed in this setter would be skipped when the value comes from a
				// binding.
				this.SetValue(StartLabelBorderColorProperty, value);
			}
		}
		#endregion // StartLabelBorderColor

		#region EndLabelTextColor

		/// <summary>
		/// This must match the CLR property name EndLabelTextColor. Its case in
		/// PropertyUpdatedOverride depends on this exact string.
		/// </summary>
		internal const string EndLabelTextColorPropertyName = "EndLabelTextColor";

		/// <summary>
		/// Identifies the <see cref="EndLabelTextColor"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty EndLabelTextColorProperty =
			DependencyProperty.Register(EndLabelTextColorPropertyName,
										typeof(Brush),
										typeof(DataAnnotationRangeLayer),
										new PropertyMetadata(null,
															 delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
															 {
																 ((DataAnnotationRangeLayer)sender).RaisePropertyChanged(
																	 EndLabelTextColorPropertyName, e.OldValue, e.NewValue);
															 }));

		/// <summary>
		/// Returns or sets the text color for the end label.
		/// </summary>
		/// <remarks>
		/// There are three types of labels shown for range annotations - one for the start, one for the end, and one for the center/middle. This color impacts the color used for the end label.
		/// </remarks>
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBorderColor"/> 

		public Brush EndLabelTextColor
		{
			get
			{
				// The default is null; the cast is valid because the registered type is Brush.
				return (Brush)this.GetValue(EndLabelTextColorProperty);
			}
			set
			{
				// Only the metadata callback reacts to changes. This setter does nothing beyond
				// SetValue.
				this.SetValue(EndLabelTextColorProperty, value);
			}
		}
		#endregion // EndLabelTextColor

		#region EndLabelBackground

		/// <summary>
		/// This must match the CLR property name EndLabelBackground. The change callback reports
		/// this string, and the switch matches on it.
		/// </summary>
		internal const string EndLabelBackgroundPropertyName = "EndLabelBackground";

		/// <summary>
		/// Identifies the <see cref="EndLabelBackground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty EndLabelBackgroundProperty =
			DependencyProperty.Register(EndLabelBackgroundPropertyName,
										typeof(Brush),
										typeof(DataAnnotationRangeLayer),
										new PropertyMetadata(null,
															 delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
															 {
																 ((DataAnnotationRangeLayer)sender).RaisePropertyChanged(
																	 EndLabelBackgroundPropertyName, e.OldValue, e.NewValue);
															 }));

		/// <summary>
		/// Returns or sets the background for the end label.
		/// </summary>
		/// <remarks>
		/// There are three types of labels shown for range annotations - one for the start, one for the end, and one for the center/middle. This color impacts the color used for the end label.
		/// </remarks>
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBorderColor"/> 

		public Brush EndLabelBackground
		{
			get
			{
				// This returns null until a background for the end label is set.
				return (Brush)this.GetValue(EndLabelBackgroundProperty);
			}
			set
			{
				// Setting null clears the brush to its default, and it still raises a change.
				this.SetValue(EndLabelBackgroundProperty, value);
			}
		}
		#endregion // EndLabelBackground

		#region EndLabelBorderColor

		/// <summary>
		/// This must match the CLR property name EndLabelBorderColor. It is the key the redraw
		/// switch uses.
		/// </summary>
		internal const string EndLabelBorderColorPropertyName = "EndLabelBorderColor";

		/// <summary>
		/// Identifies the <see cref="EndLabelBorderColor"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty EndLabelBorderColorProperty =
			DependencyProperty.Register(EndLabelBorderColorPropertyName,
										typeof(Brush),
										typeof(DataAnnotationRangeLayer),
										new PropertyMetadata(null,
															 delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
															 {
																 ((DataAnnotationRangeLayer)sender).RaisePropertyChanged(
																	 EndLabelBorderColorPropertyName, e.OldValue, e.NewValue);
															 }));

		/// <summary>
		/// Returns or sets the border color for the end label.
		/// </summary>
		/// <remarks>
		/// There are three types of labels shown for range annotations - one for the start, one for the end, and one for the center/middle. This color impacts the color used for the end label.
		/// </remarks>
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBorderColor"/> 

		public Brush EndLabelBorderColor
		{
			get
			{
				// This returns null when no end border brush has been set.
				return (Brush)this.GetValue(EndLabelBorderColorProperty);
			}
			set
			{
				// Changes arrive through the registered callback whether they are set here or by a
				// binding.
				this.SetValue(EndLabelBorderColorProperty, value);
			}
		}
		#endregion // EndLabelBorderColor

		#region CenterLabelTextColor

		/// <summary>
		/// This must match the CLR property name CenterLabelTextColor. The callback and the switch
		/// both use this const, so a change in one place reaches the other.
		/// </summary>
		internal const string CenterLabelTextColorPropertyName = "CenterLabelTextColor";

		/// <summary>
		/// Identifies the <see cref="CenterLabelTextColor"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CenterLabelTextColorProperty =
			DependencyProperty.Register(CenterLabelTextColorPropertyName,
										typeof(Brush),
										typeof(DataAnnotationRangeLayer),
										new PropertyMetadata(null,
															 delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
															 {
																 ((DataAnnotationRangeLayer)sender).RaisePropertyChanged(
																	 CenterLabelTextColorPropertyName, e.OldValue, e.NewValue);
															 }));

		/// <summary>
		/// Returns or sets the color of the text for the center label.
		/// </summary>
		/// <remarks>
		/// There are three types of labels shown for range annotations - one for the start, one for the end, and one for the center/middle. This color impacts the color used for the center label.
		/// </remarks>
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBorderColor"/> 

		public Brush CenterLabelTextColor
		{
			get
			{
				// The default is null for the center label text.
				return (Brush)this.GetValue(CenterLabelTextColorProperty);
			}
			set
			{
				// Keep side effects out of this setter; the callback covers every way the value
				// can be set.
				this.SetValue(CenterLabelTextColorProperty, value);
			}
		}
		#endregion // CenterLabelTextColor

		#region CenterLabelBackground

		/// <summary>
		/// This must match the CLR property name CenterLabelBackground. It is passed to
		/// RaisePropertyChanged and is matched in PropertyUpdatedOverride.
		/// </summary>
		internal const string CenterLabelBackgroundPropertyName = "CenterLabelBackground";

		/// <summary>
		/// Identifies the <see cref="CenterLabelBackground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CenterLabelBackgroundProperty =
			DependencyProperty.Register(CenterLabelBackgroundPropertyName,
										typeof(Brush),
										typeof(DataAnnotationRangeLayer),
										new PropertyMetadata(null,
															 delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
															 {
																 ((DataAnnotationRangeLayer)sender).RaisePropertyChanged(
																	 CenterLabelBackgroundPropertyName, e.OldValue, e.NewValue);
															 }));

		/// <summary>
		/// Returns or sets the background for the center label.
		/// </summary>
		/// <remarks>
		/// There are three types of labels shown for range annotations - one for the start, one for the end, and one for the center/middle. This color impacts the color used for the center label.
		/// </remarks>
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBorderColor"/> 

		public Brush CenterLabelBackground
		{
			get
			{
				// This returns null until a center background is given.
				return (Brush)this.GetValue(CenterLabelBackgroundProperty);
			}
			set
			{
				// Only SetValue belongs here, so that bindings and direct sets behave the same.
				this.SetValue(CenterLabelBackgroundProperty, value);
			}
		}
		#endregion // CenterLabelBackground

		#region CenterLabelBorderColor

		/// <summary>
		/// This must match the CLR property name CenterLabelBorderColor. It is the last of the nine
		/// names that the redraw switch handles.
		/// </summary>
		internal const string CenterLabelBorderColorPropertyName = "CenterLabelBorderColor";

		/// <summary>
		/// Identifies the <see cref="CenterLabelBorderColor"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CenterLabelBorderColorProperty =
			DependencyProperty.Register(CenterLabelBorderColorPropertyName,
										typeof(Brush),
										typeof(DataAnnotationRangeLayer),
										new PropertyMetadata(null,
															 delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
															 {
																 ((DataAnnotationRangeLayer)sender).RaisePropertyChanged(
																	 CenterLabelBorderColorPropertyName, e.OldValue, e.NewValue);
															 }));

		/// <summary>
		/// Returns or sets the border color for the center label.
		/// </summary>
		/// <remarks>
		/// There are three types of labels shown for range annotations - one for the start, one for the end, and one for the center/middle. This color impacts the color used for the center label.
		/// </remarks>
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.StartLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBackground"/> 
		/// <seealso cref="DataAnnotationRangeLayer.EndLabelBorderColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelTextColor"/> 
		/// <seealso cref="DataAnnotationRangeLayer.CenterLabelBackground"/> 

		public Brush CenterLabelBorderColor
		{
			get
			{
				// This returns null when no center border brush has been set.
				return (Brush)this.GetValue(CenterLabelBorderColorProperty);
			}
			set
			{
				// The registered callback forwards this change under
				// CenterLabelBorderColorPropertyName.
				this.SetValue(CenterLabelBorderColorProperty, value);
			}
		}
		#endregion // CenterLabelBorderColor
		#endregion //Dependency Properties

		#region Base class overrides

		#region PropertyUpdatedOverride

		/// <summary>
		/// Invoked after a property has been set.
		/// </summary>
		/// <param name="sender">Object whose property changed</param>
		/// <param name="propertyName">Name of the property</param>
		/// <param name="oldValue">Previous value of the property</param>
		/// <param name="newValue">New value of the property</param>
		///<seealso cref="DataAnnotationRangeLayer.StartLabelTextColor"/>
		///<seealso cref="DataAnnotationRangeLayer.StartLabelBackground"/>
		///<seealso cref="DataAnnotationRangeLayer.StartLabelBorderColor"/>
		///<seealso cref="DataAnnotationRangeLayer.EndLabelTextColor"/>
		///<seealso cref="DataAnnotationRangeLayer.EndLabelBackground"/>
		///<seealso cref="DataAnnotationRangeLayer.EndLabelBorderColor"/>
		///<seealso cref="DataAnnotationRangeLayer.CenterLabelTextColor"/>
		///<seealso cref="DataAnnotationRangeLayer.CenterLabelBackground"/>
		///<seealso cref="DataAnnotationRangeLayer.CenterLabelBorderColor"/>
		protected override void PropertyUpdatedOverride(object sender, string propertyName, object oldValue, object newValue)
		{
			// The base class gets the change first so its own properties keep working. Only after
			// that does this layer look for its nine label names. Every name the switch does not
			// list falls through without effect here.
			base.PropertyUpdatedOverride(sender, propertyName, oldValue, newValue);

			// The switch matches on the same const strings that the registrations pass to
			// DependencyProperty.Register and to RaisePropertyChanged. Renaming a property means
			// changing its const, and the const is what keeps the registration, the change
			// notification and this case in step.
			switch (propertyName)
			{
				case StartLabelBackgroundPropertyName:
				case StartLabelTextColorPropertyName:
				case StartLabelBorderColorPropertyName:
					// Start, end and center changes all end in the same call. They sit in three
					// groups only to keep each label's three options together, so adding a new
					// label option needs just one more case in whichever group fits.
					this.DirtyAnnotation();
					break;

				case EndLabelBorderColorPropertyName:
				case EndLabelBackgroundPropertyName:
				case EndLabelTextColorPropertyName:
					// This redraws the annotation after any of the three end label options
					// changes.
					this.DirtyAnnotation();
					break;
				case CenterLabelTextColorPropertyName:
				case CenterLabelBackgroundPropertyName:
				case CenterLabelBorderColorPropertyName:
					// This redraws the annotation after any of the three center label options
					// changes.
					this.DirtyAnnotation();
					break;
			}
		}
		#endregion //PropertyUpdatedOverride

		#endregion //Base class overrides
	}
}
