/*
 * Forwards pointer presses on category rows of the tree to the management view model's select
 * command.
 */
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.Categories;

namespace RenlaRa.Desktop.Controls;

public partial class CategoryTreeView : UserControl
{
    public CategoryTreeView()
    {
        InitializeComponent();
    }

    private void OnCategoryPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses on other node types, or from senders that are not Borders, are ignored.
        if (sender is not Border { DataContext: CategoryTreeItemViewModel { NodeType: CategoryTreeNodeType.Category } item })
        {
            return;
        }

        if (DataContext is CategoryManagementViewModel viewModel)
        {
            viewModel.SelectCategoryItemCommand.Execute(item);
            // Set only after the command runs, so the press stops bubbling.
            e.Handled = true;
        }
    }
}
