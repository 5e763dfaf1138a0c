/*
 * Wraps one generated-invoice list entry for display, copying its values from a DTO and exposing
 * formatted text for its dates and amounts. Each formatted property is recomputed on every read,
 * so the change hooks below raise a notification for it whenever its source value changes. Viewing
 * is delegated: the View command hands this item to whatever callback the owner has assigned, and
 * does nothing if none is set.
 */
namespace RenlaRa.Desktop.ViewModels.Invoices;

using System;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.RecurringInvoices.DTOs;

public partial class GeneratedInvoiceItemViewModel : ViewModelBase
{
    [ObservableProperty] private Guid _invoiceId;
    [ObservableProperty] private string _invoiceNumber = string.Empty;
    [ObservableProperty] private DateTime _issueDate;
    [ObservableProperty] private DateTime _dueDate;
    [ObservableProperty] private string _status = string.Empty;
    [ObservableProperty] private string _statusDisplayName = string.Empty;
    [ObservableProperty] private string _statusColor = string.Empty;
    [ObservableProperty] private decimal _total;
    [ObservableProperty] private decimal _amountPaid;
    [ObservableProperty] private decimal _amountDue;
    [ObservableProperty] private bool _isPaid;
    [ObservableProperty] private bool _isOverdue;

    // Action invoked when this invoice should be viewed
    public Action<GeneratedInvoiceItemViewModel>? OnViewRequested { get; set; }

    public GeneratedInvoiceItemViewModel()
    {
    }

    /// <summary>
    /// Copies every DTO field through the generated properties, so each assignment raises its
    /// change notification and, for the dates and amounts, the matching formatted-property
    /// notification as well.
    /// </summary>
    public GeneratedInvoiceItemViewModel(GeneratedInvoiceListItemDto dto)
    {
        InvoiceId = dto.InvoiceId;
        InvoiceNumber = dto.InvoiceNumber;
        IssueDate = dto.IssueDate;
        DueDate = dto.DueDate;
        Status = dto.Status;
        StatusDisplayName = dto.StatusDisplayName;
        StatusColor = dto.StatusColor;
        Total = dto.Total;
        AmountPaid = dto.AmountPaid;
        AmountDue = dto.AmountDue;
        IsPaid = dto.IsPaid;
        IsOverdue = dto.IsOverdue;
    }

    /// <summary>
    /// These use the current culture, so month names and the currency symbol follow the user's
    /// settings; AmountPaid has no formatted counterpart.
    /// </summary>
    public string FormattedIssueDate => IssueDate.ToString("MMM dd, yyyy");
    public string FormattedDueDate => DueDate.ToString("MMM dd, yyyy");
    public string FormattedTotal => Total.ToString("C");
    public string FormattedAmountDue => AmountDue.ToString("C");

    /// <summary>
    /// Needed because the formatted properties have no backing field of their own; without these
    /// hooks, bound text would stay stale after the source value changes.
    /// </summary>
    partial void OnIssueDateChanged(DateTime value)
    {
        OnPropertyChanged(nameof(FormattedIssueDate));
    }

    partial void OnDueDateChanged(DateTime value)
    {
        OnPropertyChanged(nameof(FormattedDueDate));
    }

    partial void OnTotalChanged(decimal value)
    {
        OnPropertyChanged(nameof(FormattedTotal));
    }

    partial void OnAmountDueChanged(decimal value)
    {
        OnPropertyChanged(nameof(FormattedAmountDue));
    }

    /// <summary>
    /// Command to view this generated invoice
    /// </summary>
    [RelayCommand]
    private void View()
    {
        // Invoke the view requested action
        OnViewRequested?.Invoke(this);
    }
}
