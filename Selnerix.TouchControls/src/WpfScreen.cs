/*
 * Gives rectangles of screen space in integer coordinates: the working area of the monitor holding
 * a point or the mouse cursor, or one rectangle spanning all monitors. The static factories build
 * every instance through the two private constructors.
 */
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using WF = System.Windows.Forms;

namespace Selnerix.TouchControls
{
    public class WpfScreen
    {
        public System.Windows.Int32Rect Rect { get; }

        /// <summary>
        /// Takes the working area, which leaves out areas such as docked taskbars, unlike the full
        /// bounds used for all screens.
        /// </summary>
        private WpfScreen(Screen screen)
        {
            var position = screen.WorkingArea.Location;
            var size = screen.WorkingArea.Size;

            Rect = new Int32Rect(position.X, position.Y, size.Width, size.Height);
        }

        private WpfScreen(Int32Rect rect)
        {
            this.Rect = rect;
        }

        public static WpfScreen FromCoordinate(int x, int y)
        {
            return GetScreenFrom(new System.Drawing.Point(x, y));
        }

        public static WpfScreen FromMousePosition()
        {
            return GetScreenFrom(GetMousePosition());
        }

        public static WpfScreen FromVirtualBoundaryOfAllScreens()
        {
            var screens = Screen.AllScreens;

            // Spans the outer edges of all monitors, e.g. (0,0,1920,1080) plus (-1280,0,1280,1024)
            // gives left -1280, top 0, width 3200, height 1080.
            var rectangle = new Int32Rect(screens.Min(x => x.Bounds.Left), screens.Min(x => x.Bounds.Top), screens.Max(x => x.Bounds.Right) - screens.Min(x => x.Bounds.Left), screens.Max(x => x.Bounds.Bottom) - screens.Min(x => x.Bounds.Top));

            return new WpfScreen(rectangle);
        }

        private static WpfScreen GetScreenFrom(System.Drawing.Point point)
        {
            var screen = Screen.FromPoint(point);

            return new WpfScreen(screen);
        }

        private static System.Drawing.Point GetMousePosition()
        {
            // Cursor position in screen coordinates, matching what Screen.FromPoint expects.
            var position = System.Windows.Forms.Control.MousePosition;

            return new System.Drawing.Point(position.X, position.Y);
        }
    }
}
