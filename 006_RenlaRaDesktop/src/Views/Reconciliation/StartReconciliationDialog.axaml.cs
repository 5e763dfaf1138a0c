using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reconciliation;

/// <summary>
/// Dialog for starting a new reconciliation by selecting a statement file.
/// </summary>
public partial class StartReconciliationDialog : UserControl;
