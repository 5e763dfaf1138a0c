/*
 * Avalonia user control whose constructor only loads its paired XAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Settings;

public partial class SettingsShell : UserControl
{
	public SettingsShell()
	{
		InitializeComponent();
	}
}
