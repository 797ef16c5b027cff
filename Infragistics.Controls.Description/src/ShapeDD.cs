using System.Windows;
using System.ComponentModel;


namespace Infragistics.Controls.Description
{
    /// <summary>
    /// Class defining shape properties for an annotation
    /// </summary>
    public class SizeDescription
    {
        /// <summary>
        /// Gets or sets the width of the annotation
        /// </summary>
        [System.Runtime.CompilerServices.ClientNameAttribute("width")]
        [System.Runtime.CompilerServices.NativeProperty]
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the annotation
        /// </summary>
        [System.Runtime.CompilerServices.ClientNameAttribute("height")]
        [System.Runtime.CompilerServices.NativeProperty]
        public double Height { get; set; }
    }

    /// <summary>
    /// Class defining shape properties for an annotation
    /// </summary>
    public class RectDescription
    {
        /// <summary>
        /// Gets or sets the left value of the annotation
        /// </summary>
        [System.Runtime.CompilerServices.ClientNameAttribute("left")]
        [System.Runtime.CompilerServices.NativeProperty]
        public double Left { get; set; }

        /// <summary>
        /// Gets or sets the top of the annotation
        /// </summary>
        [System.Runtime.CompilerServices.ClientNameAttribute("top")]
        [System.Runtime.CompilerServices.NativeProperty]
        public double Top { get; set; }

        /// <summary>
        /// Gets or sets the width value of the annotation
        /// </summary>
        [System.Runtime.CompilerServices.ClientNameAttribute("width")]
        [System.Runtime.CompilerServices.NativeProperty]
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the height value of the annotation
        /// </summary>
        [System.Runtime.CompilerServices.ClientNameAttribute("height")]
        [System.Runtime.CompilerServices.NativeProperty]
        public double Height { get; set; }
    }

    /// <summary>
    /// Class defining shape properties for an annotation
    /// </summary>
    public class PointDescription
    {
        /// <summary>
        /// Gets or sets the left value of the annotation
        /// </summary>
        [System.Runtime.CompilerServices.ClientNameAttribute("x")]
        [System.Runtime.CompilerServices.NativeProperty]
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the top value of the annotation
        /// </summary>
        [System.Runtime.CompilerServices.ClientNameAttribute("y")]
        [System.Runtime.CompilerServices.NativeProperty]
        public double Y { get; set; }
    }
}
