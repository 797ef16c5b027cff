using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Infragistics.Controls.Charts
{
	/// <summary>
	/// Contains information related to a display shape and labels for a DataAnnotationLayerBase.
	/// </summary>
	[Infragistics.JAVADontHide]
	[Infragistics.Swift.SwiftWidget()]
    [Infragistics.DontObfuscateAttribute]
	[Infragistics.xam.XamWidget()] 
	[Infragistics.UwpWidget()]
	[Infragistics.WFWidget()]
	public class DataAnnotationItem
	{
		#region Constructor

		/// <summary>
		/// Creates a default instance of the DataAnnotationItem class.
		/// </summary>
		public DataAnnotationItem()
		{
			// NaN marks positions that have not been generated yet, as opposed to a real zero
			// coordinate.
			this.ShapeStartX = double.NaN;
			this.ShapeStartY = double.NaN;
			this.ShapeCenterX = double.NaN;
			this.ShapeCenterY = double.NaN;
			this.ShapeEndX = double.NaN;
			this.ShapeEndY = double.NaN;
			this.ShapeThickness = double.NaN;
			// Shapes are closed by default; only the shape layer that builds this item decides
			// otherwise.
			this.IsShapeClosed = true;
			this.LabelPoints = new List<DataAnnotationInfo>();
			this.ShapePoints = new List<DataAnnotationInfo>();
			this.DataIndex = 0;
		}
		#endregion // Constructor

		#region Properties
		/// <summary>
		/// Gets the index of the DataItem this label is based on
		/// </summary>
		public int DataIndex { get; internal set; }


		/// <summary>
		/// Gets or sets the label for the start point of the strip in the X direction
		/// </summary>
		public string StartLabelX { get; set; }
		/// <summary>
		/// Gets or sets the label for the start point of the strip in the Y direction
		/// </summary>
		public string StartLabelY { get; set; }

		/// <summary>
		/// Gets or sets the label for the end point of the strip in the X direction
		/// </summary>
		public string EndLabelX { get; set; }
		/// <summary>
		/// Gets or sets the label for the end point of the strip in the Y direction
		/// </summary>
		public string EndLabelY { get; set; }

		/// <summary>
		/// Gets or sets the label for the center point of the strip in the Y direction
		/// </summary>
		public string CenterLabelY { get; set; }
		/// <summary>
		/// Gets or sets the label for the center point of the strip in the X direction
		/// </summary>
		public string CenterLabelX { get; set; }


		/// <summary>
		/// Gets or sets the start point of the strip in the X direction
		/// </summary>
		public double ShapeStartX { get; internal set; }
		/// <summary>
		/// Gets or sets the start point of the strip in the Y direction
		/// </summary>
		public double ShapeStartY { get; internal set; }

		/// <summary>
		/// Gets or sets the end point of the strip in the X direction
		/// </summary>
		public double ShapeEndX { get; internal set; }
		/// <summary>
		/// Gets or sets the end point of the strip in the Y direction
		/// </summary>
		public double ShapeEndY { get; internal set; }

		/// <summary>
		/// Gets or sets the center point of the strip in the X direction
		/// </summary>
		public double ShapeCenterX { get; internal set; }
		/// <summary>
		/// Gets or sets the center point of the strip in the Y direction
		/// </summary>
		public double ShapeCenterY { get; internal set; }

		/// <summary>
		/// These points are rebuilt from the component values on every read, so changes to the X
		/// and Y values show up at once.
		/// </summary>
		internal System.Windows.Point ShapeCenter { get { return new Point(this.ShapeCenterX, this.ShapeCenterY); } }
		internal System.Windows.Point ShapeStart { get { return new Point(this.ShapeStartX, this.ShapeStartY); } }
		internal System.Windows.Point ShapeEnd { get { return new Point(this.ShapeEndX, this.ShapeEndY); } }

		/// <summary>
		/// Gets or sets the brush used to draw the strip annotation
		/// </summary>
		public Brush ShapeBrush { get; set; }
		/// <summary>
		/// Gets or sets the brush used to draw the outline of the strip annotation
		/// </summary>
		public Brush ShapeOutline { get; set; }

		/// <summary>
		/// Gets or sets the width of the shape used to draw DataAnnotationItem.
		/// </summary>
		public double ShapeThickness { get; set; }

		/// <summary>
		/// Gets or sets a boolean value indicating whether the shape created by the DataAnnotationItem should be closed in the generation of the Path data.
		/// </summary>
		internal bool IsShapeClosed { get; set; }

		/// <summary>
		/// Gets or sets the points at which labels are shown.
		/// </summary>
		internal List<DataAnnotationInfo> LabelPoints { get; set; }
		/// <summary>
		/// Gets or sets the points of the shape.
		/// </summary>
		internal List<DataAnnotationInfo> ShapePoints { get; set; }

		/// <summary>
		/// Gets or sets the top value of the shape bounds.
		/// </summary>
		internal double ShapeBoundsT { get; set; }
		/// <summary>
		/// Gets or sets the left value of the bounding area of the shape points.
		/// </summary>
		internal double ShapeBoundsL { get; set; }
		/// <summary>
		/// Gets or sets the right value of the shape bounds.
		/// </summary>
		internal double ShapeBoundsR { get; set; }
		/// <summary>
		/// Gets or sets the bottom value of the shape bounds.
		/// </summary>
		internal double ShapeBoundsB { get; set; }
		/// <summary>
		/// Gets the width of the shape bounds.
		/// </summary>
		internal double ShapeBoundsW { get { return this.ShapeBoundsR - this.ShapeBoundsL; } }
		/// <summary>
		/// Gets the height of the bounding area of the shape points.
		/// </summary>
		internal double ShapeBoundsH { get { return this.ShapeBoundsB - this.ShapeBoundsT; } }
		/// <summary>
		/// Gets the bounding area of the shape points.
		/// </summary>
		internal Rect ShapeBounds { get { return new Rect(this.ShapeBoundsL, this.ShapeBoundsT, this.ShapeBoundsW, this.ShapeBoundsH); } }
		#endregion // Properties
	}
}
