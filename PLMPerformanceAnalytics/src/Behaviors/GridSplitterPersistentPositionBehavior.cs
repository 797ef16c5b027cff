// ReSharper disable once CheckNamespace

using Catel.Windows.Interactivity;
using Nito.AsyncEx.Synchronous;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Data.Repositories;
using Valsalor.Library.Extensions.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PLMPerformanceAnalytics.Behaviors;

/// <summary>
/// Persists a grid splitter's panel size per machine, user and splitter name. It also toggles the
/// affected row or column closed and open when the splitter is clicked without moving the mouse. On
/// attach, the stored state is loaded and applied; after a drag, the current size is saved; after a
/// click, the panel is hidden or restored to its last open size and that state is saved.
/// CurrentGridSplitterPanelStoredSize carries the state between these handlers.
/// </summary>
public class GridSplitterPersistentPositionBehavior : BehaviorBase<GridSplitter>
{
    /// <summary>
    /// This must be a ColumnDefinition or a RowDefinition. Any other value reads as 0 and ignores
    /// writes.
    /// </summary>
    public static readonly DependencyProperty AffectedRowOrColumnDefinitionProperty = DependencyProperty.Register("AffectedRowOrColumnDefinition",
        typeof(DefinitionBase), typeof(GridSplitterPersistentPositionBehavior), new PropertyMetadata(null));

    /// <summary>
    /// Defaults to 200. It is the LastOpenSize of the default state used when loading.
    /// </summary>
    public static readonly DependencyProperty MinimumInitialSizeProperty = DependencyProperty.Register("MinimumInitialSize",
        typeof(double), typeof(GridSplitterPersistentPositionBehavior), new PropertyMetadata(200.0));

    /// <summary>
    /// A click sets this flag so that the next DragCompleted is skipped once and does not save over
    /// the toggled state.
    /// </summary>
    private bool suspendDragCompletedEventOnce;
    private Point mouseDownPosition;

    protected override void Initialize()
    {
        // The splitter name is part of the settings instance name, so it must be present.
        if (string.IsNullOrEmpty(AssociatedObject.Name))
        {
            throw new Exception("GridSplitterPersistentPositionBehavior can only be used on elements with x:Name specified.");
        }

        AssociatedObject.DragCompleted += DragCompleted;
        AssociatedObject.PreviewMouseDown += MouseDown;
        AssociatedObject.PreviewMouseUp += MouseUp;

        // State is loaded before the size is applied. A closed state sets the size to 0, while
        // LastOpenSize is kept for reopening.
        CurrentGridSplitterPanelStoredSize = LoadSize();

        if (CurrentGridSplitterPanelStoredSize.IsOpen)
        {
            AffectedPanelGridSize = CurrentGridSplitterPanelStoredSize.LastOpenSize;
        }
        else
        {
            AffectedPanelGridSize = 0;
        }
    }

    protected override void Uninitialize()
    {
        AssociatedObject.DragCompleted -= DragCompleted;
        AssociatedObject.PreviewMouseDown -= MouseDown;
        AssociatedObject.PreviewMouseUp -= MouseUp;
        AssociatedObject.ClearValue(AffectedRowOrColumnDefinitionProperty);
    }

    private void DragCompleted(object sender, DragCompletedEventArgs e)
    {
        if (suspendDragCompletedEventOnce)
        {
            suspendDragCompletedEventOnce = false;
            return;
        }

        // The state is recomputed from the actual size after the drag and then saved.
        CurrentGridSplitterPanelStoredSize = GetCurrentGridSplitterPanelStoredSize();

        SaveSize(CurrentGridSplitterPanelStoredSize);
    }

    private GridSplitterPanelStoredSize CurrentGridSplitterPanelStoredSize { get; set; }

    public record struct GridSplitterPanelStoredSize(bool IsOpen, double LastOpenSize);

    private GridSplitterPanelStoredSize GetDefaultGridSplitterPanelStoredSize()
    {
        return new GridSplitterPanelStoredSize { IsOpen = false, LastOpenSize = MinimumInitialSize };
    }

    private GridSplitterPanelStoredSize GetCurrentGridSplitterPanelStoredSize()
    {
        var currentSize = AffectedPanelGridSize;
        var lastOpenSize = currentSize.LimitedToMin(MinimumInitialSize);

        // IsOpen is true for any size above double.Epsilon, so only a panel dragged fully to 0
        // counts as closed. For example, a size of 0.5 still counts as open.
        return new GridSplitterPanelStoredSize { IsOpen = currentSize > double.Epsilon, LastOpenSize = lastOpenSize };
    }

