/*
 * Code-behind for a report view that starts the allocation view model's async initialization
 * whenever that model becomes the data context, and passes grid sort requests to the report view
 * model.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class AssetAllocationReport : UserControl
{
	public AssetAllocationReport()
	{
		InitializeComponent();
	}

	protected override void OnDataContextChanged(EventArgs e)
	{
		base.OnDataContextChanged(e);
		if (DataContext is AssetAllocationReportViewModel vm)
			vm.InitializeAsync();
	}

	private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
	{
		if (DataContext is ReportViewModelBase vm)
			vm.HandleColumnSort(e.Column.SortMemberPath);
		// Marking the event handled stops the grid's built-in sort, so row order comes only from
		// the view model.
		e.Handled = true;
	}
}
