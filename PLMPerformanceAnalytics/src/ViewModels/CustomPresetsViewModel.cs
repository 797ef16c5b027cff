/*
 * Generic view model that keeps the presets of one kind for a measurement profile and persists
 * each preset in the settings store under its Id. A single command runs the create, save, rename
 * and delete actions. LoadFor builds a working instance: it reads all stored presets concurrently
 * and wires two callbacks, one copying live state into a preset and one restoring live state from
 * a preset. The view pushes its selection through SetSelectedPresets.
 * CanExecuteCustomPresetsAction gates every action and rejects them all while any preset is being
 * renamed. LoadPreset and LoadLastActivePreset mark the active preset and write or read its Id
 * under a per-type key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Catel.Collections;
using Catel.MVVM;
using Selnerix.TouchControls;
using Newtonsoft.Json;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Configuration;

namespace PLMPerformanceAnalytics.ViewModels;

/// <summary>
/// TImplementation is the concrete subclass itself, which lets the static LoadFor and
/// GetDummyInstance create it with new().
/// </summary>
public abstract class CustomPresetsViewModel<
    TImplementation,
    TPreset
>: ViewModelBase, ICustomPresetsViewModel, IDisposable
    where TImplementation : CustomPresetsViewModel<TImplementation, TPreset>, new()
    where TPreset : CustomPreset, new()
{

    /// <summary>
    /// Null on instances not built by LoadFor; the settings options then carry no profile scope.
    /// </summary>
    Guid? measurementProfileId;
    Guid? MeasurementProfileId
    {
        get => measurementProfileId;
        set
        {
            if (Equals(MeasurementProfileId, value))
                return;
            measurementProfileId = value;
            OnPropertyChanged(nameof(MeasurementProfileId));
        }
    }
    /// <summary>
    /// Both callbacks are set only by LoadFor and cleared by Dispose.
    /// </summary>
    Action<CustomPresetState, TPreset>? setStateToPreset;

    Action<TPreset>? restoreCurrentStateFromPreset;

    

    /// <summary>
    /// Falls back to a no-op when no callback is set, so actions on a dummy or disposed instance
    /// change no preset state.
    /// </summary>
    Action<CustomPresetState, TPreset> SetStateToPreset => setStateToPreset ?? NullPresetAction;
    Action<TPreset> RestoreCurrentStateFromPreset => restoreCurrentStateFromPreset ?? NullPresetAction;


    void NullPresetAction(TPreset preset)
    {
    }
    void NullPresetAction(CustomPresetState state, TPreset preset)
    {
    }

    /// <summary>
    /// Only this class changes the list; other code sees it through the read-only Presets wrapper.
    /// </summary>
    readonly ObservableCollection<TPreset> presets = new();
    public ReadOnlyObservableCollection<TPreset> Presets { get; }

    TPreset[] selectedPresets;
    public TPreset[] SelectedPresets
    {
        get => selectedPresets;
        set
        {
            if (Equals(SelectedPresets, value))
                return;
            selectedPresets = value;
            OnPropertyChanged(nameof(SelectedPreset));
            OnSelectedPresetsChanged();
            OnPropertyChanged(nameof(SelectedPresets));
        }
    }

    /// <summary>
    /// Null unless exactly one preset is selected: with 0 or 2 selected this gives null, and the
    /// single-preset actions are refused.
    /// </summary>
    public TPreset? SelectedPreset => SelectedPresets.Length != 1 ? default : SelectedPresets.First();

    TPreset currentActivePreset;
    public TPreset CurrentActivePreset
    {
        get => currentActivePreset;
        set
        {
            if (Equals(currentActivePreset, value))
                return;
            currentActivePreset = value;
            OnCurrentActivePresetChanged();
            OnPropertyChanged(nameof(CurrentActivePreset));
        }
    }

    void OnCurrentActivePresetChanged()
    {
        foreach (var preset in Presets)
        {
            // Reference equality sets the flag only on the instance that is the active preset, and
            // clears it on the others.
            preset.IsCurrentActivePreset = ReferenceEquals(preset, CurrentActivePreset);
        }
    }

    void OnSelectedPresetsChanged()
    {
        OnPropertyChanged(nameof(SelectedPresets));
        OnPropertyChanged(nameof(SelectedPreset));
        // The selection changes what CanExecute returns, so the command is told to query it again.
        ExecuteCustomPresetsActionCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Presets of other types are filtered out instead of failing a cast.
    /// </summary>
    void ICustomPresetsViewModel.SetSelectedPresets(IEnumerable<CustomPreset> selectedPresets) =>
        SelectedPresets = selectedPresets.OfType<TPreset>().ToArray();


    protected CustomPresetsViewModel()
    {
        Presets = new ReadOnlyObservableCollection<TPreset>(presets);
        // Starts as an empty array, so SelectedPreset and the Any check never see null.
        SelectedPresets = [];
        // The default collection view sorts by DisplayName, so bound lists show presets by name
        // while the underlying collection keeps insertion order.
        CollectionViewSource.GetDefaultView(Presets).SortDescriptions.Add(new(nameof(CustomPreset.DisplayName), ListSortDirection.Ascending));
    }
    protected CustomPresetsViewModel(IEnumerable<TPreset> initialPresets) : this() => presets.AddRange(initialPresets);

    static TImplementation? dummyInstance;
    /// <summary>
    /// Created lazily once per closed generic type, because a static field exists per type
    /// argument; this instance has no callbacks and no profile Id.
    /// </summary>
    public static TImplementation GetDummyInstance() => dummyInstance ??= new();

    public static async Task<TImplementation> LoadFor(
        MeasurementProfile measurementProfile,
        Action<CustomPresetState, TPreset> setCurrentStateToPreset,
        Action<TPreset> restoreCurrentStateFromPreset
    ) {
        // All loads share this context, which is disposed only after every task has finished.
        using var context = Session.GetContext();
        var instanceNames = await context.Settings.GetInstanceNames<TPreset>(
            SettingsOptions.Async().WithMeasurementProfileId(measurementProfile.Id)
        );

        // One Get per stored instance name; the Gets start together and are awaited with WhenAll,
        // so reading Result below does not block.
        var loadTasks = instanceNames
            .Select(name => context.Settings.Get<TPreset?>(
                SettingsOptions.Async().WithMeasurementProfileId(measurementProfile.Id).WithInstanceName(name),
                null
            ))
            .ToList();

        await Task.WhenAll(loadTasks);

        var presets = loadTasks.Select(x => x.Result).ToList();

        // The profile Id and callbacks are set before the loaded presets are added to the list.
        var viewModel = new TImplementation() {
            MeasurementProfileId = measurementProfile.Id,
            setStateToPreset = setCurrentStateToPreset,
            restoreCurrentStateFromPreset = restoreCurrentStateFromPreset
        };
        viewModel.presets.AddRange(presets);

        return viewModel;
    }

    SettingsOptions AsyncSettingsOptions(TPreset? preset = null)
    {
        // A null preset gives a null instance name, which the per-type LastActive key uses because
        // that key belongs to no single preset.
        var instanceName = preset?.Id.ToString();
        var settingsOptions = SettingsOptions.Async().WithInstanceName(instanceName);

        if (MeasurementProfileId.HasValue)
            settingsOptions = settingsOptions.WithMeasurementProfileId(MeasurementProfileId.Value);

        return settingsOptions;
    }
    SettingsOptions SynchronousSettingsOptions(TPreset? preset = null)
    {
        var instanceName = preset?.Id.ToString();
        var settingsOptions = SettingsOptions.Synchronously().WithInstanceName(instanceName);

        if (MeasurementProfileId.HasValue)
            settingsOptions = settingsOptions.WithMeasurementProfileId((Guid)MeasurementProfileId);

        return settingsOptions;
    }

    TPreset CreateNewPreset() => new();
    /// <summary>
    /// Presets of another type are ignored.
    /// </summary>
    void ICustomPresetsViewModel.SavePreset(CustomPreset preset)
    {
        switch (preset)
        {
            case TPreset actualPreset:
                SavePreset(actualPreset);
                break;
        }
    }
    void SavePreset(TPreset preset)
    {
        using var context = Session.GetContext();
        context.Settings.Save(preset, SynchronousSettingsOptions(preset));
    }
    async Task SavePresetAsync(TPreset preset)
    {
        using var context = Session.GetContext();
        await context.Settings.Save(preset, AsyncSettingsOptions(preset));
    }

    void DeletePreset(TPreset preset)
    {
        using var context = Session.GetContext();
        context.Settings.Delete<TPreset>(SynchronousSettingsOptions(preset));
    }
    async Task DeletePresetAsync(TPreset preset)
    {
        using var context = Session.GetContext();
        await context.Settings.Delete<TPreset>(AsyncSettingsOptions(preset));
    }

    void ICustomPresetsViewModel.LoadPreset(CustomPreset preset)
    {
        if (preset is not TPreset actualPreset)
            return;

        // State is restored before the preset is marked active. After that, its Id is persisted
        // synchronously and the call blocks until the save completes.
        RestoreCurrentStateFromPreset(actualPreset);
        CurrentActivePreset = actualPreset;

        using var context = Session.GetContext();
        // For a preset type named ChartPreset the key is "LastActive_ChartPreset_Id"; the value is
        // the Id as a string, scoped to the profile when one is set.
        context.Settings
            .Save($"LastActive_{typeof(TPreset).Name}_Id", $"{actualPreset.Id}", SynchronousSettingsOptions())
            .Wait();        
    }

    void ICustomPresetsViewModel.LoadLastActivePreset()
    {

        using var context = Session.GetContext();
        var settingsTask = context.Settings.Get(
            $"LastActive_{typeof(TPreset).Name}_Id", SynchronousSettingsOptions(),
            (string?)null
        );

        var lastActivePresetIdString = settingsTask.Result; // wait for the task to complete and resolve the result
        // A missing, empty or non-Guid value leaves the current state and the active preset
        // unchanged.
        if (string.IsNullOrEmpty(lastActivePresetIdString) || !Guid.TryParse(lastActivePresetIdString, out var lastActivePresetId))
            return;

        // The Id must match a preset already in the list, so this only succeeds after the presets
        // are loaded.
        var lastActivePreset = Presets.FirstOrDefault(x => x.Id == lastActivePresetId);
        if (lastActivePreset is null)
            return;

        RestoreCurrentStateFromPreset(lastActivePreset);
        CurrentActivePreset = lastActivePreset;        
    }

    #region Catel Commands

    ICatelCommand? executeCustomPresetsActionCommand;

    /// <summary>
    /// Created on first access; the can-execute delegate throws away the fail reason.
    /// </summary>
    public ICatelCommand ExecuteCustomPresetsActionCommand => executeCustomPresetsActionCommand ??= new TaskCommand<CustomPresetsAction>(
        ExecuteCustomPresetsAction,
        (p) => CanExecuteCustomPresetsAction(p, out _)
    );

    void ICustomPresetsViewModel.ExecuteCustomPresetsActionCommandRaiseCanExecuteChanged() => ExecuteCustomPresetsActionCommand.RaiseCanExecuteChanged();

    async Task ExecuteCustomPresetsAction(CustomPresetsAction customPresetsAction)
    {
        // Checked again at run time, so a command run despite a stale CanExecute shows the reason
        // in a dialog instead of acting.
        if (!CanExecuteCustomPresetsAction(customPresetsAction, out var failReason))
        {
            await Dialogs.ShowMessageAsync(
                failReason,
                "Cannot execute action"
            );
            return;
        }

        switch (customPresetsAction)
        {
            case CustomPresetsAction.CreateNewPreset:
            case CustomPresetsAction.SaveCurrentStateAsNewPreset:
            {
                // Both creating actions share this path and differ only in the state the callback
                // copies: Default for a blank preset, Current for the live state.
                var newPreset = CreateNewPreset();
                newPreset.DisplayName = "new " + PresetKindDisplayName;
                var state = customPresetsAction switch {
                    CustomPresetsAction.SaveCurrentStateAsNewPreset => CustomPresetState.Current,
                    _ => CustomPresetState.Default
                };
                SetStateToPreset(state, newPreset);

                await SavePresetAsync(newPreset); // Save to persist new preset

                // Added only after saving, and the sorted view places it by its "new ..." name.
                presets.Add(newPreset);
                // toggle edit mode for user to rename the preset now
                Application.Current.Dispatcher.Invoke(() => newPreset.IsDisplayNameEditMode = true, DispatcherPriority.Input);
                break;
            }
            case CustomPresetsAction.SaveCurrentStateToSelectedPreset:
                // CanExecute has ensured a single selection here, so SelectedPreset is not null.
                SetStateToPreset(CustomPresetState.Current, SelectedPreset);
                await SavePresetAsync(SelectedPreset);
                CurrentActivePreset = SelectedPreset;
                break;
            case CustomPresetsAction.RenameSelectedPreset:
                SelectedPreset.IsDisplayNameEditMode = true;
                break;
            case CustomPresetsAction.DeleteSelectedPresets:
            {
                // SelectedPresets is a separate array, so removing items from presets does not
                // disturb this loop; each preset leaves storage before it leaves the list.
                foreach (var presetToDelete in SelectedPresets)
                {
                    await DeletePresetAsync(presetToDelete);
                    if (presets.Contains(presetToDelete))
                        presets.Remove(presetToDelete);
                }
                break;
            }
        }
    }

    bool CanExecuteCustomPresetsAction(CustomPresetsAction customPresetsAction, out string failReason)
    {
        failReason = "";

        // Any preset in rename mode blocks every action: the switch below may replace this text,
        // but the result stays false.
        if (Presets.Any(x => x.IsDisplayNameEditMode))
            failReason = "Action not available while renaming preset.";

        switch (customPresetsAction)
        {
            case CustomPresetsAction.SaveCurrentStateToSelectedPreset:
            case CustomPresetsAction.RenameSelectedPreset:
                if (SelectedPreset is null)
                    failReason = $"Single preset must be selected.";
                break;
            case CustomPresetsAction.DeleteSelectedPresets:
                if (!SelectedPresets.Any())
                    failReason = $"No preset is selected.";
                break;
            case CustomPresetsAction.CreateNewPreset:
            case CustomPresetsAction.SaveCurrentStateAsNewPreset:
                break;
            default:
                failReason = $"CustomPresetsAction not supported: {customPresetsAction}";
                break;
        }

        // An empty reason means the action can run.
        return string.IsNullOrEmpty(failReason);
    }

    #endregion // Catel Commands

    public abstract string PresetCollectionKindDisplayName { get; }
    public abstract string PresetCollectionKindToolTip { get; }
    public abstract string PresetKindDisplayName { get; }

    public void Dispose()
    {
        // Dropping the callbacks releases whatever they reference; SetStateToPreset and
        // RestoreCurrentStateFromPreset then fall back to the no-op.
        setStateToPreset = null;
        restoreCurrentStateFromPreset = null;
    }
}
