using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace RenlaRa.Desktop.Collections;

/// <summary>
/// An observable collection whose whole content can be swapped at once, raising a single reset
/// notification instead of one change per item.
/// </summary>
public class BatchObservableCollection<T> : ObservableCollection<T>
{
    /// <summary>
    /// Replaces every item with <paramref name="items"/> and raises one reset notification.
    /// </summary>
    public void ReplaceAll(IEnumerable<T> items)
    {
        var newItems = items.ToList();
        CheckReentrancy();
        Items.Clear();
        foreach (var item in newItems)
            Items.Add(item);

        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
