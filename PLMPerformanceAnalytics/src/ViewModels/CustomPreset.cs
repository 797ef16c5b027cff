/*
 * Base for a named, persisted preset that tells bindings about each property change. Only Id and
 * DisplayName are serialized. Both JSON serializers ignore the edit-mode, active-flag and
 * before-edit properties, which hold UI state only. Entering rename mode copies the current name
 * into DisplayNameBeforeEdit; the managing view model sets the active flag.
 */
using System;
using System.ComponentModel;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace PLMPerformanceAnalytics.ViewModels;

public abstract class CustomPreset: INotifyPropertyChanged
{
    /// <summary>
    /// Each instance gets a fresh Guid, and the public setter lets deserialization replace it with
    /// the stored one.
    /// </summary>
    Guid id = Guid.NewGuid();
    public Guid Id
    {
        get => id;
        set
        {
            if (id == value)
                return;
            id = value;
            OnPropertyChanged(nameof(Id));
        }
    }

    string displayName;
    public string DisplayName
    {
        // Blank or whitespace-only names read as "No name", so sorting and the rename snapshot see
        // that text rather than an empty string.
        get => !string.IsNullOrWhiteSpace(displayName) ? displayName : "No name";
        set
        {
            if (string.Equals(displayName, value, StringComparison.Ordinal))
                return;
            displayName = value;
            OnPropertyChanged(nameof(DisplayName));
        }
    }

    bool isDisplayNameEditMode;
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsDisplayNameEditMode
    {
        get => isDisplayNameEditMode;
        set
        {
            if (isDisplayNameEditMode == value)
                return;
            isDisplayNameEditMode = value;
            // The snapshot is taken before the notification, so listeners of IsDisplayNameEditMode
            // already see DisplayNameBeforeEdit set.
            OnIsDisplayNameEditModeChanged();
            OnPropertyChanged(nameof(IsDisplayNameEditMode));
        }
    }   
    /// <summary>
    /// Entering edit mode copies the shown name (for example "Alpha") into DisplayNameBeforeEdit;
    /// leaving edit mode resets it to an empty string.
    /// </summary>
    void OnIsDisplayNameEditModeChanged() => DisplayNameBeforeEdit = IsDisplayNameEditMode ? DisplayName : "";

    bool isCurrentActivePreset;
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsCurrentActivePreset
    {
        get => isCurrentActivePreset;
        set
        {
            if (isCurrentActivePreset == value)
                return;
            isCurrentActivePreset = value;
            // not necessary to trigger side-effects method since it should be controlled by the managing ViewModel
            OnPropertyChanged(nameof(IsCurrentActivePreset));
        }
    }
    string displayNameBeforeEdit = "";
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public string DisplayNameBeforeEdit
    {
        get => displayNameBeforeEdit;
        set
        {
            if (string.Equals(displayNameBeforeEdit, value, StringComparison.Ordinal))
                return;
            displayNameBeforeEdit = value;
            OnPropertyChanged(nameof(DisplayNameBeforeEdit));
        }
    }

    protected CustomPreset() { }

    /// <summary>
    /// The attribute targets the event's backing field, so subscribed handlers are left out of
    /// binary serialization.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
