using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;


namespace PLMPerformanceAnalytics.ViewModels {

  /// <summary>
  /// Thread-safe observable collection class that allows adding ranges of items in a thread-safe way and guarantees the uniqueness of items by checking for duplicate IDs in a thread-safe way.
  /// </summary>
  /// <typeparam name="T">The type of the elements in the collection.</typeparam>
  /// <typeparam name="TId">The type of the IDs of the elements in the collection.</typeparam>
  public class AddRangeObservableCollection<T, TId> : ObservableCollection<T>
    where TId : notnull {

    /// <summary>
    /// Initializes a new instance of the <see cref="AddRangeObservableCollection{T, TId}"/> class.
    /// </summary>
    /// <param name="elements">The collection of elements.</param>
    /// <param name="getItemIdFunc">A function that returns the id of an item.</param>
    /// <param name="idComparer">The comparer used for ids.</param>
    /// <param name="skipDuplicates">if set to <c>true</c>, elements with duplicate ids will be skipped silently.</param>
    /// <param name="dispatcher">The dispatcher for the current thread.</param>
    /// <exception cref="System.ArgumentNullException">getItemIdFunc</exception>
    /// <exception cref="System.InvalidOperationException">Cannot add item with duplicate itemId {itemId}.</exception>
    public AddRangeObservableCollection(IEnumerable<T> elements, Func<T, TId> getItemIdFunc, IEqualityComparer<TId>? idComparer = null, bool skipDuplicates = false, Dispatcher? dispatcher = null)
      : this(InitializeCollection(elements, getItemIdFunc, idComparer, skipDuplicates)) {
      // Falls back to the application's dispatcher. With no Application this is null, and changes
      // then run on the calling thread unmarshalled.
      this.dispatcher = dispatcher ?? Application.Current?.Dispatcher;
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="AddRangeObservableCollection{T, TId}"/> class.
    /// </summary>
    /// <param name="args">The arguments.</param>
    private AddRangeObservableCollection((List<T> items, HashSet<TId> idCache, Func<T, TId> getItemIdFunc, IEqualityComparer<TId> idComparer, bool skipDuplicates) args)
      : base(args.items) {
      idCache = args.idCache;
      getItemIdFunc = args.getItemIdFunc;
      idComparer = args.idComparer;
      skipDuplicates = args.skipDuplicates;
    }


    /// <summary>
    /// Seeds the id cache from the initial elements, and a null sequence gives an empty collection.
    /// When skipping, the first item with a given id wins: ids [1, 2, 1] keep the first two items.
    /// </summary>
    private static (List<T> items, HashSet<TId> idCache, Func<T, TId> getItemIdFunc, IEqualityComparer<TId> idComparer, bool skipDuplicates) InitializeCollection(IEnumerable<T>? elements, Func<T, TId> getItemIdFunc, IEqualityComparer<TId>? idComparer = null, bool skipDuplicates = false) {
      if (getItemIdFunc is null) throw new ArgumentNullException(nameof(getItemIdFunc));
      idComparer ??= EqualityComparer<TId>.Default;
      HashSet<TId> idCache = new HashSet<TId>(idComparer);
      List<T> items = [];

      foreach (T item in elements ?? Array.Empty<T>()) {
        TId itemId = getItemIdFunc(item);
        if (idCache.Add(itemId)) {
          items.Add(item);
        }
        else if (!skipDuplicates) {
          throw new InvalidOperationException($"Cannot add item with duplicate itemId {itemId}");
        }
      }

      return (items, idCache, getItemIdFunc, idComparer, skipDuplicates);
    }


    /// <summary>
    /// Insert <paramref name="item" /> into the <see cref="T:System.Collections.Generic.IList`1" /> at the specified <paramref name="index" />.
    /// </summary>
    /// <param name="index">Index.</param>
    /// <param name="item">Item.</param>
    protected override void InsertItem(int index, T item) {
      // Calls from other threads are re-run synchronously on the dispatcher thread, so every id
      // check and change happens on one thread.
      if (dispatcher is not null && !dispatcher.CheckAccess()) {
        dispatcher.Invoke(() => {
          InsertItem(index, item);
        }, DispatcherPriority.DataBind);
        return;
      }

      TId itemId = getItemIdFunc(item);
      // The id is reserved before inserting and released if the base insert throws, so the cache
      // and the list stay in step.
      if (!idCache.Add(itemId)) {
        if (skipDuplicates) return;
        throw new InvalidOperationException($"Cannot add item with duplicate itemId {itemId}");
      }

      try {
        base.InsertItem(index, item);
      }
      catch {
        idCache.Remove(itemId);
        throw;
      }
    }


    /// <summary>
    /// Removes the <see cref="T:System.Collections.Generic.IList`1" /> item at the specified <paramref name="index" />.
    /// </summary>
    /// <param name="index">Index.</param>
    protected override void RemoveItem(int index) {
      if (dispatcher is not null && !dispatcher.CheckAccess()) {
        dispatcher.Invoke(() => {
          RemoveItem(index);
        }, DispatcherPriority.DataBind);
        return;
      }

      // The id is read first, because the item is gone from this index after the removal.
      T item = Items[index];
      TId itemId = getItemIdFunc(item);
      base.RemoveItem(index);
      idCache.Remove(itemId);
    }


    /// <summary>
    /// Replaces the element at the specified position in a collection with the specified element.
    /// </summary>
    /// <param name="index">Index.</param>
    /// <param name="item">Item.</param>
    protected override void SetItem(int index, T item) {
      if (dispatcher is not null && !dispatcher.CheckAccess()) {
        dispatcher.Invoke(() => {
          SetItem(index, item);
        }, DispatcherPriority.DataBind);
        return;
      }

      T oldItem = Items[index];
      TId oldItemId = getItemIdFunc(oldItem);
      TId newItemId = getItemIdFunc(item);
      // Ids are compared with the collection's comparer. Replacing an item with one of the same id
      // leaves the cache unchanged; only a changed id that is already present is refused.
      bool idChanged = !idComparer.Equals(newItemId, oldItemId);
      if (idChanged && idCache.Contains(newItemId)) {
        if (skipDuplicates) return;
        throw new InvalidOperationException($"Cannot add item with duplicate itemId {newItemId}");
      }

      base.SetItem(index, item);
      if (idChanged) {
        idCache.Remove(oldItemId);
        idCache.Add(newItemId);
      }
    }


    /// <summary>
    /// Removes all items from the collection.
    /// </summary>
    protected override void ClearItems() {
      if (dispatcher is not null && !dispatcher.CheckAccess()) {
        dispatcher.Invoke(ClearItems);
        return;
      }

      base.ClearItems();
      idCache.Clear();
    }


    /// <summary>
    /// Add a range of items into the collection.
    /// </summary>
    /// <param name="items">Items to be added into the collection.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="items" /> is null.</exception>
    /// <exception cref="System.InvalidOperationException">Cannot add item with duplicate itemId {itemId}</exception>
    /// <exception cref="System.InvalidOperationException">
    /// Cannot change list while enumerating an observable collection
    /// or<br />
    /// The collection does not support adding items.
    /// </exception>
    public void AddRange(IEnumerable<T> items) {
      if (items == null) {
        throw new ArgumentNullException(nameof(items));
      }

      if (dispatcher is not null && !dispatcher.CheckAccess()) {
        // An IList input is passed as is. Any other sequence is copied on the calling thread
        // before it is marshalled.
        IList<T> snapshot = items as IList<T> ?? items.ToList();
        dispatcher.Invoke(() => {
          AddRange(snapshot);
        }, DispatcherPriority.DataBind);
        return;
      }

      // Throws if a CollectionChanged handler tries to modify the collection while handling an
      // event.
      CheckReentrancy();

      List<T> snapshotList = items.ToList();
      int inputCount = snapshotList.Count;
      if (inputCount == 0) {
        return;
      }

      List<T> itemsToInsert = new List<T>(inputCount);
      HashSet<TId> seenIds = new HashSet<TId>(inputCount, idComparer);

      foreach (T item in snapshotList) {
        TId itemId = getItemIdFunc(item);
        // Refuses ids already in the collection and repeats within the input. With {1} present and
        // input [2, 3, 2, 1]: skipping inserts [2, 3]. Otherwise the second 2 throws before
        // anything is added.
        if (idCache.Contains(itemId) || !seenIds.Add(itemId)) {
          if (!skipDuplicates) {
            throw new InvalidOperationException($"Cannot add item with duplicate itemId {itemId}");
          }
          continue;
        }

        itemsToInsert.Add(item);
      }

      if (itemsToInsert.Count == 0) {
        return;
      }

      int startingIndex = Count;
      // Items are written to the underlying list directly, so one notification covers the whole
      // range.
      if (this.Items is List<T> concreteItems) {
        concreteItems.AddRange(itemsToInsert);
      }
      else {
        foreach (T item in itemsToInsert) {
          Items.Add(item);
        }
      }

      // seenIds holds exactly the accepted ids, because cached ids short-circuit before
      // seenIds.Add is called.
      foreach (TId itemId in seenIds) {
        idCache.Add(itemId);
      }

      // A single Add event carries all new items and their starting index. Handlers cannot change
      // the collection while it is raised.
      using (BlockReentrancy()) {
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, itemsToInsert, startingIndex));
      }
    }


    private readonly Func<T, TId> getItemIdFunc;
    private readonly IEqualityComparer<TId> idComparer;
    private readonly HashSet<TId> idCache;
    private readonly bool skipDuplicates;
    private readonly Dispatcher? dispatcher;

  }

}