    private void SaveSize(GridSplitterPanelStoredSize panelStoredSize)
    {
        // Each save opens and disposes its own settings context and blocks until the write task
        // finishes.
        using (var context = Session.GetContext())
        {
            // The instance name "machine:user:splitter name" keeps a separate value for each user
            // on each machine and for each splitter.
            context.Settings.Save(panelStoredSize, SettingsOptions.Synchronously()
                .WithInstanceName($"{Environment.MachineName}:{Environment.UserName}:{AssociatedObject.Name}")).WaitAndUnwrapException();
        }
    }

    private GridSplitterPanelStoredSize LoadSize()
    {
        GridSplitterPanelStoredSize panelStoredSize;
        using (var context = Session.GetContext())
        {
                // The default state, closed with MinimumInitialSize, is passed to Get together
                // with the instance name.
                panelStoredSize = GetDefaultGridSplitterPanelStoredSize();
            panelStoredSize = context.Settings.Get<GridSplitterPanelStoredSize>(SettingsOptions.Synchronously()
                .WithInstanceName($"{Environment.MachineName}:{Environment.UserName}:{AssociatedObject.Name}"), panelStoredSize).WaitAndUnwrapException();
        }

        return panelStoredSize;
    }

    private void MouseDown(object sender, MouseButtonEventArgs e)
    {
        // The position is taken relative to the root (null argument), so it can be compared with
        // the release position in MouseUp.
        mouseDownPosition = e.GetPosition(null);
    }

    private void MouseUp(object sender, MouseButtonEventArgs e)
    {
        var position = e.GetPosition(null);

        var deltaH = Math.Abs(position.X - mouseDownPosition.X);
        var deltaV = Math.Abs(position.Y - mouseDownPosition.Y);

        // A movement of one pixel or more on either axis counts as a drag and is left to
        // DragCompleted. For example, pressing at (10,10) and releasing at (10.5,10) counts as a
        // click and toggles the panel.
        if (deltaH >= 1 || deltaV >= 1)
        {
            return;
        }

        suspendDragCompletedEventOnce = true;

        ShowOrHideTheAffectedPanel();
    }

    public DefinitionBase AffectedRowOrColumnDefinition
    {
        get => (DefinitionBase) GetValue(AffectedRowOrColumnDefinitionProperty);

        set => SetValue(AffectedRowOrColumnDefinitionProperty, value);
    }

    public double MinimumInitialSize
    {
        get => (double) GetValue(MinimumInitialSizeProperty);
        set => SetValue(MinimumInitialSizeProperty, value);
    }

    private GridLength AffectedPanelGridLength
    {
        get
        {
            if (AffectedRowOrColumnDefinition is ColumnDefinition columnDefinition)
            {
                return columnDefinition.Width;
            }

            if (AffectedRowOrColumnDefinition is RowDefinition rowDefinition)
            {
                return rowDefinition.Height;
            }

            // With neither definition type, the size reads as 0 pixels, so the panel reads as
            // closed.
            return new GridLength(0);
        }
        set
        {
            if (AffectedRowOrColumnDefinition is ColumnDefinition columnDefinition)
            {
                columnDefinition.Width = value;
            }

            if (AffectedRowOrColumnDefinition is RowDefinition rowDefinition)
            {
                rowDefinition.Height = value;
            }
        }
    }

    /// <summary>
    /// Writes always use a pixel GridLength, so a star or auto definition becomes a fixed size once
    /// written. Reads return only the numeric Value, whatever its unit.
    /// </summary>
    private double AffectedPanelGridSize
    {
        get => AffectedPanelGridLength.Value;
        set => AffectedPanelGridLength = new GridLength(value);
    }

    private void ShowOrHideTheAffectedPanel()
    {
        // Hiding keeps LastOpenSize from the stored state rather than the current size, so
        // reopening restores the size recorded at the last load or drag.
        var lastOpenSize = CurrentGridSplitterPanelStoredSize.LastOpenSize;

        if (CurrentGridSplitterPanelStoredSize.IsOpen)
        {
            AffectedPanelGridSize = 0;
            CurrentGridSplitterPanelStoredSize = new GridSplitterPanelStoredSize(false, lastOpenSize);
        }
        else
        {
            AffectedPanelGridSize = CurrentGridSplitterPanelStoredSize.LastOpenSize;
            CurrentGridSplitterPanelStoredSize = new GridSplitterPanelStoredSize(true, lastOpenSize);
        }

        SaveSize(CurrentGridSplitterPanelStoredSize);
    }
}
