using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Import.QboMigration.DTOs;

namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

/// <summary>
/// ViewModel for the QBO migration results step.
/// </summary>
public partial class QboResultsStepViewModel : ViewModelBase
{
    /// <summary>
    /// Every computed property that reads Result is listed here; a new one must be added too, or
    /// the view will not refresh it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasResult), nameof(IsSuccess), nameof(HasErrors), nameof(Title), nameof(Subtitle), nameof(DurationText))]
    private MigrationResultDto? _result;

    /// <summary>
    /// Whether results are available.
    /// </summary>
    public bool HasResult => Result is not null;

    /// <summary>
    /// Whether the migration was successful.
    /// </summary>
    public bool IsSuccess => Result?.Success ?? false;

    /// <summary>
    /// Whether there were errors.
    /// </summary>
    public bool HasErrors => Result?.Errors.Count > 0;

    /// <summary>
    /// Result title based on success.
    /// </summary>
    public string Title => IsSuccess ? "Migration Complete!" : "Migration Failed";

    /// <summary>
    /// Result subtitle with summary.
    /// </summary>
    public string Subtitle
    {
        get
        {
            if (Result is null)
            {
                return string.Empty;
            }

            // A failed run always gets the fixed message, whatever counts the result holds.
            if (!IsSuccess)
            {
                return "The migration encountered errors and could not complete.";
            }

            var parts = new List<string>();

            // Zero counts are left out, so a successful run that created nothing gives an empty
            // subtitle.
            if (Result.TransactionsImported > 0)
            {
                // The N0 format adds group separators by culture, e.g. 12345 gives "12,345".
                parts.Add($"{Result.TransactionsImported:N0} transactions imported");
            }

            if (Result.AccountsCreated.Count > 0)
            {
                parts.Add($"{Result.AccountsCreated.Count} accounts created");
            }

            if (Result.CategoriesCreated.Count > 0)
            {
                parts.Add($"{Result.CategoriesCreated.Count} categories created");
            }

            if (Result.PayeesCreated > 0)
            {
                parts.Add($"{Result.PayeesCreated} payees created");
            }

            return string.Join(", ", parts);
        }
    }

    /// <summary>
    /// Duration text.
    /// </summary>
    public string DurationText
    {
        get
        {
            if (Result is null)
            {
                return string.Empty;
            }

            var duration = Result.Duration;
            if (duration.TotalMinutes >= 1)
            {
                // Whole minutes and seconds are used, so 1 min 5.9 s shows as "1m 5s"; the Minutes
                // component wraps at an hour, so 61 minutes would show as "1m".
                return $"Completed in {duration.Minutes}m {duration.Seconds}s";
            }

            // Under one minute, only tenths of a second are shown, since integer division drops
            // the rest: 4 s 870 ms gives "Completed in 4.8s".
            return $"Completed in {duration.Seconds}.{duration.Milliseconds / 100}s";
        }
    }

    /// <summary>
    /// Accounts that were created.
    /// </summary>
    public ObservableCollection<CreatedAccountDto> AccountsCreated { get; } = [];

    /// <summary>
    /// Categories that were created.
    /// </summary>
    public ObservableCollection<CreatedCategoryDto> CategoriesCreated { get; } = [];

    /// <summary>
    /// Account import results.
    /// </summary>
    public ObservableCollection<AccountImportResultDto> AccountResults { get; } = [];

    /// <summary>
    /// Error messages.
    /// </summary>
    public ObservableCollection<string> Errors { get; } = [];

    /// <summary>
    /// Action to navigate to an account.
    /// </summary>
    public Action<Guid>? NavigateToAccount { get; set; }

    /// <summary>
    /// Initialize with migration result data.
    /// </summary>
    public void Initialize(MigrationResultDto result)
    {
        // Set first so the title, subtitle and flags are current before the lists are repopulated.
        Result = result;

        // Populate accounts created
        AccountsCreated.Clear();
        foreach (var account in result.AccountsCreated)
        {
            AccountsCreated.Add(account);
        }

        // Populate categories created
        CategoriesCreated.Clear();
        foreach (var category in result.CategoriesCreated)
        {
            CategoriesCreated.Add(category);
        }

        // Populate account results
        AccountResults.Clear();
        foreach (var account in result.AccountResults)
        {
            AccountResults.Add(account);
        }

        // Populate errors
        Errors.Clear();
        foreach (var error in result.Errors)
        {
            Errors.Add(error);
        }
    }

    [RelayCommand]
    private void ViewAccount(Guid accountId)
    {
        // Does nothing until the host assigns NavigateToAccount.
        NavigateToAccount?.Invoke(accountId);
    }
}

/// <summary>
/// ViewModel for an account import result.
/// </summary>
public class AccountResultViewModel : ViewModelBase
{
    private readonly AccountImportResultDto _result;

    public AccountResultViewModel(AccountImportResultDto result)
    {
        _result = result;
    }

    public string AccountName => _result.AccountName;
    public Guid AccountId => _result.AccountId;
    public bool IsNewAccount => _result.IsNewAccount;
    public int TransactionsImported => _result.TransactionsImported;
    public int DuplicatesSkipped => _result.DuplicatesSkipped;
    public int Errors => _result.Errors;
    public decimal FinalBalance => _result.FinalBalance;

    /// <summary>
    /// Any per-account error count above zero changes the icon to a warning, even if transactions
    /// were imported.
    /// </summary>
    public string StatusIcon => Errors > 0 ? "Warning" : "Checkmark";
    public string StatusText => IsNewAccount ? "New Account" : "Existing Account";
}
