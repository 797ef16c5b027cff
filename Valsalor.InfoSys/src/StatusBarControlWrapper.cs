/*
 * Adapts a WPF StatusBar to the panel-and-progress interface of its base class. It takes the first
 * Grid found in the bar's visual tree and treats each grid column as a panel: column i pairs with
 * the StatusBarItem whose Grid.Column is i. Panel lookups and the first ProgressBar under that
 * Grid are cached once found, so later changes to the tree are not seen. Panel text works on the
 * first TextBlock under a panel's item. Cross-thread calls go through the StatusBar's Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;


namespace Valsalor.InfoSys
{
    public class StatusBarControlWrapper : StatusBarControlWrapper<StatusBar>
    {
        // Cache for ProgressBar and StatusBarPanels
        private ProgressBar cachedProgressBar;
        /// <summary>
        /// Keyed by column index. The item in an entry is null when no StatusBarItem sits in that
        /// column. Only lookups that found a Grid are stored.
        /// </summary>
        private readonly Dictionary<int, (bool exists, ColumnDefinition col, StatusBarItem item)> panelCache;

        public StatusBarControlWrapper( StatusBar control ) : base( control )
        {
            cachedProgressBar = null;
            panelCache = new Dictionary<int, (bool, ColumnDefinition, StatusBarItem)>();
        }

        public override object GetTag( StatusBar controlInstance_in )
        {
            return controlInstance_in.Tag;
        }

        public override void SetTag( StatusBar controlInstance_in, object value )
        {
            controlInstance_in.Tag = value;
        }

        public override string GetName( StatusBar controlInstance_in )
        {
            return controlInstance_in.Name;
        }

        /// <summary>
        /// InvalidateVisual only queues a new render pass; nothing is drawn synchronously here.
        /// </summary>
        public override void ForceRedraw()
        {
            // WPF is retained mode, not immediate mode, layout and rendering happen "automatically"
            ControlInstance.InvalidateVisual();
        }

        // Get whether a panel in the StatusBar is visible, by index
        public override bool GetPanelIsVisible( int panelIndex )
        {
            var panelObjects = GetPanel( panelIndex );
            // Reports false when no item exists for the index, as well as when WPF considers the
            // item not visible.
            return panelObjects.exists && panelObjects.item is not null ? panelObjects.item.IsVisible : false;
        }

        // Show or hide a panel based on its index
        public override void SetPanelIsVisible( int panelIndex, bool isVisible )
        {
            var panelObjects = GetPanel( panelIndex );
            if ( panelObjects.exists && panelObjects.item is not null )
            {
                // Collapsed rather than Hidden, so the item also gives up its layout space.
                panelObjects.item.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public override void SetPanelSizingMode( int panelIndex, StatusBarPanelSizingMode sizingMode_in )
        {
            var panelObjects = GetPanel( panelIndex );
            if ( panelObjects.exists )
            {
                // The column's width at the first call is saved in its Tag, so Fixed can restore
                // it after Spring or Auto has overwritten Width. For example, a 120px column set
                // to Spring gets Tag=120 and Width=1*; a later Fixed sets it back to 120. If Tag
                // holds some other object, Fixed falls back to Auto.
                var currentWidth = new GridLength( 1, GridUnitType.Auto );
                if ( panelObjects.col.Tag is null )
                {
                    currentWidth = panelObjects.col.Width;
                    panelObjects.col.Tag = currentWidth;
                }
                else if ( panelObjects.col.Tag is GridLength )
                {
                    currentWidth = ( GridLength )panelObjects.col.Tag;
                }

                switch ( sizingMode_in )
                {
                    case StatusBarPanelSizingMode.Fixed:
                        panelObjects.col.Width = currentWidth;
                        return;
                    case StatusBarPanelSizingMode.Spring:
                        panelObjects.col.Width = new GridLength( 1, GridUnitType.Star );
                        return;
                    // Any other mode sizes the column to its content.
                    default:
                        panelObjects.col.Width = new GridLength( 1, GridUnitType.Auto );
                        return;
                }
            }
        }

        public override string GetPanelText( int panelIndex )
        {
            var panelObjects = GetPanel( panelIndex );
            // With no item the search starts from null and returns null, so the result is null
            // when there is no item or no TextBlock.
            var textBlock = panelObjects.exists ? GetVisualChild<TextBlock>( panelObjects.item ) : null;
            return textBlock?.Text;
        }

        public override void SetPanelText( int panelIndex, string text )
        {
            var panelObjects = GetPanel( panelIndex );
            if ( panelObjects.exists )
            {
                // A missing item or TextBlock makes this a silent no-op.
                var textBlock = GetVisualChild<TextBlock>( panelObjects.item );
                if ( textBlock is not null )
                {
                    textBlock.Text = text;
                }
            }
        }

        public override void SetPanelBackColor( int panelIndex, System.Drawing.Color newColor )
        {
            var panelObjects = GetPanel( panelIndex );
            if ( panelObjects.exists && panelObjects.item is not null )
            {
                // A new SolidColorBrush is created on each call.
                panelObjects.item.Background = ColorConversion.ToWpfBrush( newColor );
            }
        }

        public override void SetProgressValue( int value )
        {
            var progressBar = GetProgressBar();
            if ( progressBar is not null )
            {
                // Silently ignored when no ProgressBar has been found.
                progressBar.Value = value;
            }
        }

        public override void GetProgressValues( ref int value, ref int minValue, ref int maxValue, ref int marqueeStepWidth )
        {
            var progressBar = GetProgressBar();
            if ( progressBar is not null )
            {
                // Convert.ToInt32 on a double rounds to the nearest integer, with ties going to
                // even: 2.5 gives 2 and 3.5 gives 4. The ref arguments are left untouched when
                // there is no progress bar.
                value = Convert.ToInt32( progressBar.Value );
                minValue = Convert.ToInt32( progressBar.Minimum );
                maxValue = Convert.ToInt32( progressBar.Maximum );
                marqueeStepWidth = 1; // Not directly available in WPF; default value
            }
        }

        // In WPF, the progress label is typically handled separately. You might need additional controls/overlays.
        public override bool ProgressPanelLabelIsVisible
        {
            get
            {
                // Not directly available in WPF; default to false.
                return false;
            }
            set
            {
                // Not directly available in WPF; logic can be added if a label is managed separately.
            }
        }

        public override void ProgressBarStartMarquee()
        {
            var progressBar = GetProgressBar();
            if ( progressBar is not null )
            {
                // Indeterminate mode shows a continuous animation and ignores Value.
                progressBar.IsIndeterminate = true;
            }
        }

        public override void ProgressBarStopMarquee()
        {
            var progressBar = GetProgressBar();
            if ( progressBar is not null )
            {
                progressBar.IsIndeterminate = false;
            }
        }

        public override void ProgressBarMarqueeLoopStarted()
        {
        }

        // Helpers

        private ProgressBar GetProgressBar()
        {
            // A failed search is not remembered, so a bar that is not yet in the tree is searched
            // for again on the next call. Once found, the same instance is reused.
            if ( cachedProgressBar is null )
            {
                var grid = GetGrid();
                cachedProgressBar = GetVisualChild<ProgressBar>( grid );
            }
            return cachedProgressBar;
        }

        public override bool GetInvokeRequired( StatusBar controlInstance_in )
        {
            // CheckAccess is true on the dispatcher's own thread. Negating it means true signals
            // that the call must be marshalled.
            return !controlInstance_in.Dispatcher.CheckAccess();
        }

        public override IAsyncResult BeginInvoke( StatusBar controlInstance_in, Delegate method, params object[] args )
        {
            // The DispatcherOperation's Task is returned, since Task implements IAsyncResult. The
            // delegate is queued and runs later on the UI thread.
            return controlInstance_in.Dispatcher.BeginInvoke( method, args ).Task;
        }

        public override object Invoke( StatusBar controlInstance_in, Delegate method, params object[] args )
        {
            // Blocks until the delegate has run on the UI thread, then returns its result.
            return controlInstance_in.Dispatcher.Invoke( method, args );
        }

        private ( bool exists, ColumnDefinition col, StatusBarItem item ) GetPanel( int panelIndex )
        {
            // Cached entries are never refreshed or removed.
            if ( panelCache.ContainsKey( panelIndex ) )
            {
                return panelCache[panelIndex];
            }

            var grid = GetGrid();
            if ( grid is null )
            {
                // This result is not cached, so a later call can succeed once the Grid exists.
                return ( false, null, null );
            }

            // An index outside the grid's columns throws here instead of returning exists=false.
            var columnDefinition = grid.ColumnDefinitions[panelIndex];

            // Find the StatusBarItem associated with the column
            StatusBarItem statusBarItem = null;
            var statusBarItems = grid.Children.OfType<StatusBarItem>();
            foreach ( var item in statusBarItems )
            {
                // Grid.Column comes back as a boxed int, so object.Equals compares by value. An
                // item without Grid.Column set reads as column 0.
                if ( Equals( item.GetValue( Grid.ColumnProperty ), panelIndex ) )
                {
                    statusBarItem = item;
                    break;
                }
            }

            // exists is true even when no item was found; callers that need the item check it
            // separately.
            var result = ( true, columnDefinition, statusBarItem );
            panelCache.Add( panelIndex, result );
            return result;
        }

        private Grid GetGrid()
        {
            // The search starts at the StatusBar itself, so the Grid may come from its template or
            // content.
            return GetVisualChild<Grid>( ControlInstance );
        }

        private T GetVisualChild<T>( FrameworkElement startObject, string name = null ) where T : FrameworkElement
        {
            // Iterative depth-first search starting with startObject itself. Children are pushed
            // in index order, so the last child is examined first. When a name is given it must
            // match exactly.
            var stack = new Stack<DependencyObject>();
            stack.Push( startObject );

            while ( stack.Count > 0 )
            {
                var child = stack.Pop();
                if ( child is null )
                {
                    continue;
                }

                if ( child is T t && ( name is null || t.Name == name ) )
                {
                    return t;
                }

                // Push children
                var childrenCount = VisualTreeHelper.GetChildrenCount( child );
                for ( var i = 0; i < childrenCount; i++ )
                {
                    var visualChild = VisualTreeHelper.GetChild( child, i );
                    stack.Push( visualChild );
                }
            }

            return null;
        }
    }
}
