/*
 * Handles the banking center view's drag, click, focus and key events and passes their results to
 * the view model or the shell. A dropped or browsed statement file goes through one staging call,
 * BankingCenterViewModel.StageSelectedStatementFile. Dropped files must also have a .csv, .txt or
 * .pdf extension. The month review button changes the section on the window's
 * ApplicationShellViewModel. The remaining handlers keep AutoCompleteBox drop-downs open and
 * focused.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.VisualTree;
using RenlaRa.Desktop.ViewModels.Banking;
using RenlaRa.Desktop.ViewModels.Shell;
using RenlaRa.Desktop.Views.BankSync;
using System;
using System.Linq;
namespace RenlaRa.Desktop.Views.Banking
{
    public partial class BankingCenterView : UserControl
    {
        private static readonly FuncTemplate<Control> BankSetupWizardTemplate =
            new(() => new BankSetupWizard());

        private static readonly FuncTemplate<Panel?> HorizontalPanelTemplate =
            new(() => new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 });

        public BankingCenterView()
        {
            InitializeComponent();
        }

        private void ImportDrop_DragOver(object? sender, DragEventArgs e)
        {
            // The drop target offers Copy only when the payload carries file names, so other
            // dragged data is refused before release.
            e.DragEffects = e.Data.Contains(DataFormats.FileNames)
                ? DragDropEffects.Copy
                : DragDropEffects.None;

            e.Handled = true;
        }

        private void ImportDrop_Drop(object? sender, DragEventArgs e)
        {
            // Without a BankingCenterViewModel there is nothing to stage into, so the drop is left
            // unhandled.
            if (DataContext is not BankingCenterViewModel viewModel ||
                !e.Data.Contains(DataFormats.FileNames))
            {
                return;
            }

            // Only the first importable file is taken. Dropping report.xlsx with jan.CSV stages
            // jan.CSV, and a drop with no matching extension does nothing.
            string? path = e.Data.GetFileNames()?.FirstOrDefault(IsImportablePath);
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            viewModel.StageSelectedStatementFile(path);
            e.Handled = true;
        }

        private async void StatementFileBrowse_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is not BankingCenterViewModel viewModel)
            {
                return;
            }

            // The current SelectedInputPath is passed to the dialog. A null or blank result leaves
            // the staged file unchanged.
            string? path = await StatementFileDialogService.PickStatementFileAsync(viewModel.SelectedInputPath);
            if (!string.IsNullOrWhiteSpace(path))
            {
                viewModel.StageSelectedStatementFile(path);
            }
        }

        private static bool IsImportablePath(string path)
        {
            // The comparison ignores case, so statement.PDF passes. A path with no extension gets
            // an empty extension and fails.
            string extension = System.IO.Path.GetExtension(path);
            return extension.Equals(".csv", StringComparison.OrdinalIgnoreCase) ||
                   extension.Equals(".txt", StringComparison.OrdinalIgnoreCase) ||
                   extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase);
        }

        private void MonthReview_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // If the view is not hosted in a Window, or the window's DataContext is another type,
            // the click does nothing.
            var shellNav = (this.VisualRoot as Avalonia.Controls.Window)?.DataContext as ApplicationShellViewModel;
            if (shellNav is not null)
            {
                shellNav.SelectedSection = ShellSection.MonthReview;
            }
        }

        private void TabComboBox_GotFocus(object? sender, GotFocusEventArgs e)
        {
            if (sender is AutoCompleteBox autoComplete)
            {
                autoComplete.IsDropDownOpen = true;
            }
        }

        private void TabComboBox_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is AutoCompleteBox autoComplete)
            {
                // Focus is taken before the drop-down opens. Marking the event handled stops the
                // press from going on to other handlers.
                autoComplete.Focus();
                autoComplete.IsDropDownOpen = true;
                e.Handled = true;
            }
        }

        private void TabComboBox_DropDownOpened(object? sender, EventArgs e)
        {
            if (sender is AutoCompleteBox autoComplete)
            {
                // Posting at Input priority delays the refocus until pending input has been
                // processed, so focus lands back on the box after the drop-down opens.
                Avalonia.Threading.Dispatcher.UIThread.Post(() => autoComplete.Focus(), Avalonia.Threading.DispatcherPriority.Input);
            }
        }

        private void AutoCompleteBox_KeyDown(object? sender, KeyEventArgs e)
        {
            if (sender is AutoCompleteBox autoComplete)
            {
                if (e.Key == Key.Enter)
                {
                    // With the drop-down closed, Enter stores the text in Tag and selects all of
                    // the inner TextBox's text so the next keystroke replaces it. With the
                    // drop-down open, Enter only restores focus once pending input has run.
                    if (!autoComplete.IsDropDownOpen)
                    {
                        autoComplete.Tag = autoComplete.Text;
                        autoComplete.Focus();
                        var textBox = autoComplete.GetVisualDescendants().OfType<TextBox>().FirstOrDefault();
                        if (textBox is not null)
                        {
                            textBox.SelectAll();
                        }
                    }
                    else
                    {
                        Avalonia.Threading.Dispatcher.UIThread.Post(() => autoComplete.Focus(), Avalonia.Threading.DispatcherPriority.Input);
                    }
                    e.Handled = true;
                }
            }
        }
    }
}
