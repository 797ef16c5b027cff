/*
 * On the first call, reflection over the public static properties of System.Windows.Media.Colors
 * builds an array of (name, color) pairs. Every later call returns that same cached array, so a
 * change one caller makes to it is seen by all others.
 */
namespace PLMPerformanceAnalytics.ValueConverters
{
    using System.Linq;
    using System.Windows.Media;

    public static class ColorExtensions
    {
        private static (string Name, Color Value)[] colorsWithNames = null;

        public static (string Name, Color Value)[] GetAllNamedColors()
        {
            if (colorsWithNames != null)
            {
                return colorsWithNames;
            }

            colorsWithNames = typeof(Colors).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .Select(prop => (prop.Name, (Color)prop.GetValue(null))).ToArray();

            return colorsWithNames;
        }
    }
}
