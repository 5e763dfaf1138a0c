/*
 * Loads an AI usage summary for the chosen period through the mediator, turns the totals into
 * display strings and refills the per-provider list. A load runs at construction, on the refresh
 * command and whenever SelectedPeriod changes, and each run sets IsLoading for its duration.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using MediatR;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Queries.GetAIUsageSummary;
using RenlaRa.Application.AI.Services;
using RenlaRa.Desktop.Services;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// ViewModel for the Settings → Usage sub-tab
/// </summary>
public partial class AIUsageViewModel : ViewModelBase
{
    private readonly IScopedMediator _mediator;

    [ObservableProperty]
    private string _selectedPeriod = "Last 30 days";

    [ObservableProperty]
    private int _totalCalls;

    [ObservableProperty]
    private string _totalTokensDisplay = "0";

    [ObservableProperty]
    private string _totalCostDisplay = "$0.00";

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _hasData;

    [ObservableProperty]
    private string _pricingDisclaimer = AITokenPricingService.GetPricingDisclaimer();

    public ObservableCollection<AIUsageByProviderDto> ByProvider { get; } = new();
    public ObservableCollection<string> PeriodOptions { get; } = new() { "Last 7 days", "Last 30 days", "Last 90 days", "All Time" };

    public AIUsageViewModel(IScopedMediator mediator)
    {
        _mediator = mediator;
        // The returned task is not awaited, so the view model is handed back while this first load
        // may still be running.
        LoadUsageAsync();
    }

    [RelayCommand]
    private async Task RefreshUsageAsync()
    {
        await LoadUsageAsync();
    }

    private async Task LoadUsageAsync()
    {
        IsLoading = true;
        try
        {
            var (from, to) = GetDateRange();
            var query = new GetAIUsageSummaryQuery(from, to);
            var result = await _mediator.Send(query);

            TotalCalls = result.TotalCalls;
            TotalTokensDisplay = FormatTokenCount(result.TotalTokens);
            // A zero total shows "Free"; any other cost shows four decimals, e.g. 0.0123 becomes
            // "$0.0123".
            TotalCostDisplay = result.TotalEstimatedCostUsd == 0
                ? "Free"
                : $"${result.TotalEstimatedCostUsd:F4}";

            // Clearing first keeps the list to the providers of the latest result only.
            ByProvider.Clear();
            foreach (var provider in result.ByProvider)
            {
                ByProvider.Add(provider);
            }

            HasData = result.TotalCalls > 0;
        }
        catch (Exception)
        {
            // Exceptions are swallowed; HasData false is the only signal that the load failed.
            HasData = false;
        }
        finally
        {
            IsLoading = false;
        }
    }

    private (DateTime From, DateTime To) GetDateRange()
    {
        var now = DateTime.UtcNow;
        // Every range ends at the current UTC time, "All Time" starts at DateTime.MinValue, and
        // any unrecognised period text falls back to 30 days.
        return SelectedPeriod switch
        {
            "Last 7 days" => (now.AddDays(-7), now),
            "Last 30 days" => (now.AddDays(-30), now),
            "Last 90 days" => (now.AddDays(-90), now),
            "All Time" => (DateTime.MinValue, now),
            _ => (now.AddDays(-30), now)
        };
    }

    private static string FormatTokenCount(int tokens)
    {
        // One decimal with a suffix, e.g. 1,500,000 gives "1.5M" and 2,345 gives "2.3K"; 999,999
        // rounds to "1000.0K" because it stays below the million threshold.
        if (tokens >= 1_000_000)
            return $"{tokens / 1_000_000.0:F1}M";
        if (tokens >= 1_000)
            return $"{tokens / 1_000.0:F1}K";
        return tokens.ToString("N0");
    }

    /// <summary>
    /// Called by the generated SelectedPeriod setter, so each period change starts a reload that is
    /// not awaited.
    /// </summary>
    partial void OnSelectedPeriodChanged(string value) => LoadUsageAsync();
}
