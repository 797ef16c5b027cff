/*
 * Base for entities with a display name and notes that raise PropertyChanged only on an actual
 * ordinal change.
 */
namespace PLMPerformanceAnalytics.Model;

/// <summary>
/// An entity with a name shown to the user and free notes; null is stored as "".
/// </summary>
public abstract class DisplayNameEntity : NotifyPropertyChangedEntity
{
    protected DisplayNameEntity(Guid id) : base(id) { }

    protected DisplayNameEntity(string displayName, string notes, Guid id) : base(id)
    {
        // Fields are set directly, so construction raises no PropertyChanged.
        this.displayName = displayName ?? "";
        this.notes = notes ?? "";
    }

    [StringLength(255)]
    [Required(AllowEmptyStrings = true)]
    public virtual string DisplayName
    {
        get => displayName;
        set
        {
            // The comparison is ordinal, so a change of case alone counts as a change. Assigning
            // null while the field holds "" fails this check, so "" is stored again and
            // PropertyChanged is raised.
            if (string.Equals(displayName, value, StringComparison.Ordinal))
                return;

            displayName = value ?? "";
            OnPropertyChanged(nameof(DisplayName));
        }
    }
    private string displayName = "";

    [MaxLength]
    [Required(AllowEmptyStrings = true)]
    public string Notes
    {
        get => notes;
        set
        {
            if (string.Equals(notes, value, StringComparison.Ordinal))
                return;

            notes = value ?? "";
            OnPropertyChanged(nameof(Notes));
        }
    }
    private string notes = "";
}
