/*
 * Shows a modal window for marking a bill reminder as paid and connects its view model to the
 * window. ShowAsync builds the view model and gives it a callback that opens a match dialog. It
 * closes the window once DialogResult turns true, runs InitializeAsync before the window appears,
 * and returns DialogResult after the window closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform;
using MediatR;
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Desktop.ViewModels.Bills;

namespace RenlaRa.Desktop.Views.Bills;

public partial class MarkBillPaidDialog : Window
{
    public MarkBillPaidDialog()
    {
        InitializeComponent();
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
        if (screen != null)
        {
            // Caps height at 70% of the working area in device-independent units; 2160 pixels at
            // scaling 2 gives 1080, so the cap is 756.
            var maxHeight = (int)(screen.WorkingArea.Height / screen.Scaling * 0.7);
            if (Height > maxHeight)
                Height = maxHeight;
        }
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();

    public static async Task<bool> ShowAsync(Window owner, IMediator mediator, BillReminderDto bill)
    {
        var vm = new MarkBillPaidDialogViewModel(mediator, bill);

        var dialog = new MarkBillPaidDialog { DataContext = vm };

        vm.ShowMatchDialog = async (accountName, paymentDate, payee, amount, candidates) =>
        {
            var result = await BillPaymentMatchDialog.ShowAsync(
                dialog, accountName, paymentDate, payee, amount, candidates);

            // The caller gets the chosen transaction id, null to create a new one, or
            // OperationCanceledException for any other decision.
            return result.Decision switch
            {
                BillPaymentMatchDecision.LinkToExisting => result.LinkedTransactionId,
                BillPaymentMatchDecision.CreateNew => null,
                _ => throw new OperationCanceledException()
            };
        };

        vm.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(MarkBillPaidDialogViewModel.DialogResult) && vm.DialogResult)
                dialog.Close();
        };

        await vm.InitializeAsync();
        await dialog.ShowDialog(owner);

        // Closing through OnCloseClick leaves DialogResult unset, so the result stays false unless
        // the view model set it.
        return vm.DialogResult;
    }
}
