namespace RenlaRa.Desktop.Views.Budgets;

using Avalonia.Controls;

/// <summary>
/// A dialog for displaying budget alerts.
/// </summary>
public partial class BudgetAlertDialog : UserControl
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BudgetAlertDialog" /> class.
	/// </summary>
	public BudgetAlertDialog()
	{
		// Loads the AXAML layout, whose compiled bindings expect a BudgetAlertViewModel as
		// DataContext.
		this.InitializeComponent();
	}
}
