/*
 * Runs an overridable async action when a configured key and modifier combination is pressed
 * anywhere in the window hosting the chart. The window's PreviewKeyDown is hooked when the chart
 * loads and unhooked when it unloads. While the action runs, the chart's cursor can be swapped for
 * an override. The key is marked handled from the action's result. Derived classes supply the
 * action and the default key, modifiers and cursor.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace PLMPerformanceAnalytics.Behaviors
{
    public abstract class MainChartOnKeyPressBehaviorBase : MainChartCursorMovingBehaviorBase
    {
        /// <summary>
        /// Null until set, so HotKey falls back to the derived class's default; the modifier and
        /// cursor settings follow the same pattern.
        /// </summary>
        private Key? hotKey;
        public Key HotKey
        {
            get => hotKey ?? DefaultHotKey;
            set => hotKey = value;
        }
        protected virtual Key DefaultHotKey { get; }

        private ModifierKeys? modifierKeys;
        public ModifierKeys ModifierKeys
        {
            get => modifierKeys ?? DefaultModifierKeys;
            set => modifierKeys = value;
        }
        protected virtual ModifierKeys DefaultModifierKeys { get; }

        private Cursor actionRunningCursorOverride;
        public Cursor ActionRunningCursorOverride
        {
            get => actionRunningCursorOverride ?? DefaultActionRunningCursorOverride;
            set => actionRunningCursorOverride = value;
        }
        protected virtual Cursor DefaultActionRunningCursorOverride { get; }

        private Window window;

        protected override void OnAssociatedObjectLoaded()
        {
            base.OnAssociatedObjectLoaded();

            // Hooking the window rather than the chart lets the key fire whichever element in that
            // window has focus. GetWindow returns null when the chart is not in a window, and then
            // nothing is hooked.
            window = Window.GetWindow(AssociatedObject);
            if (window != null)
            {
                window.PreviewKeyDown += PreviewKeyDownHandler;
            }
        }

        protected override void OnAssociatedObjectUnloaded()
        {
            if (window != null)
            {
                window.PreviewKeyDown -= PreviewKeyDownHandler;
            }

            window = null;
            base.OnAssociatedObjectUnloaded();
        }

        private async void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Captured before anything runs so the finally block can put it back after the awaited
            // action has ended.
            var currentCursor = AssociatedObject.Cursor;
            try
            {
                // The match is exact: with ModifierKeys set to None, pressing Ctrl+E does not
                // trigger an E hotkey.
                if (Keyboard.Modifiers != ModifierKeys || e.Key != HotKey)
                {
                    return;
                }

                if (ActionRunningCursorOverride != null)
                {
                    AssociatedObject.Cursor = ActionRunningCursorOverride;
                }

                // Routing is decided synchronously, so an action still running counts as handled.
                var actionTask = OnKeyDownAction();
                // A task that has already faulted makes Result throw; the catch swallows it and
                // Handled stays false. A task still running marks the key handled at once, and any
                // later failure is swallowed at the await.
                e.Handled = !actionTask.IsCompleted || actionTask.Result;
                await actionTask;
            }
            catch
            {
                // let other handlers process the event as regular, the potential error
                // will be handled in the other handlers.
            }
            finally
            {
                if (ActionRunningCursorOverride != null)
                {
                    AssociatedObject.Cursor = currentCursor;
                }
            }
        }

        /// <summary>
        /// The default action does nothing and reports the key as handled.
        /// </summary>
        protected virtual Task<bool> OnKeyDownAction() => Task.FromResult(true);
    }
}
