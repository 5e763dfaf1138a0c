/*
 * Describes one category a user can tick: an observable selection flag plus fixed, init-only
 * details such as path, type, usage and presets.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Desktop.ViewModels.Welcome
{
    public partial class CategorySelectionItem : ObservableObject
    {
        /// <summary>
        /// The toolkit generates an IsSelected property that raises change notifications.
        /// </summary>
        [ObservableProperty]
        private bool _isSelected;

        public string ParentName { get; init; } = string.Empty;
        public string Name { get; init; } = string.Empty;
        public string FullPath { get; init; } = string.Empty;
        public CategoryType Type { get; init; } = CategoryType.Expense;
        public CategoryUsageType UsageType { get; init; } = CategoryUsageType.Either;
        public CategoryPreset IncludedInPresets { get; init; }
    }
}
