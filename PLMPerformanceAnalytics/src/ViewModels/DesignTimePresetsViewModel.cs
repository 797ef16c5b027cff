/*
 * Design-time view model showing four fixed dummy presets. The third starts in rename mode, which
 * makes every preset action unavailable.
 */
using System.Collections.Generic;

namespace PLMPerformanceAnalytics.ViewModels;

public class DesignTimePresetsViewModel
: CustomPresetsViewModel<DesignTimePresetsViewModel, DesignTimePresetsViewModel.DummyPreset>
{
    public class DummyPreset: CustomPreset { }

    public DesignTimePresetsViewModel() : base(GetDummyPresets()) { }

    static IEnumerable<DummyPreset> GetDummyPresets()
    {
        yield return new() { DisplayName = "Preset #1" };
        yield return new() { DisplayName = "Preset #2" };
        // DisplayName is set before IsDisplayNameEditMode, so DisplayNameBeforeEdit holds "Preset
        // #3 (in edit mode)".
        yield return new() { DisplayName = "Preset #3 (in edit mode)", IsDisplayNameEditMode = true };
        yield return new() { DisplayName = "Preset #4" };
    }

    public override string PresetCollectionKindDisplayName => "Dummy Presets";
    public override string PresetCollectionKindToolTip => "Dummy Presets ToolTip";
    public override string PresetKindDisplayName => "dummy preset";
}
