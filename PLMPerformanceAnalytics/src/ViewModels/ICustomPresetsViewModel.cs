/*
 * Custom preset view model contract: set selection, save or load presets, reload the last active
 * one, refresh command state.
 */
using System.Collections.Generic;

namespace PLMPerformanceAnalytics.ViewModels
{
    public interface ICustomPresetsViewModel
    {
        void SetSelectedPresets(IEnumerable<CustomPreset> selectedPresets);

        void SavePreset(CustomPreset preset);

        void ExecuteCustomPresetsActionCommandRaiseCanExecuteChanged();

        void LoadPreset(CustomPreset preset);

        void LoadLastActivePreset();
    }
}
