/*
 * Lets the user choose which installment-draft candidates to turn into draft invoices for one
 * recurring-invoice line item. Each candidate becomes a row with a selection flag. On confirm, the
 * selected invoice ids are sent in a single command through the mediator. The owner learns the
 * outcome through the Completed or Cancelled callbacks, which it must assign before the commands
 * run.
 */
namespace RenlaRa.Desktop.ViewModels.Invoices;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.RecurringInvoices.Commands.AddInstallmentToDrafts;
using RenlaRa.Application.RecurringInvoices.Queries.GetInstallmentDraftCandidates;

/// <summary>
/// A selectable view-model row over an installment-draft candidate. Selection is
/// observable.
/// </summary>
public partial class InstallmentDraftRow : ObservableObject
{
    /// <summary>
    /// The text is formatted once here, using the current culture's short date and currency
    /// patterns, and does not update afterwards.
    /// </summary>
    public InstallmentDraftRow(InstallmentDraftCandidateDto candidate)
    {
        InvoiceId = candidate.InvoiceId;
        InvoiceNumber = candidate.InvoiceNumber;
        IssueDateText = candidate.IssueDate.ToString("d");
        TotalText = candidate.Total.ToString("C");
    }

    public Guid InvoiceId { get; }
    public string InvoiceNumber { get; }
    public string IssueDateText { get; }
    public string TotalText { get; }

    /// <summary>
    /// Starts true for any row built directly; the picker's constructor overrides it to false.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected = true;
}

/// <summary>
/// View-model for the installment-draft picker: lists the installment-draft
/// candidates, and adds the selected ones as draft invoices when confirmed.
/// </summary>
public partial class InstallmentDraftPickerViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly Guid _recurringInvoiceId;
    private readonly Guid _lineItemId;

    public InstallmentDraftPickerViewModel(
        IMediator mediator,
        Guid recurringInvoiceId,
        Guid lineItemId,
        string title,
        IEnumerable<InstallmentDraftCandidateDto> candidates)
    {
        _mediator = mediator;
        _recurringInvoiceId = recurringInvoiceId;
        _lineItemId = lineItemId;
        Title = title;

        // Rows keep the candidates' order. With three candidates, only the third ends up selected;
        // with none, the list stays empty.
        foreach (var candidate in candidates)
        {
            // Off by default, so the earlier drafts stay opt-in.
            Rows.Add(new InstallmentDraftRow(candidate) { IsSelected = false });
        }

        // Preselect the last candidate instead.
        if (Rows.Count > 0)
            Rows[Rows.Count - 1].IsSelected = true;
    }

    public ObservableCollection<InstallmentDraftRow> Rows { get; } = new();
    public string Title { get; }
    public Action<int>? Completed { get; set; }
    public Action? Cancelled { get; set; }

    [RelayCommand]
    private async Task AddSelectedAsync()
    {
        var selected = Rows.Where(r => r.IsSelected).Select(r => r.InvoiceId).ToList();
        // Confirming with nothing selected is treated as a cancel rather than sending an empty
        // command.
        if (selected.Count == 0)
        {
            Cancelled?.Invoke();
            return;
        }

        // IsLoading is reset in the finally block, so it clears whether the send succeeds or
        // throws.
        IsLoading = true;
        ClearError();

        try
        {
            var created = await _mediator.Send(
                new AddInstallmentToDraftsCommand(_recurringInvoiceId, _lineItemId, selected));
            // Passes the count returned by the command to the owner. On an exception, Completed is
            // not invoked and only the error is set.
            Completed?.Invoke(created);
        }
        catch (Exception ex)
        {
            SetError($"Failed to add the installment: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel() => Cancelled?.Invoke();
}
