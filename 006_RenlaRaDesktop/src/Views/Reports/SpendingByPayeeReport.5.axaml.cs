using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByPayeeReport : UserControl
{
}
