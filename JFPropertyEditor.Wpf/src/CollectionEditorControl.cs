/*
 * A WPF control for editing a collection bound to ItemsSource. The ItemsSource coerce callback
 * wraps the value in a CollectionView: a ListCollectionView for an IList, or a plain
 * CollectionView for any other non-string sequence. From that view it sets the read-only
 * CanAddNew, CanRemove and CanCopy flags, and each change to those flags makes the commands
 * re-query CanExecute. The add, duplicate and remove commands work through that view and keep
 * SelectedItem on a sensible item. ActionCommand sends string parameters to XML import and export,
 * by file or clipboard, as a generic list of ElementType; those paths do nothing while ElementType
 * is null.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Valsalor.Library.Extensions.Core;
using VALSALOR.Tools;
using Application = System.Windows.Application;
using ListBox = System.Windows.Controls.ListBox;
using UserControl = System.Windows.Controls.UserControl;
using System.Linq;

namespace JFPropertyEditor.Wpf;

public partial class CollectionEditorControl : UserControl
{
    #region Dependency Properties

    public static readonly DependencyProperty NameColumnWidthProperty = DependencyProperty.Register(
        "NameColumnWidth", typeof(double), typeof(CollectionEditorControl), new PropertyMetadata(default(double)));

    public double NameColumnWidth
    {
        get { return (double)GetValue(NameColumnWidthProperty); }
        set { SetValue(NameColumnWidthProperty, value); }
    }

    /// <summary>
    /// Read-only flags with private setters, written only by the ItemsSource coerce callback; every
    /// change runs OnCanXxxPropertyChanged so bound command buttons update their enabled state.
    /// </summary>
    internal static readonly DependencyPropertyKey CanAddNewPropertyKey = DependencyProperty.RegisterReadOnly(
        "CanAddNew", typeof(bool), typeof(CollectionEditorControl),
        new FrameworkPropertyMetadata(OnCanXxxPropertyChanged));

    public bool CanAddNew
    {
        get { return (bool)GetValue(CanAddNewPropertyKey.DependencyProperty); }
        private set { SetValue(CanAddNewPropertyKey, value); }
    }

    internal static readonly DependencyPropertyKey CanRemovePropertyKey = DependencyProperty.RegisterReadOnly(
        "CanRemove", typeof(bool), typeof(CollectionEditorControl),
        new FrameworkPropertyMetadata(OnCanXxxPropertyChanged));

    public bool CanRemove
    {
        get { return (bool)GetValue(CanRemovePropertyKey.DependencyProperty); }
        private set { SetValue(CanRemovePropertyKey, value); }
    }

    internal static readonly DependencyPropertyKey CanCopyPropertyKey = DependencyProperty.RegisterReadOnly(
        "CanCopy", typeof(bool), typeof(CollectionEditorControl),
        new FrameworkPropertyMetadata(OnCanXxxPropertyChanged));

    public bool CanCopy
    {
        get { return (bool)GetValue(CanCopyPropertyKey.DependencyProperty); }
        private set { SetValue(CanCopyPropertyKey, value); }
    }

    /// <summary>
    /// Raises CanExecuteChanged only on commands already created; a command still null is created
    /// later and reads the current flags on its first CanExecute query.
    /// </summary>
    private static void OnCanXxxPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CollectionEditorControl)d;
        control.actionCommand?.RaiseCanExecuteChanged();
        control.addNewCommand?.RaiseCanExecuteChanged();
        control.duplicateCommand?.RaiseCanExecuteChanged();
        control.removeCommand?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// The third metadata argument is a coerce callback, not a change callback, so the view and
    /// flags are rebuilt each time the value is coerced and before it is stored.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        "ItemsSource", typeof(IEnumerable), typeof(CollectionEditorControl),
        new FrameworkPropertyMetadata(default(IEnumerable), default(PropertyChangedCallback),
            OnItemsSourcePropertyChanging));

    public IEnumerable ItemsSource
    {
        get { return (IEnumerable)GetValue(ItemsSourceProperty); }
        set { SetValue(ItemsSourceProperty, value); }
    }

    internal static readonly DependencyPropertyKey ItemsCollectionViewPropertyKey = DependencyProperty.RegisterReadOnly(
        "ItemsCollectionView", typeof(CollectionView), typeof(CollectionEditorControl),
        new FrameworkPropertyMetadata(OnItemsCollectionViewPropertyChanged));

    public CollectionView ItemsCollectionView
    {
        get { return (CollectionView)GetValue(ItemsCollectionViewPropertyKey.DependencyProperty); }
        // The view is stored first, which runs the change callback that selects an item, and only
        // then gets the current filter predicate.
        private set
        {
            SetValue(ItemsCollectionViewPropertyKey, value);
            if (value != null)
            {
                value.Filter = CreateFilterPredicate(ItemsCollectionFilter);
            }
        }
    }

    /// <summary>
    /// Refreshes the view after an item's value is edited, so the filter, which tests each item's
    /// string form, is evaluated again.
    /// </summary>
    private void PropertyEditorOnPropertyItemValueChanged(object sender, Infragistics.Controls.Editors.PropertyItemEventArgs e)
    {
        ItemsCollectionView?.Refresh();
    }

    private string itemsCollectionFilter = "";
    /// <summary>
    /// Setting the filter replaces the view's predicate at once; before a view exists, the value is
    /// only kept and applied when the view is assigned.
    /// </summary>
    public string ItemsCollectionFilter
    {
        get { return itemsCollectionFilter; }
        set
        {
            itemsCollectionFilter = value;
            if (ItemsCollectionView != null)
            {
                ItemsCollectionView.Filter = CreateFilterPredicate(value);
            }
        }
    }

    /// <summary>
    /// Builds the view predicate: null or empty accepts everything; text with * or ? goes through
    /// IsLikeWildcard on the trimmed string form; other text is an ordinal, case-sensitive
    /// substring test, so "Ab" matches "xAby" but not "xaby". A null item becomes "" through the
    /// interpolation.
    /// </summary>
    private Predicate<object> CreateFilterPredicate(string filter)
    {
        if (string.IsNullOrEmpty(filter))
        {
            return x => true;
        }

        if (filter.ContainsAnyOf("*", "?"))
        {
            return x => $"{x}".Trim().IsLikeWildcard(filter);
        }

        return x => $"{x}".Contains(filter);
    }

    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
        "SelectedItem", typeof(object), typeof(CollectionEditorControl), new PropertyMetadata(default(object)));

    public object SelectedItem
    {
        get { return GetValue(SelectedItemProperty); }
        set { SetValue(SelectedItemProperty, value); }
    }

    private static object OnItemsSourcePropertyChanging(DependencyObject d, object basevalue)
    {
        var control = (CollectionEditorControl)d;
        var value = basevalue;
        CollectionView collectionView = null;
        // Flags and view are cleared first, so a null or unsupported value leaves every editing
        // command disabled.
        control.CanAddNew = false;
        control.CanRemove = false;
        control.CanCopy = false;
        control.ItemsCollectionView = null;
        if (value == null)
        {
            return null;
        }

        if (value is IList list)
        {
            // Only an IList gets a ListCollectionView, which every editing command requires;
            // CanCopy takes CanAddNewItem, meaning an existing object can be inserted, while
            // CanAddNew means a new one can be constructed.
            var collectionViewGeneric = new ListCollectionView(list);
            control.CanAddNew = collectionViewGeneric.CanAddNew;
            control.CanRemove = collectionViewGeneric.CanRemove;
            control.CanCopy = collectionViewGeneric.CanAddNewItem;
            collectionView = collectionViewGeneric;
        }
        else if (value is IEnumerable enumerable && enumerable is not string)
        {
            // Other non-string sequences get a read-only CollectionView, so all three flags stay
            // false.
            collectionView = new CollectionView(enumerable);
        }

        control.ItemsCollectionView = collectionView;
        // The view is null here only when the value is not a usable sequence; the exception leaves
        // the coerce callback and so fails the SetValue call.
        if (collectionView == null)
        {
            throw new NotSupportedException("The type " + value.GetType().Name +
                                            " is not supported by CollectionEditorControl");
        }

        return value;
    }

    private static void OnItemsCollectionViewPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        var control = (CollectionEditorControl)d;
        // A null or empty view clears the selection; otherwise the first item of the new view is
        // selected.
        if (e.NewValue is not CollectionView collectionView || collectionView.Count == 0)
        {
            control.SelectedItem = null;
            return;
        }

        control.SelectedItem = collectionView.GetItemAt(0);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Export and import read their extension and directories from this object, and
    /// LoadDefaultValues reads the default-files directory from it.
    /// </summary>
    public CollectionEditorOptions CollEditorOptions { get; set; } = new();

    public ObservableCollection<DefaultValueItem> DefaultValueItems { get; set; } = new();

    #endregion

    #region Public Commands

    private ActionCommand<string> actionCommand;

    /// <summary>
    /// The command parameter picks the action: "Import", "Export", "Copy" or "Paste"; any other
    /// string, or null, does nothing.
    /// </summary>
    public System.Windows.Input.ICommand ActionCommand => actionCommand ??= new ActionCommand<string>(
        action =>
        {
            if (action == "Import")
            {
                ImportByFileExecute();
            }

            if (action == "Export")
            {
                ExportByFileExecute();
            }

            if (action == "Copy")
            {
                CopySelectedToClipboardExecute();
            }

            if (action == "Paste")
            {
                ImportFromClipboardExecute();
            }
        },
        action =>
        {
            // Only Import is blocked, and only while the view cannot add new items; Export, Copy
            // and Paste report enabled at all times.
            if (!CanAddNew && action == "Import")
            {
                return false;
            }

            return true;
        });

    private ActionCommand addNewCommand;

    public System.Windows.Input.ICommand AddNewCommand => addNewCommand ??= new ActionCommand(() =>
    {
        if (ItemsCollectionView is not ListCollectionView list)
        {
            return;
        }

        // AddNew constructs the item through the view, and CommitNew ends the pending add so the
        // item becomes a normal member before it is selected.
        var newItem = list.AddNew();
        list.CommitNew();
        SelectedItem = newItem;
    }, () => CanAddNew);

    private ActionCommand duplicateCommand;

    public System.Windows.Input.ICommand DuplicateCommand => duplicateCommand ??= new ActionCommand(() =>
    {
        var selectedItem = SelectedItem;
        if (selectedItem == null)
        {
            return;
        }

        if (ItemsCollectionView is not ListCollectionView collView)
        {
            return;
        }

        // Duplicating stops quietly when the item cannot be cloned or the clone is null.
        if (!ObjectCloning.TryClone(selectedItem, out var clonedItem) || clonedItem == null)
        {
            return;
        }

        // With an IList source, the clone is inserted directly after the original, e.g. at index 3
        // when the selection sits at 2; Refresh then rebuilds the view from the list.
        if (ItemsSource is IList items)
        {
            int index = items.IndexOf(selectedItem);
            items.Insert(index + 1, clonedItem);
            collView.Refresh();
        }
        else
        {
            collView.AddNewItem(clonedItem);
            collView.CommitNew();
        }

        SelectedItem = clonedItem;
    }, () => CanAddNew);

    private ActionCommand removeCommand;

    public System.Windows.Input.ICommand RemoveCommand => removeCommand ??= new ActionCommand(() =>
    {
        if (ItemsCollectionView is not ListCollectionView list)
        {
            return;
        }

        if (SelectedItem is not { } selectedItem)
        {
            return;
        }

        // The neighbour is found before removal, because once removed the item is no longer in the
        // view to locate.
        var relativeItem = GetPreviousOrNextItem(selectedItem);
        list.Remove(selectedItem);
        SelectedItem = relativeItem;
    }, () => CanRemove);

    /// <summary>
    /// Walks the view in display order and returns the item after relativeItem, or the item before
    /// it when none follows. For A, B, C: B gives C, C gives B, and a lone A gives null.
    /// </summary>
    private object GetPreviousOrNextItem(object relativeItem)
    {
        object previousItem = null;
        object itemBefore = null;
        object itemAfter = null;
        bool found = false;
        var thisItemsCollectionView = ItemsCollectionView;
        if (thisItemsCollectionView == null)
        {
            return null;
        }

        foreach (var item in thisItemsCollectionView)
        {
            // Items are matched by reference, so an equal but different object is not treated as
            // the item sought.
            if (item == relativeItem)
            {
                found = true;
                itemBefore = previousItem;
                itemAfter = null;
            }
            else
            {
                previousItem = item;
                if (found && itemAfter == null)
                {
                    itemAfter = item;
                }
            }
        }

        return itemAfter ?? itemBefore;
    }

    private ActionCommand<string> defaultVaulesImportCommand;

    /// <summary>
    /// Takes a file path as the parameter and appends that file's items, then closes the
    /// default-values popup and unchecks its toggle button.
    /// </summary>
    public System.Windows.Input.ICommand DefaultVaulesImportCommand => defaultVaulesImportCommand ??=
        new ActionCommand<string>(filePath =>
        {
            if (filePath == null)
            {
                return;
            }

            ImportFromFile(filePath);

            if (DefaultValuesPopup.IsOpen)
            {
                DefaultValuesPopup.IsOpen = false;
                DefaultValuesToggleButton.IsChecked = false;
            }
        });
    #endregion

    #region Properties

    public Type ElementType { get; set; }

    #endregion

    #region Commands Methods

    /// <summary>
    /// Method to export
    /// </summary>
    private void ExportByFileExecute()
    {
        // With the default ".xml" extension the filter is "xml files|*.xml", and the suggested
        // name is the element type name, the literal "#Description#" and the current date in
        // yyyy-MM-dd form.
        var saveFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            DefaultExt = CollEditorOptions.DefaultExportImportExtension_E.TrimStart('.'),
            Filter = $"{CollEditorOptions.DefaultExportImportExtension_E.TrimStart('.')} files|*{CollEditorOptions.DefaultExportImportExtension_E}",
            FileName = $"{ElementType?.Name}_#Description#_{DateTime.Now.ToString("yyyy-MM-dd")}{CollEditorOptions.DefaultExportImportExtension_E}",
            InitialDirectory = InitialImportExportDirectoryGet()
        };

        if (saveFileDialog.ShowDialog().GetValueOrDefault())
        {
            try
            {
                // The items are written to a temporary file first, and an existing file is only
                // replaced once that succeeded. Errors are shown to the user.
                var tempFile = Path.GetTempFileName();
                // Serializes ItemsSource using its runtime type; import reads the file back as a
                // list of ElementType.
                SerializeObjectToXmlFile(ItemsSource, ItemsSource.GetType(), tempFile);
                if (File.Exists(saveFileDialog.FileName))
                {
                    File.Delete(saveFileDialog.FileName);
                }
                File.Move(tempFile, saveFileDialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Export failed!");
            }
        }
    }

    /// <summary>
    /// Method to copy the selected items to the clipboard
    /// </summary>
    private void CopySelectedToClipboardExecute()
    {
        try
        {
            // Copies the items selected in the ListBox element, not just SelectedItem; an empty
            // selection copies nothing.
            if (ListBox.SelectedItems==null || ListBox.SelectedItems.Count == 0)
            {
                return;
            }

            if (ElementType == null)
            {
                return;
            }

            var listType = ElementType.GenerateGenericListType();
            if (listType == null)
            {
                return;
            }

            // The selection is copied into a fresh list of the generic list type, so the clipboard
            // XML has the same shape that Paste and import deserialize.
            var list = (IList)Activator.CreateInstance(listType);
            foreach (var selectedItem in ListBox.SelectedItems)
            {
                list.Add(selectedItem);
            }

            Clipboard.SetText(SerializeObjectToXml(list, listType));
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Method to import
    /// </summary>
    private void ImportByFileExecute()
    {
        var openFileDialog = new Microsoft.Win32.OpenFileDialog
        {
            DefaultExt = CollEditorOptions.DefaultExportImportExtension_E.TrimStart('.'),
            Filter = $"{CollEditorOptions.DefaultExportImportExtension_E.TrimStart('.')} files|*{CollEditorOptions.DefaultExportImportExtension_E}",
            InitialDirectory = InitialImportExportDirectoryGet()
        };

        if (openFileDialog.ShowDialog().GetValueOrDefault())
        {
            ImportFromFile(openFileDialog.FileName);
        }
    }

    /// <summary>
    /// Deserializes the file as a list of ElementType and appends its items to the collection; any
    /// exception here ends the import without a message.
    /// </summary>
    private void ImportFromFile(string file_DPNE_p)
    {
        if (File.Exists(file_DPNE_p))
        {
            try
            {
                if (ElementType == null)
                {
                    return;
                }

                var listType = ElementType.GenerateGenericListType();
                if (listType == null)
                {
                    return;
                }

                var obj = DeserializeObjectFromXmlFile(file_DPNE_p, listType);
                if (obj!=null)
                {
                    ListObjectToControlSet(obj, true);
                }
            }
            catch (Exception ex)
            {
            }
        }
        else
        {
            // Only a missing file is reported to the user.
            MessageBox.Show("File does not exist: \r\n[" + file_DPNE_p + "]", "File does not exist!");
        }
    }

    /// <summary>
    /// Pastes clipboard text by deserializing it as a list of ElementType and appending the items;
    /// text that is not matching XML throws and is ignored.
    /// </summary>
    private void ImportFromClipboardExecute()
    {
        if (Clipboard.ContainsText())
        {
            try
            {
                if (ElementType == null)
                {
                    return;
                }

                var listType = ElementType.GenerateGenericListType();
                if (listType == null)
                {
                    return;
                }

                var text = Clipboard.GetText();
                var obj = DeserializeObjectFromXml(text, listType);
                if (obj != null)
                {
                    ListObjectToControlSet(obj, true);
                }
            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Picks the dialog start folder in order: DefaultImportExportDir_DP if it exists, then the
    /// JobMgr_Root_DP environment variable if it is set and exists, else the application base
    /// directory.
    /// </summary>
    private string InitialImportExportDirectoryGet()
    {
        string directory = string.Empty;

        if (Directory.Exists(CollEditorOptions.DefaultImportExportDir_DP))
        {
            directory = CollEditorOptions.DefaultImportExportDir_DP;
        }
        else
        {
            var rootDirEnvVar = Environment.GetEnvironmentVariable("JobMgr_Root_DP");
            if (!string.IsNullOrEmpty(rootDirEnvVar) && Directory.Exists(rootDirEnvVar))
            {
                directory = rootDirEnvVar;
            }
            else
            {
                directory = AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        return directory;
    }

    /// <summary>
    /// Setzt ein Liste in die ItemsSource
    /// </summary>
    private void ListObjectToControlSet(object listObj, bool append_p = false)
    {
        // Needs a ListCollectionView and an IList of items; in any other case nothing changes.
        if (ItemsCollectionView is not ListCollectionView list)
        {
            return;
        }

        if (listObj is not IList sourceList)
        {
            return;
        }

        if (append_p)
        {
            // Append mode adds each item through the view with AddNewItem and commits it at once,
            // so the items land at the end of the source list.
            foreach (var sourceItem in sourceList)
            {
                list.AddNewItem(sourceItem);
                list.CommitNew();
            }
        }
        else
        {
            // Without append, the list becomes the new ItemsSource, which runs the coerce callback
            // again and builds a new view.
            ItemsSource = sourceList;
        }

        list.Refresh();
    }

    /// <summary>
    /// These four helpers pair up: text for the clipboard, files for export and import, each using
    /// an XmlSerializer for the type passed in.
    /// </summary>
    private string SerializeObjectToXml(object obj, Type type)
    {
        var serializer = new System.Xml.Serialization.XmlSerializer(type);

        using var sw = new StringWriter();
        serializer.Serialize(sw, obj);
        return sw.ToString();
    }

    private object DeserializeObjectFromXml(string xml, Type type)
    {
        var serializer =
            new System.Xml.Serialization.XmlSerializer(type);

        using var sr = new StringReader(xml);
        return serializer.Deserialize(sr);
    }

    private void SerializeObjectToXmlFile(object obj, Type type, string fileName)
    {
        var serializer = new System.Xml.Serialization.XmlSerializer(type);
        // The writer is disposed when the method returns, which flushes and closes the file before
        // the export moves it.
        using var sw = new StreamWriter(fileName);
        serializer.Serialize(sw, obj);
    }

    private object DeserializeObjectFromXmlFile(string fileName, Type type)
    {
        var serializer =
            new System.Xml.Serialization.XmlSerializer(type);

        using var sr = new StreamReader(fileName);
        return serializer.Deserialize(sr);
    }

    #endregion

    public CollectionEditorControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Adds one DefaultValueItem for each file with the configured extension at the top level of
    /// DefaultFilesDir_DP_p; the list is not cleared first, so a second call adds the files again.
    /// </summary>
    public void LoadDefaultValues()
    {
        var dir = CollEditorOptions.DefaultFilesDir_DP_p;
        var ext = CollEditorOptions.DefaultExportImportExtension_E;
        if (Directory.Exists(dir))
        {
            var files = Directory.GetFiles(dir, "*" + ext, SearchOption.TopDirectoryOnly);
            foreach (var filePath in files)
            {
                // The button text is the file name without its extension, with underscores turned
                // into spaces: "Base_Values.xml" shows as "Base Values".
                var fileName = Path.GetFileNameWithoutExtension(filePath).Replace("_", " ");
                DefaultValueItems.Add(new DefaultValueItem
                {
                    ButtonText = fileName,
                    FilePath = filePath
                });
            }
        }
    }
}

/// <summary>
/// Plain settings fields read by the control's export, import and default-value code.
/// </summary>
public class CollectionEditorOptions
{
    public double? NameColumnWidth;

    /// <summary>
    /// Includes the leading dot; code that needs it without the dot trims it off.
    /// </summary>
    public string DefaultExportImportExtension_E = ".xml";

    /// <summary>
    /// The import/export dialogs start in this directory only when it exists; otherwise they use
    /// the fallbacks in InitialImportExportDirectoryGet.
    /// </summary>
    public string DefaultImportExportDir_DP = "";

    public string DefaultFilesDir_DP_p = "";
}
