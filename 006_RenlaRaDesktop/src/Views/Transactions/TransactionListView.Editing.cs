using System;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Desktop.Services.Export;
using RenlaRa.Desktop.Views.Export;

namespace RenlaRa.Desktop.Views.Transactions;

public partial class TransactionListView : UserControl
{
    // The row whose cells the grid is editing; the key handlers save or revert it.
    private TransactionRowViewModel? _editingRow;

    public TransactionListView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    /// <summary>
    /// Hands the view model the save-path and custom-export dialogs its export commands ask for,
    /// as the banking centre's view does.
    /// </summary>
    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is not TransactionListViewModel vm)
            return;

        vm.RequestExportFilePath = (name, format) =>
            ExportFileDialog.RequestSavePathAsync(TopLevel.GetTopLevel(this), name, format);
        vm.RequestCustomExport = async (dataSource, count) =>
        {
            if (TopLevel.GetTopLevel(this) is not Window window) return null;
            return await CustomExportDialog.ShowAsync(window, dataSource, count);
        };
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
