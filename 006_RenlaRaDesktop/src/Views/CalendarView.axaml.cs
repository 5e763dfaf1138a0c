using Avalonia.Controls;

namespace RenlaRa.Desktop.Views;

public partial class CalendarView : UserControl
{
}
