using System.Windows;
using System.Windows.Controls;

namespace JFPropertyEditor.Wpf
{
    /// <summary>
    /// Using SetBinding on a <see cref="BreakIsEnabledInheritance"/> instance will set the IsEnabled value (and not the Value) and break the inheritance
    /// </summary>
    /// <remarks>
    /// Nice hack for handling the "InheritanceBehavior.OnceUnloaded" Option,
    ///     but there are Problems if some Stuff is done before the initial Loading.
    ///     - e.g. if you do a SetBinding on a Control, then the IsEnabled Value gets set (e.g. "Auto" in VisualStudio)
    ///     - example from Problem: VS "Resource" Editor starts not-editable
    /// </remarks>
    public class BreakIsEnabledInheritance : ContentControl
    {
        /// <summary>
        /// The static constructor runs once per type, before any instance exists, so the metadata
        /// override below applies to every instance.
        /// </summary>
        static BreakIsEnabledInheritance()
        {
            // The empty change callback and the pass-through coerce callback keep the default
            // true. The value is set on this element itself and no longer taken from the parent.
            UIElement.IsEnabledProperty.OverrideMetadata(typeof(BreakIsEnabledInheritance), new UIPropertyMetadata(true, (_, __) => { return; }, (_, x) => x)); // Default(true)
        }
    }
}
