using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public partial class InvoiceLineItemViewModel : ViewModelBase
{
    /// <summary>
    /// Id and LineNumber are not copied by ToRequest, so a request made from an existing line
    /// carries neither.
    /// </summary>
    [ObservableProperty]
    private Guid _id;

    [ObservableProperty]
    private int _lineNumber;

    [ObservableProperty]
    private Guid? _serviceId;

    [ObservableProperty]
    private string? _serviceName;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private string? _details;

    [ObservableProperty]
    private decimal _quantity = 1;

    [ObservableProperty]
    private string? _unitLabel;

    [ObservableProperty]
    private decimal _rate;

    [ObservableProperty]
    private Guid? _categoryId;

    [ObservableProperty]
    private string? _categoryName;

    [ObservableProperty]
    private bool _isTaxable = true;

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Gets the calculated line total.
    /// </summary>
    public decimal Amount => Quantity * Rate;

    /// <summary>
    /// Gets the formatted quantity with unit label.
    /// </summary>
    public string FormattedQuantity
    {
        get
        {
            // With no label the quantity is shown alone, e.g. 2.50 shows as "2.50" since decimal
            // keeps its scale under "G".
            if (string.IsNullOrWhiteSpace(UnitLabel))
                return Quantity.ToString("G");

            // Plural is formed by appending "s" to the label, so a quantity of 2 with label "hour"
            // shows "2 hours"; any value other than exactly 1, including 0 or 1.5, takes the
            // plural.
            return Quantity == 1
                ? $"{Quantity} {UnitLabel}"
                : $"{Quantity} {UnitLabel}s";
        }
    }

    /// <summary>
    /// Gets the formatted amount.
    /// </summary>
    public string FormattedAmount => Amount.ToString("C");

    /// <summary>
    /// Gets the formatted rate.
    /// </summary>
    public string FormattedRate => Rate.ToString("C");

    /// <summary>
    /// Gets a value indicating whether this line item is from a service.
    /// </summary>
    public bool IsFromService => ServiceId.HasValue;

    /// <summary>
    /// Gets or sets the edit action.
    /// </summary>
    public Action<InvoiceLineItemViewModel>? OnEditRequested { get; set; }

    /// <summary>
    /// Gets or sets the delete action.
    /// </summary>
    public Action<InvoiceLineItemViewModel>? OnDeleteRequested { get; set; }

    /// <summary>
    /// Amount, FormattedAmount and FormattedQuantity are computed from Quantity, so the generated
    /// setter does not notify for them; without these calls bound totals stay stale after an edit.
    /// </summary>
    partial void OnQuantityChanged(decimal value)
    {
        OnPropertyChanged(nameof(Amount));
        OnPropertyChanged(nameof(FormattedAmount));
        OnPropertyChanged(nameof(FormattedQuantity));
    }

    /// <summary>
    /// Only the quantity text uses the label; Amount does not depend on it.
    /// </summary>
    partial void OnUnitLabelChanged(string? value)
    {
        OnPropertyChanged(nameof(FormattedQuantity));
    }

    /// <summary>
    /// Rate feeds Amount as well as its own formatted text, so all three must be raised.
    /// </summary>
    partial void OnRateChanged(decimal value)
    {
        OnPropertyChanged(nameof(Amount));
        OnPropertyChanged(nameof(FormattedAmount));
        OnPropertyChanged(nameof(FormattedRate));
    }

    /// <summary>
    /// Creates from DTO.
    /// </summary>
    public static InvoiceLineItemViewModel FromDto(InvoiceLineItemDto dto) => new()
    {
        Id = dto.Id,
        LineNumber = dto.LineNumber,
        ServiceId = dto.ServiceId,
        ServiceName = dto.ServiceName,
        Description = dto.Description,
        Details = dto.Details,
        Quantity = dto.Quantity,
        UnitLabel = dto.UnitLabel,
        Rate = dto.Rate,
        CategoryId = dto.CategoryId,
        CategoryName = dto.CategoryName,
        IsTaxable = dto.IsTaxable
    };

    /// <summary>
    /// Converts to create request.
    /// </summary>
    public CreateInvoiceLineItemRequest ToRequest() => new()
    {
        ServiceId = ServiceId,
        Description = Description,
        Details = Details,
        Quantity = Quantity,
        UnitLabel = UnitLabel,
        Rate = Rate,
        CategoryId = CategoryId,
        IsTaxable = IsTaxable
    };
}
