// Stand-in for Infragistics' ribbon (Infragistics.Windows.Ribbon) built on the plain WPF controls: the ribbon is a
// tab control of RibbonTabItems that raises RibbonTabItemSelected, groups are headered item lists, and the tools
// are buttons, toggle buttons and radio buttons that show their Caption. The ribbon window is a plain Window.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using Infragistics.Windows.Ribbon.Events;

namespace Infragistics.Windows.Ribbon;

public class XamRibbonWindow : Window
{
}

/// <summary>
/// Holds the ribbon window's content.
/// </summary>
public class RibbonWindowContentHost : ContentControl
{
}

public class XamRibbon : TabControl
{
    public static readonly DependencyProperty ApplicationMenuProperty = DependencyProperty.Register(
        nameof(ApplicationMenu), typeof(ApplicationMenu2010), typeof(XamRibbon));

    public static readonly DependencyProperty AutomaticallyOptimizeForTouchProperty = DependencyProperty.Register(
        nameof(AutomaticallyOptimizeForTouch), typeof(bool), typeof(XamRibbon), new PropertyMetadata(true));

    public ApplicationMenu2010 ApplicationMenu
    {
        get => (ApplicationMenu2010)GetValue(ApplicationMenuProperty);
        set => SetValue(ApplicationMenuProperty, value);
    }

    public bool AutomaticallyOptimizeForTouch
    {
        get => (bool)GetValue(AutomaticallyOptimizeForTouchProperty);
        set => SetValue(AutomaticallyOptimizeForTouchProperty, value);
    }

    /// <summary>
    /// Raised when another tab becomes the selected one.
    /// </summary>
    public event EventHandler<RibbonTabItemSelectedEventArgs> RibbonTabItemSelected;

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        var newTab = e.AddedItems.OfType<RibbonTabItem>().FirstOrDefault();
        if (newTab != null)
        {
            RibbonTabItemSelected?.Invoke(this, new RibbonTabItemSelectedEventArgs(newTab));
        }
    }
}

/// <summary>
/// A tab whose content is its ribbon groups, side by side.
/// </summary>
[ContentProperty(nameof(RibbonGroups))]
public class RibbonTabItem : TabItem
{
    private readonly ItemsControl groupsHost = new()
    {
        ItemsPanel = new ItemsPanelTemplate(CreateHorizontalPanel())
    };

    public RibbonTabItem()
    {
        Content = groupsHost;
    }

    public ItemCollection RibbonGroups => groupsHost.Items;

    private static FrameworkElementFactory CreateHorizontalPanel()
    {
        var panel = new FrameworkElementFactory(typeof(StackPanel));
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        return panel;
    }
}

public class RibbonGroup : HeaderedItemsControl
{
    public static readonly DependencyProperty IsLauncherVisibleProperty = DependencyProperty.Register(
        nameof(IsLauncherVisible), typeof(bool), typeof(RibbonGroup));

    public bool IsLauncherVisible
    {
        get => (bool)GetValue(IsLauncherVisibleProperty);
        set => SetValue(IsLauncherVisibleProperty, value);
    }
}

/// <summary>
/// A button tool; its Caption becomes its content unless content was set otherwise.
/// </summary>
public class ButtonTool : Button
{
    public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
        nameof(Caption), typeof(string), typeof(ButtonTool), new PropertyMetadata(null, OnCaptionChanged));

    public static readonly DependencyProperty SmallImageProperty = DependencyProperty.Register(
        nameof(SmallImage), typeof(ImageSource), typeof(ButtonTool));

    public string Caption
    {
        get => (string)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    public ImageSource SmallImage
    {
        get => (ImageSource)GetValue(SmallImageProperty);
        set => SetValue(SmallImageProperty, value);
    }

    private static void OnCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ContentControl control && (control.Content == null || Equals(control.Content, e.OldValue)))
        {
            control.Content = e.NewValue;
        }
    }
}

public class ToggleButtonTool : ToggleButton
{
    public static readonly DependencyProperty CaptionProperty = ButtonTool.CaptionProperty.AddOwner(typeof(ToggleButtonTool));
    public static readonly DependencyProperty SmallImageProperty = ButtonTool.SmallImageProperty.AddOwner(typeof(ToggleButtonTool));

    public string Caption
    {
        get => (string)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    public ImageSource SmallImage
    {
        get => (ImageSource)GetValue(SmallImageProperty);
        set => SetValue(SmallImageProperty, value);
    }
}

public class RadioButtonTool : RadioButton
{
    public static readonly DependencyProperty CaptionProperty = ButtonTool.CaptionProperty.AddOwner(typeof(RadioButtonTool));
    public static readonly DependencyProperty SmallImageProperty = ButtonTool.SmallImageProperty.AddOwner(typeof(RadioButtonTool));
    public static readonly DependencyProperty LargeImageProperty = DependencyProperty.Register(
        nameof(LargeImage), typeof(ImageSource), typeof(RadioButtonTool));

    public string Caption
    {
        get => (string)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    public ImageSource SmallImage
    {
        get => (ImageSource)GetValue(SmallImageProperty);
        set => SetValue(SmallImageProperty, value);
    }

    public ImageSource LargeImage
    {
        get => (ImageSource)GetValue(LargeImageProperty);
        set => SetValue(LargeImageProperty, value);
    }
}
