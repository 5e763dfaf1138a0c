/*
 * Backs a dialog that either records a new manual property valuation or edits an existing one,
 * depending on which constructor built it. SaveAsync validates the bound fields, maps the method
 * text to a ValuationMethod and sends one MediatR command. IsSaved becomes true only after that
 * send completes, and ValidationError carries any message for the user.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.RealEstate.Commands.AddManualValuation;
using RenlaRa.Application.RealEstate.Commands.UpdatePropertyValuation;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Desktop.ViewModels.RealEstate;

public partial class AddManualValuationDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly Guid _accountId;
    /// <summary>
    /// Set only by the edit constructor; its presence drives IsEditMode, the dialog title and which
    /// command SaveAsync sends.
    /// </summary>
    private readonly Guid? _existingValuationId;

    [ObservableProperty]
    private DateTime? _valuationDate = DateTime.Today;

    [ObservableProperty]
    private decimal _value;

    [ObservableProperty]
    private string _selectedMethod = "Appraisal";

    [ObservableProperty]
    private string? _notes;

    [ObservableProperty]
    private bool _isSaved;

    [ObservableProperty]
    private string? _validationError;

    public bool IsEditMode => _existingValuationId.HasValue;
    public string DialogTitle => IsEditMode ? "Edit Valuation" : "Add Manual Valuation";
    /// <summary>
    /// These strings must match the switch in SaveAsync; any other text falls back to Appraisal.
    /// </summary>
    public List<string> MethodOptions { get; } = new() { "Appraisal", "Tax Assessment", "Manual Estimate" };

    // New valuation
    public AddManualValuationDialogViewModel(IMediator mediator, Guid accountId)
    {
        _mediator = mediator;
        _accountId = accountId;
    }

    // Edit existing valuation
    public AddManualValuationDialogViewModel(
        IMediator mediator, Guid accountId, Guid valuationId,
        DateOnly date, decimal value, string method, string? notes)
        : this(mediator, accountId)
    {
        _existingValuationId = valuationId;
        // Stored as midnight of the given date; SaveAsync converts back to DateOnly, so the time
        // part never matters.
        ValuationDate = date.ToDateTime(TimeOnly.MinValue);
        Value = value;
        SelectedMethod = method;
        Notes = notes;
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Cleared first so a message from an earlier attempt does not linger after a later, valid
        // save.
        ValidationError = null;

        // Zero and negative amounts are rejected, for example 0 or -500.
        if (Value <= 0)
        {
            ValidationError = "Value must be greater than zero.";
            return;
        }

        if (ValuationDate is null)
        {
            ValidationError = "Please select a valuation date.";
            return;
        }

        var method = SelectedMethod switch
        {
            "Tax Assessment" => ValuationMethod.TaxAssessment,
            "Manual Estimate" => ValuationMethod.ManualEstimate,
            _ => ValuationMethod.Appraisal
        };

        try
        {
            if (IsEditMode)
            {
                await _mediator.Send(new UpdatePropertyValuationCommand(
                    _existingValuationId!.Value, _accountId,
                    DateOnly.FromDateTime(ValuationDate.Value), Value, method, Notes));
            }
            else
            {
                await _mediator.Send(new AddManualValuationCommand(
                    _accountId, DateOnly.FromDateTime(ValuationDate.Value),
                    Value, method, Notes));
            }
            IsSaved = true;
        }
        catch (Exception ex)
        {
            // Any exception from the send becomes a message here, and IsSaved stays false.
            ValidationError = $"Failed to save: {ex.Message}";
        }
    }
}
