/*
 * Holds the form state for one vehicle dialog, which works in add mode by default or in edit mode
 * once LoadForEditAsync has been called with a vehicle id. LoadForEditAsync fetches the vehicle
 * through the mediator and copies its values into the bound fields. SaveAsync turns those fields
 * into an update command in edit mode or a create command otherwise, sends it, and then calls
 * OnSaved, or shows the error message if sending throws. The host window learns that the dialog is
 * finished through the OnSaved and OnCancelled callbacks.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Mileage.Commands.CreateVehicle;
using RenlaRa.Application.Mileage.Commands.UpdateVehicle;
using RenlaRa.Application.Mileage.Queries.GetVehicleById;

namespace RenlaRa.Desktop.ViewModels.Mileage;

public partial class VehicleDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Null means add mode. Only LoadForEditAsync sets it, and nothing clears it afterwards.
    /// </summary>
    private Guid? _editingVehicleId;

    // Add/Edit mode
    public bool IsEditing => _editingVehicleId.HasValue;
    public string Title => IsEditing ? "Edit Vehicle" : "Add Vehicle";

    // Form fields
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _make = string.Empty;

    [ObservableProperty]
    private string _model = string.Empty;

    [ObservableProperty]
    private int? _year;

    /// <summary>
    /// Only the create command carries this flag. In edit mode it is loaded from the vehicle but
    /// never sent.
    /// </summary>
    [ObservableProperty]
    private bool _setAsDefault;

    /// <summary>
    /// Only the update command carries this flag. New vehicles are created without it.
    /// </summary>
    [ObservableProperty]
    private bool _isActive = true;

    [ObservableProperty]
    private string _notes = string.Empty;

    /// <summary>
    /// While this is true the save command is disabled, which blocks a second submit during the
    /// await.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool _isSaving;

    public bool CanSave => !string.IsNullOrWhiteSpace(Name) && !IsSaving;

    // Callbacks
    public Action? OnSaved { get; set; }
    public Action? OnCancelled { get; set; }

    public VehicleDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    public async Task LoadForEditAsync(Guid vehicleId)
    {
        // Mode and title switch before the query runs. If no vehicle is found, the dialog stays in
        // edit mode and the fields keep their current values.
        _editingVehicleId = vehicleId;
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(Title));

        var vehicle = await _mediator.Send(new GetVehicleByIdQuery { Id = vehicleId });
        if (vehicle is not null)
        {
            Name = vehicle.Name;
            Make = vehicle.Make ?? string.Empty;
            Model = vehicle.Model ?? string.Empty;
            Year = vehicle.Year;
            IsActive = vehicle.IsActive;
            Notes = vehicle.Notes ?? string.Empty;
            SetAsDefault = vehicle.IsDefault;
        }
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        // Repeats the CanExecute check in case the method runs while the command is meant to be
        // disabled.
        if (!CanSave) return;

        IsSaving = true;
        ClearError();

        try
        {
            if (IsEditing)
            {
                var command = new UpdateVehicleCommand
                {
                    Id = _editingVehicleId!.Value,
                    Name = Name,
                    Make = string.IsNullOrWhiteSpace(Make) ? null : Make,
                    Model = string.IsNullOrWhiteSpace(Model) ? null : Model,
                    Year = Year,
                    IsActive = IsActive,
                    Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes
                };
                await _mediator.Send(command);
            }
            else
            {
                var command = new CreateVehicleCommand
                {
                    Name = Name,
                    Make = string.IsNullOrWhiteSpace(Make) ? null : Make,
                    Model = string.IsNullOrWhiteSpace(Model) ? null : Model,
                    Year = Year,
                    SetAsDefault = SetAsDefault,
                    Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes
                };
                await _mediator.Send(command);
            }

            // This is reached only when the send does not throw. On failure the dialog stays open
            // and shows the error.
            OnSaved?.Invoke();
        }
        catch (Exception ex)
        {
            SetError(ex.Message);
        }
        finally
        {
            // Runs on both success and failure, so the save command becomes available again.
            IsSaving = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }
}
