/*
 * Button whose default style key is its own type, so a theme style keyed to NavigationButton
 * applies. Direction is a dependency property that defaults to Left and is available to styles and
 * bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selnerix.TouchControls
{
    public class NavigationButton : Button
    {
        public NavigationButton()
        {
            DefaultStyleKey = typeof(NavigationButton);
        }

        public NavigationButtonDirection Direction
        {
            get { return (NavigationButtonDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register(nameof(Direction), typeof(NavigationButtonDirection), typeof(NavigationButton), new PropertyMetadata(NavigationButtonDirection.Left));

    }
}
