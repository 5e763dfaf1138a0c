/*
 * Holds the selectable categories that share one parent name, in an observable collection for
 * binding.
 */
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Welcome
{
    public class CategoryGroup
    {
        public string ParentName { get; init; } = string.Empty;
        public ObservableCollection<CategorySelectionItem> Categories { get; init; } = new();
    }
}
