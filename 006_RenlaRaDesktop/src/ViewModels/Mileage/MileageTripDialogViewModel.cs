/*
 * Backs a dialog that creates or edits one mileage trip, taking miles either as a typed value
 * (manual mode) or as start and end odometer readings. Observable fields feed computed properties
 * for effective miles, rate, deduction and save eligibility, and each field's change hook
 * re-raises the computed properties that depend on it and re-evaluates the save command. Typing in
 * the location or purpose fields starts background suggestion queries through the mediator, and
 * their results are copied into observable collections on the UI thread. Saving sends an update
 * command when LoadForEditAsync has set an entry id and a create command otherwise. Distance
 * calculation tries an HTTP lookup first and then an AI estimate.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Mileage.Commands.CreateMileageEntry;
using RenlaRa.Application.Mileage.Commands.UpdateMileageEntry;
using RenlaRa.Application.Mileage.DTOs;
using RenlaRa.Application.Mileage.Queries.GetLocationSuggestions;
using RenlaRa.Application.Mileage.Queries.GetMileageEntryById;
using RenlaRa.Application.Mileage.Queries.GetPurposeSuggestions;
using RenlaRa.Application.Mileage.Services;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Chat;
using RenlaRa.Domain.Mileage;
using System.Net.Http;
using Microsoft.Extensions.Configuration;

namespace RenlaRa.Desktop.ViewModels.Mileage;

public partial class MileageTripDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Optional; when null the API key reads as null, so CalculateMilesAsync skips the HTTP lookup
    /// and goes straight to the AI estimate.
    /// </summary>
    private readonly IDesktopSettingsService? _settingsService;
    /// <summary>
    /// Optional; when null GetDistanceFromAiAsync returns null at once, so calculation can only
    /// succeed through the HTTP lookup.
    /// </summary>
    private readonly IChatAIService? _chatAIService;
    /// <summary>
    /// Set only by LoadForEditAsync; a value here switches IsEditing, Title and SaveButtonText, and
    /// makes SaveAsync send an update instead of a create.
    /// </summary>
    private Guid? _editingEntryId;

    /// <summary>
    /// Guid.Empty means no vehicle is chosen, which keeps CanSave false; the constructor leaves it
    /// empty only when the vehicle list is empty.
    /// </summary>
    [ObservableProperty]
    private Guid _selectedVehicleId;

    [ObservableProperty]
    private DateOnly _date = DateOnly.FromDateTime(DateTime.Today);

    [ObservableProperty]
    private string _startLocation = string.Empty;

    [ObservableProperty]
    private string _endLocation = string.Empty;

    [ObservableProperty]
    private string _purpose = string.Empty;

    /// <summary>
    /// Optional free-text business justification / context.
    /// </summary>
    [ObservableProperty]
    private string _notes = string.Empty;

    /// <summary>
    /// Optional project/client to tag this trip to.
    /// </summary>
    [ObservableProperty]
    private Guid? _projectId;

    /// <summary>
    /// Whether the trip should be recorded as round trip (distance is doubled).
    /// </summary>
    [ObservableProperty]
    private bool _isRoundTrip;

    /// <summary>
    /// CanSave reads IsSaving, so the generated notification disables the save command while a save
    /// is in flight and blocks a second, duplicate submit.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool _isSaving;

    /// <summary>
    /// Controls how miles are entered: Manual (straight value) or Odometer (start/end readings).
    /// </summary>
    [ObservableProperty]
    private MileageEntryMode _entryMode = MileageEntryMode.Manual;

    /// <summary>
    /// Manual mode mileage value.
    /// </summary>
    [ObservableProperty]
    private decimal? _miles;

    /// <summary>
    /// Odometer mode: optional starting reading.
    /// </summary>
    [ObservableProperty]
    private decimal? _odometerStart;

    /// <summary>
    /// Odometer mode: optional ending reading.
    /// </summary>
    [ObservableProperty]
    private decimal? _odometerEnd;

    /// <summary>
    /// Whether an async distance calculation is currently running.
    /// </summary>
    [ObservableProperty]
    private bool _isCalculatingMiles;

    /// <summary>
    /// Estimated driving time text from the distance lookup. Null if unavailable.
    /// </summary>
    [ObservableProperty]
    private string? _estimatedDrivingTime;

    public bool IsEditing => _editingEntryId.HasValue;

    public string Title => IsEditing ? "Edit Trip" : "Log Mileage Trip";

    public ObservableCollection<VehicleLookupDto> Vehicles { get; }

    /// <summary>
    /// Adapts DateOnly to a DateTime-based date picker by pairing the date with midnight; the time
    /// part of an incoming value is dropped.
    /// </summary>
    public DateTime? DateAsDateTime
    {
        get => Date.ToDateTime(TimeOnly.MinValue);
        set
        {
            // A cleared picker (null) is ignored, so Date keeps its previous value rather than
            // becoming unset.
            if (value.HasValue)
            {
                Date = DateOnly.FromDateTime(value.Value);
            }
        }
    }

    /// <summary>
    /// Recomputed from Date on every read; OnDateChanged raises notifications for this and for the
    /// strings and deduction built on it.
    /// </summary>
    public decimal CurrentRate => MileageRates.GetRate(Date);

    public bool IsManualMode => EntryMode == MileageEntryMode.Manual;
    public bool IsOdometerMode => EntryMode == MileageEntryMode.Odometer;

    /// <summary>
    /// Live preview of computed miles from odometer readings (end - start).
    /// Returns 0 if either is missing or end &lt;= start.
    /// </summary>
    public decimal CalculatedMiles =>
        OdometerStart.HasValue && OdometerEnd.HasValue && OdometerEnd.Value > OdometerStart.Value
            ? OdometerEnd.Value - OdometerStart.Value
            : 0m;

    public string CalculatedMilesString => $"{CalculatedMiles:N1} miles";

    /// <summary>
    /// Preview string for the current deduction as a currency value rounded to 2 decimals.
    /// </summary>
    public string DeductionPreviewString => DeductionAmount.ToString("C2");

    public string RateString => $"@ {CurrentRate:C2}/mile";

    public string SaveButtonText => IsEditing ? "Update Trip" : "Log Trip";

    /// <summary>
    /// Example: manual mode with Miles 12.5 and round trip gives 25; odometer mode with readings
    /// 1000 and 1042.5 gives 42.5 whatever IsRoundTrip holds. An end reading at or below the start
    /// gives 0, which keeps CanSave false.
    /// </summary>
    public decimal EffectiveMiles =>
        EntryMode == MileageEntryMode.Odometer
            ? (OdometerStart.HasValue && OdometerEnd.HasValue && OdometerEnd.Value > OdometerStart.Value
                ? OdometerEnd.Value - OdometerStart.Value
                : 0m)
            : (Miles ?? 0m) * (IsRoundTrip ? 2m : 1m);

    /// <summary>
    /// Example: 25 miles at a rate of 0.67 gives 16.75. Math.Round without a mode rounds midpoints
    /// to the even cent.
    /// </summary>
    public decimal DeductionAmount => Math.Round(EffectiveMiles * CurrentRate, 2);

    /// <summary>
    /// Serves as the CanExecute of SaveCommand, so every hook that changes one of these inputs also
    /// calls SaveCommand.NotifyCanExecuteChanged.
    /// </summary>
    public bool CanSave => SelectedVehicleId != Guid.Empty &&
               !string.IsNullOrWhiteSpace(Purpose) &&
               EffectiveMiles > 0 &&
               !IsSaving;

    /// <summary>
    /// Bound for display only; CalculateMilesAsync repeats the location check itself before doing
    /// any work.
    /// </summary>
    public bool CanCalculateMiles => !string.IsNullOrWhiteSpace(StartLocation) &&
                                     !string.IsNullOrWhiteSpace(EndLocation) &&
                                     !IsCalculatingMiles;

    /// <summary>
    /// Whether the "Directions" button can be used (requires both locations populated).
    /// Unlike <see cref="CanCalculateMiles"/>, this is NOT blocked while a calculation is running,
    /// since opening Google Maps in the browser is an independent action.
    /// </summary>
    public bool CanOpenDirections => !string.IsNullOrWhiteSpace(StartLocation) &&
                                     !string.IsNullOrWhiteSpace(EndLocation);

    /// <summary>
    /// Set by whoever hosts the dialog. SaveAsync invokes OnSaved only after its command completes
    /// without throwing, and Cancel invokes OnCancelled.
    /// </summary>
    public Action? OnSaved { get; set; }
    public Action? OnCancelled { get; set; }

    /// <summary>
    /// Shared by the start and end location fields, so each new query replaces whatever the other
    /// field loaded last.
    /// </summary>
    public ObservableCollection<string> LocationSuggestions { get; } = new();
    public ObservableCollection<string> PurposeSuggestions { get; } = new();

    /// <summary>
    /// The vehicle marked IsDefault is preselected; without one the first vehicle is taken, and an
    /// empty list leaves SelectedVehicleId at Guid.Empty.
    /// </summary>
    public MileageTripDialogViewModel(
        IMediator mediator,
        IReadOnlyList<VehicleLookupDto> vehicles,
        IDesktopSettingsService? settingsService = null,
        IChatAIService? chatAIService = null)
    {
        _mediator = mediator;
        _settingsService = settingsService;
        _chatAIService = chatAIService;
        Vehicles = new ObservableCollection<VehicleLookupDto>(vehicles);

        var defaultVehicle = vehicles.FirstOrDefault(v => v.IsDefault);
        if (defaultVehicle != null)
        {
            SelectedVehicleId = defaultVehicle.Id;
        }
        else if (vehicles.Count > 0)
        {
            SelectedVehicleId = vehicles[0].Id;
        }
    }

    /// <summary>
    /// The id is stored before the query, so when the entry is not found the dialog still shows
    /// edit titles and a save sends an update carrying that id.
    /// </summary>
    public async Task LoadForEditAsync(Guid entryId)
    {
        _editingEntryId = entryId;
        // _editingEntryId is a plain field with no generated notification, so the properties
        // derived from it are raised here by hand.
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(Title));

        var entry = await _mediator.Send(new GetMileageEntryByIdQuery { Id = entryId });
        if (entry == null) return;

        SelectedVehicleId = entry.VehicleId;
        Date = entry.Date;
        StartLocation = entry.StartLocation ?? string.Empty;
        EndLocation = entry.EndLocation ?? string.Empty;
        Purpose = entry.Purpose;
        Notes = entry.Notes ?? string.Empty;
        ProjectId = entry.ProjectId;

        // The mode is taken from the stored data: both odometer readings present means odometer
        // mode. The other mode's fields are cleared so that EffectiveMiles and the saved command
        // never mix the two.
        if (entry.OdometerStart.HasValue && entry.OdometerEnd.HasValue)
        {
            EntryMode = MileageEntryMode.Odometer;
            OdometerStart = entry.OdometerStart;
            OdometerEnd = entry.OdometerEnd;
            Miles = null;
            IsRoundTrip = false;
        }
        else
        {
            EntryMode = MileageEntryMode.Manual;
            Miles = entry.Miles;
            IsRoundTrip = entry.IsRoundTrip;
            OdometerStart = null;
            OdometerEnd = null;
        }
    }

    /// <summary>
    /// Switches the entry mode to Manual (straight miles value).
    /// </summary>
    [RelayCommand]
    private void SetManualMode() => EntryMode = MileageEntryMode.Manual;

    /// <summary>
    /// Switches the entry mode to Odometer (start/end odometer readings).
    /// </summary>
    [RelayCommand]
    private void SetOdometerMode() => EntryMode = MileageEntryMode.Odometer;

    partial void OnSelectedVehicleIdChanged(Guid value)
    {
        OnPropertyChanged(nameof(CanSave));
        SaveCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The rate depends on the date, so a date change refreshes the rate text and the deduction as
    /// well as the picker binding.
    /// </summary>
    partial void OnDateChanged(DateOnly value)
    {
        OnPropertyChanged(nameof(DateAsDateTime));
        OnPropertyChanged(nameof(CurrentRate));
        OnPropertyChanged(nameof(RateString));
        OnPropertyChanged(nameof(DeductionAmount));
        OnPropertyChanged(nameof(DeductionPreviewString));
        OnPropertyChanged(nameof(CanSave));
        SaveCommand.NotifyCanExecuteChanged();
    }

    partial void OnStartLocationChanged(string value)
    {
        OnPropertyChanged(nameof(CanCalculateMiles));
        OnPropertyChanged(nameof(CanOpenDirections));

        // Suggestions are fetched only once at least two characters are present. The task is
        // discarded, and LoadLocationSuggestionsAsync catches its own failures, so nothing
        // surfaces here.
        if (!string.IsNullOrWhiteSpace(value) && value.Length >= 2)
        {
            _ = LoadLocationSuggestionsAsync(value);
        }
    }

    partial void OnEndLocationChanged(string value)
    {
        OnPropertyChanged(nameof(CanCalculateMiles));
        OnPropertyChanged(nameof(CanOpenDirections));

        if (!string.IsNullOrWhiteSpace(value) && value.Length >= 2)
        {
            _ = LoadLocationSuggestionsAsync(value);
        }
    }

    partial void OnPurposeChanged(string value)
    {
        OnPropertyChanged(nameof(CanSave));
        SaveCommand.NotifyCanExecuteChanged();

        // Same two-character threshold and fire-and-forget pattern as the location fields, but for
        // purpose suggestions.
        if (!string.IsNullOrWhiteSpace(value) && value.Length >= 2)
        {
            _ = LoadPurposeSuggestionsAsync(value);
        }
    }

    /// <summary>
    /// Switching mode changes which inputs EffectiveMiles reads, so everything built on it is
    /// refreshed together with the mode flags.
    /// </summary>
    partial void OnEntryModeChanged(MileageEntryMode value)
    {
        OnPropertyChanged(nameof(IsManualMode));
        OnPropertyChanged(nameof(IsOdometerMode));
        OnPropertyChanged(nameof(EffectiveMiles));
        OnPropertyChanged(nameof(DeductionAmount));
        OnPropertyChanged(nameof(DeductionPreviewString));
        OnPropertyChanged(nameof(CanSave));
        SaveCommand.NotifyCanExecuteChanged();
    }

    partial void OnMilesChanged(decimal? value)
    {
        OnPropertyChanged(nameof(EffectiveMiles));
        OnPropertyChanged(nameof(DeductionAmount));
        OnPropertyChanged(nameof(DeductionPreviewString));
        OnPropertyChanged(nameof(CanSave));
        SaveCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Round trip affects only the manual-mode doubling in EffectiveMiles. This hook refreshes the
    /// miles and deduction previews.
    /// </summary>
    partial void OnIsRoundTripChanged(bool value)
    {
        OnPropertyChanged(nameof(EffectiveMiles));
        OnPropertyChanged(nameof(DeductionAmount));
        OnPropertyChanged(nameof(DeductionPreviewString));
    }

    /// <summary>
    /// Both odometer hooks refresh the raw odometer preview and the effective miles chain, since
    /// either reading can make end greater than start, or stop it being so.
    /// </summary>
    partial void OnOdometerStartChanged(decimal? value)
    {
        OnPropertyChanged(nameof(CalculatedMiles));
        OnPropertyChanged(nameof(CalculatedMilesString));
        OnPropertyChanged(nameof(EffectiveMiles));
        OnPropertyChanged(nameof(DeductionAmount));
        OnPropertyChanged(nameof(DeductionPreviewString));
        OnPropertyChanged(nameof(CanSave));
        SaveCommand.NotifyCanExecuteChanged();
    }

    partial void OnOdometerEndChanged(decimal? value)
    {
        OnPropertyChanged(nameof(CalculatedMiles));
        OnPropertyChanged(nameof(CalculatedMilesString));
        OnPropertyChanged(nameof(EffectiveMiles));
        OnPropertyChanged(nameof(DeductionAmount));
        OnPropertyChanged(nameof(DeductionPreviewString));
        OnPropertyChanged(nameof(CanSave));
        SaveCommand.NotifyCanExecuteChanged();
    }

    partial void OnIsCalculatingMilesChanged(bool value)
    {
        OnPropertyChanged(nameof(CanCalculateMiles));
    }

    /// <summary>
    /// When several queries overlap, they finish in any order and the last one to finish fills the
    /// list. The collection is updated through the UI dispatcher because bound collections must
    /// change on the UI thread.
    /// </summary>
    private async Task LoadLocationSuggestionsAsync(string prefix)
    {
        try
        {
            var suggestions = await _mediator.Send(new GetLocationSuggestionsQuery { Prefix = prefix });

            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Clear then add replaces the whole list, so a query with no matches leaves the
                // suggestions empty.
                LocationSuggestions.Clear();
                foreach (var suggestion in suggestions)
                {
                    LocationSuggestions.Add(suggestion);
                }
            });
        }
        catch
        {
        }
    }

    private async Task LoadPurposeSuggestionsAsync(string prefix)
    {
        try
        {
            var suggestions = await _mediator.Send(new GetPurposeSuggestionsQuery { Prefix = prefix });

            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                PurposeSuggestions.Clear();
                foreach (var suggestion in suggestions)
                {
                    PurposeSuggestions.Add(suggestion);
                }
            });
        }
        catch
        {
        }
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        // Raised before any await so the save command disables immediately; the finally block
        // lowers it on both success and failure.
        IsSaving = true;
        ClearError();

        try
        {
            if (IsEditing)
            {
                // Blank optional text is sent as null, and the inactive mode's fields are nulled,
                // with IsRoundTrip sent as false outside manual mode, so the stored entry reflects
                // only the active mode.
                var updateCommand = new UpdateMileageEntryCommand
                {
                    Id = _editingEntryId!.Value,
                    VehicleId = SelectedVehicleId,
                    Date = Date,
                    StartLocation = string.IsNullOrWhiteSpace(StartLocation) ? null : StartLocation,
                    EndLocation = string.IsNullOrWhiteSpace(EndLocation) ? null : EndLocation,
                    Purpose = Purpose,
                    Miles = EntryMode == MileageEntryMode.Manual ? Miles : null,
                    IsRoundTrip = EntryMode == MileageEntryMode.Manual && IsRoundTrip,
                    OdometerStart = EntryMode == MileageEntryMode.Odometer ? OdometerStart : null,
                    OdometerEnd = EntryMode == MileageEntryMode.Odometer ? OdometerEnd : null,
                    Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes,
                    ProjectId = ProjectId
                };

                await _mediator.Send(updateCommand);
            }
            else
            {
                var createCommand = new CreateMileageEntryCommand
                {
                    VehicleId = SelectedVehicleId,
                    Date = Date,
                    StartLocation = string.IsNullOrWhiteSpace(StartLocation) ? null : StartLocation,
                    EndLocation = string.IsNullOrWhiteSpace(EndLocation) ? null : EndLocation,
                    Purpose = Purpose,
                    Miles = EntryMode == MileageEntryMode.Manual ? Miles : null,
                    IsRoundTrip = EntryMode == MileageEntryMode.Manual && IsRoundTrip,
                    OdometerStart = EntryMode == MileageEntryMode.Odometer ? OdometerStart : null,
                    OdometerEnd = EntryMode == MileageEntryMode.Odometer ? OdometerEnd : null,
                    Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes,
                    ProjectId = ProjectId
                };

                await _mediator.Send(createCommand);
            }

            OnSaved?.Invoke();
        }
        catch (Exception ex)
        {
            // On failure the exception message is shown and OnSaved is not called, so the dialog
            // stays open with the user's input intact.
            SetError(ex.Message);
        }
        finally
        {
            IsSaving = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }

    /// <summary>
    /// Opens Google Maps driving directions between the entered Start and Destination locations
    /// in the system's default web browser.
    /// </summary>
    [RelayCommand]
    private void OpenDirections()
    {
        // Repeats the CanOpenDirections condition, because the command itself has no CanExecute.
        if (string.IsNullOrWhiteSpace(StartLocation) || string.IsNullOrWhiteSpace(EndLocation))
        {
            return;
        }

        // Each location is escaped as its own path segment, so spaces and slashes stay inside it;
        // for example "A/B St" becomes "A%2FB%20St".
        var url = $"https://www.google.com/maps/dir/{Uri.EscapeDataString(StartLocation)}/{Uri.EscapeDataString(EndLocation)}";
        try
        {
            // UseShellExecute lets the operating system hand the URL to its default browser
            // instead of treating it as an executable path.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch
        {
            // Best effort: if the browser fails to open, there's no further recovery action.
        }
    }

    /// <summary>
    /// Computes driving miles between the Start and Destination locations,
    /// populating the Miles field.
    ///
    /// Uses the distance lookup service when a Google Maps API key is configured in
    /// settings. Falls back to an AI-based estimate from the active AI provider when no key
    /// is set or its call fails.
    ///
    /// On failure, an error message is set and the field is left unchanged so the user can
    /// still enter Miles manually.
    /// </summary>
    [RelayCommand]
    private async Task CalculateMilesAsync()
    {
        // Returns quietly without touching the flags or error state when either location is blank.
        if (string.IsNullOrWhiteSpace(StartLocation) || string.IsNullOrWhiteSpace(EndLocation))
        {
            return;
        }

        // The driving-time text from any earlier run is reset before the new attempt.
        IsCalculatingMiles = true;
        EstimatedDrivingTime = null;
        ClearError();

        try
        {
            decimal? distance = null;

            // 1) Prefer the distance lookup service when a key and the service's address
            // (setting Mileage:DistanceLookupBaseUrl) are configured.
            var apiKey = _settingsService?.GoogleMapsApiKey;
            // A missing key or a base URL that is not absolute skips the HTTP lookup entirely.
            var baseUrl = App.GetService<IConfiguration>()?["Mileage:DistanceLookupBaseUrl"];
            if (!string.IsNullOrWhiteSpace(apiKey) && Uri.TryCreate(baseUrl, UriKind.Absolute, out var baseAddress))
            {
                // A fresh client per call, disposed at the end of this block, with a 10-second
                // timeout.
                using var httpClient = new HttpClient { BaseAddress = baseAddress, Timeout = TimeSpan.FromSeconds(10) };
                var lookupService = new DistanceLookupService(httpClient, apiKey);
                var result = await lookupService.GetDrivingDistanceAsync(StartLocation, EndLocation);
                // A null result leaves distance unset, which sends control on to the AI fallback
                // below.
                if (result != null)
                {
                    distance = result.Miles;
                    EstimatedDrivingTime = result.DrivingTime != null ? $"Est. drive time: {result.DrivingTime}" : null;
                }
            }

            // 2) Fall back to AI estimate from the active provider when there is no key or the lookup failed.
            if (!distance.HasValue)
            {
                // The AI path gives no driving time, so any time text from the lookup is cleared
                // here.
                distance = await GetDistanceFromAiAsync(StartLocation, EndLocation);
                EstimatedDrivingTime = null;
            }

            if (distance.HasValue)
            {
                // Miles is only overwritten on success; the assignment runs the Miles hook, which
                // refreshes the deduction and CanSave.
                Miles = distance.Value;
            }
            else
            {
                // Neither source produced a value, so the user sees an error and any miles already
                // entered stay as they were.
                SetError("Could not calculate distance. Check your locations and try again.");
            }
        }
        catch (Exception ex)
        {
            SetError($"Error calculating distance: {ex.Message}");
        }
        finally
        {
            IsCalculatingMiles = false;
        }
    }

    /// <summary>
    /// Asks the first available AI provider for a driving-miles estimate between two locations.
    /// Returns null if no provider is available or the AI could not return a parseable number.
    /// </summary>
    private async Task<decimal?> GetDistanceFromAiAsync(string origin, string destination)
    {
        if (_chatAIService == null)
        {
            return null;
        }

        try
        {
            AIProvider? provider = null;
            // Providers are tried in a fixed order and the first one reported available is used;
            // when none is available the method returns null.
            foreach (var candidate in new[] { AIProvider.Claude, AIProvider.OpenAI, AIProvider.Gemini })
            {
                if (_chatAIService.IsProviderAvailable(candidate))
                {
                    provider = candidate;
                    break;
                }
            }

            if (provider == null)
            {
                return null;
            }

            // The prompt and the system message both ask for a bare number, because the reply is
            // parsed directly as a decimal below.
            var prompt =
                $"What is the driving distance in miles between \"{origin}\" and \"{destination}\"? " +
                "Reply with ONLY the number of miles as a decimal, nothing else. Example: 42.3";

            var response = await _chatAIService.GenerateResponseAsync(
                provider.Value,
                "You are a distance calculator. Respond with only a number representing driving distance in miles. No units, no explanation.",
                prompt);

            if (response.Success && !string.IsNullOrWhiteSpace(response.Content))
            {
                // Surrounding whitespace and all commas are removed, then the text is parsed with
                // the invariant culture. For example " 1,234.5 " parses as 1234.5, while "42
                // miles" fails and yields null.
                var trimmed = response.Content.Trim().Replace(",", "");
                // Zero or negative values are rejected, so they fall through to null just like
                // unparsable text.
                if (decimal.TryParse(trimmed, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var miles) && miles > 0)
                {
                    // Rounded to one decimal, so 42.37 becomes 42.4.
                    return Math.Round(miles, 1);
                }
            }
        }
        catch
        {
            // Swallow AI errors; caller will surface a friendly error to the user.
        }

        // Reached on an unavailable service, a failed response, an unparsable or non-positive
        // number, or a caught exception; CalculateMilesAsync then reports the failure.
        return null;
    }
}
