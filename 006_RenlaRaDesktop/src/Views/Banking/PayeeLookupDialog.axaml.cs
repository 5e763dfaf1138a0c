/*
 * Avalonia dialog that sizes and places itself against its owner window when opened, and closes
 * when its view model asks. The view model is tracked across DataContext changes so the close
 * handler moves from the old one to the new one. On closing, the handler is detached and the view
 * model is cleaned up.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Banking;

namespace RenlaRa.Desktop.Views.Banking;

public partial class PayeeLookupDialog : Window
{
    /// <summary>
    /// Kept so the close handler can be detached later.
    /// </summary>
    private PayeeLookupDialogViewModel? _viewModel;

    public PayeeLookupDialog()
    {
        InitializeComponent();

    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        PositionRelativeToOwner();
    }

    private void PositionRelativeToOwner()
    {
        if (Owner is not Window owner)
            return;

        // Height is 80% of the owner's, but at least 500: an owner of 800 gives 640.
        var dialogHeight = Math.Max(500, owner.Height * 0.8);

        var ownerPos = owner.Position;
        var scaling = owner.Screens?.Primary?.Scaling ?? 1.0;
        // The logical width gap is scaled to pixels, which centres the dialog horizontally and
        // places it 60 units below the owner's top.
        var x = ownerPos.X + (int)((owner.Width - Width) / 2 * scaling);
        var y = ownerPos.Y + (int)(60 * scaling);

        var screen = owner.Screens?.ScreenFromWindow(owner) ?? owner.Screens?.Primary;
        if (screen is not null)
        {
            var workArea = screen.WorkingArea;
            // Logical space left below the dialog's top; capping the height to it can take it
            // below 500.
            var availableHeight = workArea.Height / scaling - 60 - (ownerPos.Y - workArea.Y) / scaling;
            if (dialogHeight > availableHeight)
                dialogHeight = availableHeight;
        }

        Height = dialogHeight;
        Position = new PixelPoint(x, y);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        // Detaching first avoids a double subscription when DataContext is set again.
        if (_viewModel is not null)
            _viewModel.CloseRequested -= OnCloseRequested;

        if (DataContext is PayeeLookupDialogViewModel vm)
        {
            _viewModel = vm;
            vm.OwnerWindow = this;
            vm.CloseRequested += OnCloseRequested;
        }
        else
        {
            _viewModel = null;
        }
    }

    private void OnCloseRequested(object? sender, EventArgs e)
    {
        Close();
    }
    protected override void OnClosing(WindowClosingEventArgs e)
    {
        if (_viewModel is not null)
        {
            _viewModel.CloseRequested -= OnCloseRequested;
            // Cleanup runs on every close, whether the view model or the user started it.
            _viewModel.Cleanup();
        }
        base.OnClosing(e);
    }
}
