/*
 * Backs a dialog that shows an Amazon order summary and, once an order has been loaded, sends
 * edits back through MediatR as an UpdateAmazonOrderCommand. LoadOrder fills the form and records
 * the editing id. The generated property-change hooks keep the computed IsValid current. The save
 * command proceeds only after LoadOrder has run and the form validates. Results reach the caller
 * through the OnSaved and OnCancelled callbacks, or through HasError and ErrorMessage.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Amazon.Commands;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Desktop.ViewModels.Amazon;

public partial class AmazonOrderEditorDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Set only by LoadOrder; while it is null, IsEditing is false and SaveAsync returns without
    /// sending anything.
    /// </summary>
    private Guid? _editingId;

    // Form Fields
    [ObservableProperty]
    private string _amazonOrderId = string.Empty;

    [ObservableProperty]
    private DateTime? _orderDate;

    [ObservableProperty]
    private DateTime? _shipDate;

    [ObservableProperty]
    private decimal _subTotal;

    [ObservableProperty]
    private decimal _shippingTotal;

    [ObservableProperty]
    private decimal _taxTotal;

    [ObservableProperty]
    private decimal _grandTotal;

    [ObservableProperty]
    private string _paymentMethod;

    [ObservableProperty]
    private string _shipTo;

    [ObservableProperty]
    private string _notes;

    // Display Fields (read-only)
    [ObservableProperty]
    private string _itemsSummary = string.Empty;

    [ObservableProperty]
    private int _itemCount;

    [ObservableProperty]
    private string _matchStatus;

    [ObservableProperty]
    private bool _isLinked;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _hasError;

    [ObservableProperty]
    private string _errorMessage;

    [ObservableProperty]
    private string _amazonOrderIdError;

    public Action OnSaved { get; set; }
    public Action OnCancelled { get; set; }

    public bool IsEditing => _editingId.HasValue;
    
    public string Title => IsEditing ? "Edit Amazon Business Order" : "Amazon Business Order Details";

    /// <summary>
    /// Computed rather than stored, so each setter hook below raises a change for it; a GrandTotal
    /// of exactly zero still passes.
    /// </summary>
    public bool IsValid =>
        !string.IsNullOrWhiteSpace(AmazonOrderId) &&
        OrderDate != null &&
        ShipDate != null &&
        GrandTotal >= 0;

    public AmazonOrderEditorDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    public void LoadOrder(AmazonOrderSummaryDto order)
    {
        _editingId = order.Id;
        AmazonOrderId = order.OrderId;
        // Dates arrive as DateOnly and become midnight DateTime values for the form; SaveAsync
        // converts them back with DateOnly.FromDateTime.
        OrderDate = order.OrderDate.ToDateTime(TimeOnly.MinValue);
        ShipDate = order.ShipDate.ToDateTime(TimeOnly.MinValue);
        GrandTotal = order.GrandTotal;
        ItemsSummary = order.ItemsSummary;
        ItemCount = order.ItemCount;
        MatchStatus = order.MatchStatus.ToString();
        // Only Matched and SplitCreated count as linked; every other match status leaves IsLinked
        // false.
        IsLinked = order.MatchStatus == AmazonMatchStatus.Matched || order.MatchStatus == AmazonMatchStatus.SplitCreated;

        // Initialize subtotal/tax if not provided
        SubTotal = GrandTotal;
        // With shipping and tax zeroed, RecalculateTotal gives back the loaded grand total, e.g.
        // 42.50 + 0 + 0 = 42.50.
        ShippingTotal = 0;
        TaxTotal = 0;

        // IsEditing and Title derive from _editingId, which raises no change notification of its
        // own, so the view has to be told here.
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(IsValid));
    }

    partial void OnAmazonOrderIdChanged(string value)
    {
        // The message only goes to AmazonOrderIdError; IsValid does not check it, so an id without
        // a hyphen can still be saved.
        ValidateAmazonOrderId();
        OnPropertyChanged(nameof(IsValid));
    }

    partial void OnOrderDateChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(IsValid));
    }

    partial void OnShipDateChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(IsValid));
    }

    partial void OnGrandTotalChanged(decimal value)
    {
        OnPropertyChanged(nameof(IsValid));
    }

    private void ValidateAmazonOrderId()
    {
        if (string.IsNullOrWhiteSpace(AmazonOrderId))
        {
            AmazonOrderIdError = "Order ID is required";
            return;
        }

        // Amazon order IDs are typically like XXX-XXXXXXXXXXXXX-XXXXXXXX
        if (!AmazonOrderId.Contains('-'))
        {
            AmazonOrderIdError = "Invalid Amazon Order ID format";
            return;
        }

        AmazonOrderIdError = null;
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // The null-forgiving date reads below depend on this check, because IsValid requires both
        // dates to be set.
        if (!IsValid || !_editingId.HasValue)
            return;

        try
        {
            IsLoading = true;
            HasError = false;

            var command = new UpdateAmazonOrderCommand
            {
                OrderId = _editingId.Value,
                AmazonOrderId = AmazonOrderId,
                OrderDate = DateOnly.FromDateTime(OrderDate!.Value),
                ShipDate = DateOnly.FromDateTime(ShipDate!.Value),
                SubTotal = SubTotal,
                ShippingTotal = ShippingTotal,
                TaxTotal = TaxTotal,
                GrandTotal = GrandTotal,
                PaymentMethod = PaymentMethod,
                ShipTo = ShipTo,
                Notes = Notes
            };

            var result = await _mediator.Send(command);

            // A false result from the handler shows a generic message, while an exception shows
            // its own message.
            if (result)
            {
                OnSaved?.Invoke();
            }
            else
            {
                HasError = true;
                ErrorMessage = "Failed to save order. Please try again.";
            }
        }
        catch (Exception ex)
        {
            HasError = true;
            ErrorMessage = ex.Message;
        }
        finally
        {
            // Runs after success, failure and exception alike, so the busy flag is always cleared.
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }

    [RelayCommand]
    private void RecalculateTotal()
    {
        // Overwrites any hand-entered grand total, e.g. 10 + 2.50 + 0.80 = 13.30.
        GrandTotal = SubTotal + ShippingTotal + TaxTotal;
    }
}
