using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Views.Transactions;

public partial class TransactionListView : UserControl
{
    // The row whose cells the grid is editing; the key handlers save or revert it.
    private TransactionRowViewModel? _editingRow;

    public TransactionListView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Starting to edit another row first saves the row left behind; the new row gets the category
    /// list its category editor offers and remembers its values for Esc.
    /// </summary>
    private void TransactionGrid_BeginningEdit(object? sender, DataGridBeginningEditEventArgs e)
    {
        if (e.Row.DataContext is not TransactionRowViewModel row || row.IsSplitLineDisplay)
            return;

        if (_editingRow is not null && _editingRow != row && _editingRow.IsDirty)
            SavePreviousRow(_editingRow);

        if (_editingRow != row)
        {
            _editingRow = row;
            row.BeginEdit();
            if (DataContext is TransactionListViewModel vm)
                vm.PopulateCategoriesForRow(row);
        }
    }

    /// <summary>
    /// Committing a row saves it when something changed; cancelling leaves the reverted row alone.
    /// </summary>
    private void TransactionGrid_RowEditEnded(object? sender, DataGridRowEditEndedEventArgs e)
    {
        if (e.Row.DataContext is not TransactionRowViewModel row || row != _editingRow)
            return;

        if (e.EditAction == DataGridEditAction.Commit && row.IsDirty)
            SavePreviousRow(row);

        _editingRow = null;
    }
}
