/*
 * Seven custom preset operations: create, save as new or to the selection, rename, delete, export
 * and import.
 */
namespace PLMPerformanceAnalytics.ViewModels
{
    public enum CustomPresetsAction
    {
        CreateNewPreset,
        SaveCurrentStateAsNewPreset,
        SaveCurrentStateToSelectedPreset,
        RenameSelectedPreset,
        DeleteSelectedPresets,
        ExportSelectedPresetsToFile,
        ImportPresetsFromFile
    }
}
