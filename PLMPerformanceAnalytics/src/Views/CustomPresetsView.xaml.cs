/*
 * Forwards list box events to an ICustomPresetsViewModel: selection changes, a double-click to
 * load a preset, and Enter or Escape in a preset's name edit box to save or revert the name. With
 * either key, edit mode ends and the view model re-evaluates its preset action command.
 */
using PLMPerformanceAnalytics.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valsalor.Library.Extensions.Core;

namespace PLMPerformanceAnalytics.Views
{
    public partial class CustomPresetsView
    {
        public CustomPresetsView()
        {
            this.InitializeComponent();
        }

        private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Here the view model is read from the list box's DataContext, while the key handler
            // reads it from the view's own DataContext.
            if (this.ListBox.DataContext is not ICustomPresetsViewModel viewModel)
            {
                return;
            }

            // Selected items that are not CustomPreset are dropped; an empty selection is passed
            // on as an empty sequence.
            var selectedPresets = this.ListBox.SelectedItems.OfType<CustomPreset>();

            viewModel.SetSelectedPresets(selectedPresets);
        }

        private void OnCustomPresetListBoxItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.ListBox.DataContext is not ICustomPresetsViewModel viewModel)
            {
                return;
            }

            if (sender is not ListBoxItem listBoxItem)
            {
                return;
            }

            if (listBoxItem.DataContext is not CustomPreset preset)
            {
                return;
            }

            viewModel.LoadPreset(preset);
        }

        private void OnDisplayNameEditTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys pass through to the text box unhandled.
            if (!e.Key.EqualsAnyOf(Key.Enter, Key.Escape))
            {
                return;
            }

            if (sender is not FrameworkElement editTextBox)
            {
                return;
            }

            if (this.DataContext is not ICustomPresetsViewModel viewModel)
            {
                return;
            }

            if (editTextBox.DataContext is not CustomPreset preset)
            {
                return;
            }

            if (e.Key == Key.Enter)
            {
                viewModel.SavePreset(preset);
            }

            if (e.Key == Key.Escape)
            {
                // Escape restores the name from DisplayNameBeforeEdit and discards the typed text.
                preset.DisplayName = preset.DisplayNameBeforeEdit;
            }

            // Runs for both keys, so edit mode ends after either a save or a revert.
            preset.IsDisplayNameEditMode = false;

            viewModel.ExecuteCustomPresetsActionCommandRaiseCanExecuteChanged();
        }

        private void OnDisplayNameEditTextBoxIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the edit box becomes visible, it takes focus and selects all its text, so
            // typing replaces the old name.
            if (Equals(e.NewValue, true))
            {
                if (sender is TextBox textBox)
                {
                    textBox.Focus();
                    textBox.SelectAll();
                }
            }
        }
    }
}
