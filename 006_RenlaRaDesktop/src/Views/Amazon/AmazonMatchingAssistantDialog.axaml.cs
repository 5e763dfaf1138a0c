/*
 * Wires the window to the matching assistant view model: it subscribes to the view model's close
 * request when that model becomes the data context, limits the window height when it opens, and
 * unsubscribes and runs the stop command when it closes.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Amazon;

namespace RenlaRa.Desktop.Views.Amazon;

public partial class AmazonMatchingAssistantDialog : Window
{
    public AmazonMatchingAssistantDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is AmazonMatchingAssistantViewModel vm)
            vm.CloseRequested += OnCloseRequested;
    }

    private void OnCloseRequested(object? sender, EventArgs e) => Close();

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        // Cap height to 70% of screen height
        var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
        if (screen is not null)
        {
            // WorkingArea is in physical pixels, so dividing by Scaling converts it to the same
            // units as Height, for example 2160 / 1.5 * 0.7 = 1008.
            var maxHeight = (int)(screen.WorkingArea.Height / screen.Scaling * 0.7);
            if (Height > maxHeight)
                Height = maxHeight;
        }
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // Stop any running session when the window closes
        if (DataContext is AmazonMatchingAssistantViewModel vm)
        {
            vm.CloseRequested -= OnCloseRequested;
            vm.StopCommand.Execute(null);
        }
        base.OnClosing(e);
    }
}
