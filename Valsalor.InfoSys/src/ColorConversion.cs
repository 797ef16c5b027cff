/*
 * Converts colors between System.Drawing and WPF media types: a Drawing color becomes a new solid
 * WPF brush, and a WPF brush maps back to a single Drawing color. The Color overload copies the
 * alpha, red, green and blue channels unchanged.
 */
using System.Drawing;
using System.Linq;

namespace Valsalor.InfoSys
{

    /// <summary>Color conversion functions specific to WPF (because Drawing library Color object != Windows.Media.Color object)</summary>
    public static class ColorConversion
    {

        public static System.Windows.Media.Brush ToWpfBrush( System.Drawing.Color drawingColor )
        {
            var wpfColor = System.Windows.Media.Color.FromArgb( drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B );
            return new System.Windows.Media.SolidColorBrush( wpfColor );
        }

        public static System.Drawing.Color ToDrawingColor( System.Windows.Media.Brush brush )
        {
            if ( brush is System.Windows.Media.SolidColorBrush solidBrush )
            {
                return ToDrawingColor( solidBrush.Color );
            }
            else if ( brush is System.Windows.Media.GradientBrush gradBrush )
            {
                // A gradient brush is reduced to the color of its first stop. A gradient with no
                // stops, or any other brush type, falls through to Transparent.
                if ( gradBrush.GradientStops.Any() )
                {
                    return ToDrawingColor( gradBrush.GradientStops.First().Color );
                }
            }

            return System.Drawing.Color.Transparent;
        }

        public static System.Drawing.Color ToDrawingColor( System.Windows.Media.Color wpfColor )
        {
            return System.Drawing.Color.FromArgb( wpfColor.A, wpfColor.R, wpfColor.G, wpfColor.B );
        }
    }
}
