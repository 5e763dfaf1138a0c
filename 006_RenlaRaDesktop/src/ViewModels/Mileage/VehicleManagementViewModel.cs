/*
 * Runs a vehicle list screen by sending MediatR queries and commands, then rebuilding the Vehicles
 * collection after each change. Each row's item view model is given callbacks back into this
 * class, so row actions for edit, set default, toggle active and delete are handled here. Adding
 * and editing share one dialog view model, whose OnSaved callback closes the dialog and reloads
 * the list. Deleting first stores the target in VehicleBeingModified and opens a confirmation, and
 * ConfirmDeleteAsync acts on that stored vehicle. Failures are shown through SetError instead of
 * being rethrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using System.Collections.ObjectModel;
using RenlaRa.Application.Mileage.Commands.DeleteVehicle;
using RenlaRa.Application.Mileage.Commands.SetDefaultVehicle;
using RenlaRa.Application.Mileage.Commands.UpdateVehicle;
using RenlaRa.Application.Mileage.DTOs;
using RenlaRa.Application.Mileage.Queries.GetVehicleById;
using RenlaRa.Application.Mileage.Queries.GetVehicles;

namespace RenlaRa.Desktop.ViewModels.Mileage;

public partial class VehicleManagementViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    public ObservableCollection<VehicleItemViewModel> Vehicles { get; } = new();

    [ObservableProperty]
    private VehicleItemViewModel? _selectedVehicle;

    [ObservableProperty]
    private bool _isVehicleDialogOpen;

    [ObservableProperty]
    private bool _isDeleteDialogOpen;

    [ObservableProperty]
    private VehicleDialogViewModel? _vehicleDialogViewModel;

    [ObservableProperty]
    private VehicleItemViewModel? _vehicleBeingModified;

    /// <summary>
    /// These are computed properties that raise no change notification of their own, so
    /// LoadVehiclesAsync raises them by hand.
    /// </summary>
    public bool HasVehicles => Vehicles.Count > 0;
    /// <summary>
    /// The empty state stays hidden while loading, so an empty list is not shown as "no vehicles"
    /// partway through a load.
    /// </summary>
    public bool ShowEmptyState => !HasVehicles && !IsLoading;

    public VehicleManagementViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    [RelayCommand]
    private async Task LoadVehiclesAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // ActiveOnly is false, so inactive vehicles are listed too and can be switched back
            // on.
            var vehicles = await _mediator.Send(new GetVehiclesQuery { ActiveOnly = false });
            
            // The list is cleared and rebuilt, not merged, so every load creates new item view
            // models.
            Vehicles.Clear();
            foreach (var vehicle in vehicles)
            {
                var viewModel = CreateItemViewModel(vehicle);
                Vehicles.Add(viewModel);
            }

            OnPropertyChanged(nameof(HasVehicles));
            OnPropertyChanged(nameof(ShowEmptyState));
        }
        catch (Exception ex)
        {
            SetError($"Failed to load vehicles: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            // ShowEmptyState also depends on IsLoading, so it is raised again once loading ends,
            // including after a failure.
            OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    private VehicleItemViewModel CreateItemViewModel(VehicleSummaryDto dto)
    {
        // These callbacks are how each row's actions reach this view model.
        return new VehicleItemViewModel(dto)
        {
            OnEditRequested = EditVehicle,
            OnSetDefaultRequested = SetVehicleAsDefault,
            OnToggleActiveRequested = ToggleVehicleActive,
            OnDeleteRequested = ConfirmDeleteVehicle
        };
    }

    [RelayCommand]
    private void AddVehicle()
    {
        VehicleDialogViewModel = new VehicleDialogViewModel(_mediator)
        {
            OnSaved = OnVehicleSaved,
            OnCancelled = CloseVehicleDialog
        };
        IsVehicleDialogOpen = true;
    }

    private void EditVehicle(VehicleItemViewModel vehicle)
    {
        VehicleBeingModified = vehicle;
        // The dialog opens only after LoadForEditAsync has finished, so it appears with the
        // vehicle's values already filled in.
        _ = OpenEditDialogAsync(vehicle);
    }

    private async Task OpenEditDialogAsync(VehicleItemViewModel vehicle)
    {
        VehicleDialogViewModel = new VehicleDialogViewModel(_mediator)
        {
            OnSaved = OnVehicleSaved,
            OnCancelled = CloseVehicleDialog
        };
        
        await VehicleDialogViewModel.LoadForEditAsync(vehicle.Id);
        IsVehicleDialogOpen = true;
    }

    private void OnVehicleSaved()
    {
        CloseVehicleDialog();
        // The dialog is closed first, then the list is reloaded so the saved vehicle appears.
        _ = LoadVehiclesAsync();
    }

    private void CloseVehicleDialog()
    {
        IsVehicleDialogOpen = false;
        VehicleDialogViewModel = null;
        VehicleBeingModified = null;
    }

    /// <summary>
    /// This is async void because it is assigned as a callback, so its exceptions are caught here.
    /// </summary>
    private async void SetVehicleAsDefault(VehicleItemViewModel vehicle)
    {
        // Choosing the vehicle that is already the default sends no command.
        if (vehicle.IsDefault) return;

        try
        {
            await _mediator.Send(new SetDefaultVehicleCommand { Id = vehicle.Id });
            await LoadVehiclesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to set default: {ex.Message}");
        }
    }

    private async void ToggleVehicleActive(VehicleItemViewModel vehicle)
    {
        try
        {
            // The update command takes the whole record, so the current values are read and sent
            // back unchanged, with only IsActive flipped. A missing vehicle does nothing.
            var dto = await _mediator.Send(new GetVehicleByIdQuery { Id = vehicle.Id });
            if (dto == null) return;

            await _mediator.Send(new UpdateVehicleCommand
            {
                Id = vehicle.Id,
                Name = dto.Name,
                Make = dto.Make,
                Model = dto.Model,
                Year = dto.Year,
                IsActive = !dto.IsActive,
                Notes = dto.Notes
            });

            await LoadVehiclesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to toggle active status: {ex.Message}");
        }
    }

    private void ConfirmDeleteVehicle(VehicleItemViewModel vehicle)
    {
        VehicleBeingModified = vehicle;
        IsDeleteDialogOpen = true;
    }

    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        // This does nothing unless ConfirmDeleteVehicle has chosen a target first.
        if (VehicleBeingModified == null) return;

        try
        {
            await _mediator.Send(new DeleteVehicleCommand { Id = VehicleBeingModified.Id });
            await LoadVehiclesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete vehicle: {ex.Message}");
        }
        finally
        {
            // The dialog closes and the target is cleared whether the delete succeeded or failed.
            CancelDelete();
        }
    }

    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
        VehicleBeingModified = null;
    }

    [RelayCommand]
    private void Close()
    {
        // Closing only notifies the owner. Nothing happens if OnClosed is not set.
        OnClosed?.Invoke();
    }

    public Action? OnClosed { get; set; }
}
