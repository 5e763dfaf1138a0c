/*
 * Code-behind for the new-file wizard view: once loaded, it gives its view model the top-level
 * window, and pressing Enter runs the view model's next command unless focus is in a multi-line
 * text box.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Welcome;

namespace RenlaRa.Desktop.Views.Welcome;

public partial class NewFileWizard : UserControl
{
    public NewFileWizard()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // The top level is only available once the control is attached, so it is fetched here
        // rather than in the constructor.
        if (DataContext is NewFileWizardViewModel vm)
            vm.TopLevel = TopLevel.GetTopLevel(this);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);

        if (e.Key == Key.Enter)
        {
            if (DataContext is NewFileWizardViewModel vm)
            {
                var focused = TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement();
                // In a text box that accepts returns, Enter inserts a newline, so the wizard does
                // not advance.
                if (focused is TextBox { AcceptsReturn: true })
                    return;

                if (vm.CanGoNext && vm.NextCommand.CanExecute(null))
                {
                    vm.NextCommand.Execute(null);
                    // Marking the event handled keeps Enter from bubbling to parent controls.
                    e.Handled = true;
                }
            }
        }
    }
}
