using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;

namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// ViewModel for the Account Selection step in import wizard
/// Recommends the most likely account based on account number, balance and institution
/// </summary>
public partial class AccountSelectionStepViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly ILogger<AccountSelectionStepViewModel>? _logger;

    [ObservableProperty]
    private ImportFileInfo? _importFile;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccountSelected))]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    [NotifyPropertyChangedFor(nameof(IsCreateNewSelected))]
    private ImportAccountOption? _selectedAccount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccountSelected))]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    [NotifyPropertyChangedFor(nameof(IsCreateNewSelected))]
    private bool _createNewAccount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowTip))]
    private string? _tipMessage;

    /// <summary>
    /// Raised when user selects an account - parent should call OnWizardNext
    /// </summary>
    public Action<ImportAccountOption>? OnAccountSelected { get; set; }

    /// <summary>
    /// Raised when user wants to create a new account - parent should call OnWizardNext
    /// </summary>
    public Action? OnCreateNewAccountRequested { get; set; }

    /// <summary>
    /// Available accounts for selection
    /// </summary>
    public ObservableCollection<ImportAccountOption> Accounts { get; } = [];

    public AccountSelectionStepViewModel(IMediator mediator, ILogger<AccountSelectionStepViewModel> logger)
    {
        _mediator = mediator;
        _logger = logger;
    }

    // Parameterless constructor for designer support
    public AccountSelectionStepViewModel() : this(null!, null!) { }

    public void Initialize(ImportFileInfo importFile)
    {
        _logger?.LogDebug("[AccountSelection] Initialize called");
        _logger?.LogDebug("[AccountSelection] Current ImportFile: {CurrentFile}", ImportFile?.FilePath);
        _logger?.LogDebug("[AccountSelection] New importFile: {NewFile}", importFile?.FilePath);
        _logger?.LogDebug("[AccountSelection] Accounts.Count: {Count}", Accounts.Count);
        _logger?.LogDebug("[AccountSelection] SelectedAccount: {SelectedAccount}", SelectedAccount?.Name);

        // Two null file paths count as the same file.
        var sameFile = ImportFile?.FilePath == importFile?.FilePath;
        var hasAccounts = Accounts.Count > 0;
        var hasSelection = SelectedAccount != null;

        // Only preserve selection if everything matches (same file AND has accounts AND has selection)
        if (sameFile && hasAccounts && hasSelection)
        {
            _logger?.LogDebug("[AccountSelection] Preserving existing selection: {SelectedAccount}", SelectedAccount?.Name);
            return;
        }

        _logger?.LogDebug("[AccountSelection] Loading accounts - sameFile={SameFile}, hasAccounts={HasAccounts}, hasSelection={HasSelection}", sameFile, hasAccounts, hasSelection);

        // Clear manual selection to allow auto-selection by balance match
        SelectedAccount = null;

        // A new non-null file already starts the load through OnImportFileChanged
        var hookLoads = importFile != null && !EqualityComparer<ImportFileInfo?>.Default.Equals(ImportFile, importFile);
        ImportFile = importFile;
        // Load accounts asynchronously, then auto-select
        if (!hookLoads)
            _ = LoadAndAutoSelectAsync();
    }

    /// <summary>
    /// The auto-select must run after the load, because it reads the MatchScore values that the
    /// load sets on Accounts.
    /// </summary>
    private async Task LoadAndAutoSelectAsync()
    {
        await LoadAccountsAsync();
        AutoSelectMatchingAccount();
    }

    public async Task InitializeAsync(ImportFileInfo importFile)
    {
        ImportFile = importFile;
        await LoadAccountsAsync();
        AutoSelectMatchingAccount();
    }

    /// <summary>
    /// For a new file this starts the load, and Initialize then skips its own load.
    /// </summary>
    partial void OnImportFileChanged(ImportFileInfo? value)
    {
        if (value != null)
        {
            _ = LoadAndAutoSelectAsync();
        }
    }

    private async Task LoadAccountsAsync()
    {
        // This is null only when the parameterless designer constructor was used, and then the
        // list stays empty.
        if (_mediator == null) return;

        // The list is cleared before the await, so the view shows an empty list while the query
        // runs.
        Accounts.Clear();

        var accounts = await _mediator.Send(new GetAllAccountsQuery(false, false));
        _logger?.LogDebug("[AccountSelection] Loaded {Count} accounts from database", accounts.Count);

        // Filter to active accounts only
        var activeAccounts = accounts.Where(a => a.Status != "Archived" && a.Status != "Closed").ToList();
        _logger?.LogDebug("[AccountSelection] {Count} active accounts after filtering", activeAccounts.Count);

        // Filter by account type if detected (be lenient - allow mismatches)
        var filteredAccounts = string.IsNullOrEmpty(ImportFile?.DetectedAccountType)
            ? activeAccounts
            : activeAccounts.Where(a => IsCompatibleAccountType(a.AccountType, ImportFile!.DetectedAccountType!));

        _logger?.LogInformation("[AccountSelection] ImportFile.Metadata exists: {HasMetadata}", ImportFile?.Metadata != null);
        _logger?.LogInformation("[AccountSelection] Statement BeginningBalance: {BeginningBalance}", ImportFile?.Metadata?.BeginningBalance);
        _logger?.LogInformation("[AccountSelection] Statement EndingBalance: {EndingBalance}", ImportFile?.Metadata?.EndingBalance);
        _logger?.LogInformation("[AccountSelection] AccountInFile: {AccountInFile}", ImportFile?.AccountInFile);
        _logger?.LogInformation("[AccountSelection] DetectedAccountType: {AccountType}", ImportFile?.DetectedAccountType);
        _logger?.LogInformation("[AccountSelection] InstitutionName: {InstitutionName}", ImportFile?.Metadata?.InstitutionName);

        // Accounts are added sorted by type then name, so when two options tie on MatchScore, the
        // auto-select picks the earlier one in this order.
        foreach (var account in filteredAccounts.OrderBy(a => a.AccountType).ThenBy(a => a.Name))
        {
            var option = new ImportAccountOption
            {
                Id = account.Id,
                Name = account.Name,
                Type = account.AccountType,
                Balance = account.CurrentBalance,
                AccountNumber = account.AccountNumberMasked
            };

            // Check if this account matches the imported file metadata/balance
            var statementOpeningBalance = ImportFile?.Metadata?.BeginningBalance;
            var statementInstitution = ImportFile?.Metadata?.InstitutionName;
            var statementAccountNumber = ImportFile?.AccountInFile;  // Check AccountInFile first (extracted from statement)
            var detectedType = ImportFile?.DetectedAccountType;

            _logger?.LogDebug("[AccountSelection] Checking account '{AccountName}': CurrentBalance={CurrentBalance:C}, OpeningBalance={OpeningBalance:C}, Institution={Institution}, AccountNumber={AccountNumber}",
                account.Name, account.CurrentBalance, account.OpeningBalance, account.InstitutionName, account.AccountNumberMasked);

            // Each check runs only while score is below its own floor, so a stronger match is
            // never lowered. For example, a 100 from the account number skips the balance,
            // institution and name checks.
            int score = 0;
            string? reason = null;

            // CHECK ACCOUNT NUMBER FIRST (strongest match - from file or derived from statement)
            // AccountInFile contains the account number extracted from the statement
            // AccountNumberMasked in DB contains a masked format ending in the last digits
            if (!string.IsNullOrEmpty(statementAccountNumber))
            {
                // Extract last 4 digits from full account number
                var statementLast4 = ExtractLast4Digits(statementAccountNumber);
                // AccountNumberMasked keeps only digits too, so "****1234" and "1234" both give
                // "1234". A number with fewer than 4 digits returns all of its digits, and one
                // with no digits returns null.
                var accountLast4 = ExtractLast4Digits(account.AccountNumberMasked);
                // Also check if account NAME contains the last 4 digits
                var nameLast4 = ExtractLast4DigitsFromName(account.Name);

                _logger?.LogDebug("[AccountSelection] Comparing account numbers: File='{FileAccount}' (last4={FileLast4}), Stored='{StoredAccount}' (last4={StoredLast4}), NameLast4={NameLast4}",
                    statementAccountNumber, statementLast4, account.AccountNumberMasked, accountLast4, nameLast4);

                // A statement number with no digits gives null here, and then neither number check
                // can score.
                if (!string.IsNullOrEmpty(statementLast4))
                {
                    if (statementLast4 == accountLast4)
                    {
                        // Account number match - HIGHEST SCORE
                        score = 100;
                        reason = $"Account number matches (****{statementLast4})";
                        _logger?.LogInformation("[AccountSelection] HIGH SCORE (account number match): {AccountName} - ****{Last4}, Score={Score}", account.Name, statementLast4, score);
                    }
                    else if (!string.IsNullOrEmpty(nameLast4) && statementLast4 == nameLast4)
                    {
                        // Account name contains the matching last 4 digits
                        score = 95;
                        reason = $"Account name contains matching number (****{statementLast4})";
                        _logger?.LogInformation("[AccountSelection] HIGH SCORE (name contains account number): {AccountName} - ****{Last4}, Score={Score}", account.Name, statementLast4, score);
                    }
                }
            }

            // Check balance match - MEDIUM SCORE (only if account number didn't match)
            if (score < 50 && statementOpeningBalance.HasValue)
            {
                // The name says closing, but this holds the absolute statement opening balance. It
                // is compared against absolute stored balances so that sign conventions can
                // differ, for example a card kept as -250.00 still matches a statement opening of
                // 250.00.
                var fileClosing = Math.Abs(statementOpeningBalance.Value);
                var storedOpening = Math.Abs(account.OpeningBalance);
                var storedCurrent = Math.Abs(account.CurrentBalance);

                // Check if stored opening balance or current balance matches statement opening balance
                var openingDiff = Math.Abs(account.OpeningBalance - statementOpeningBalance.Value);
                var storedOpeningDiff = Math.Abs(storedOpening - fileClosing);

                // Differences under one cent count as equal. Either a signed or an unsigned match
                // on the opening balance scores 60.
                if (openingDiff < 0.01m || storedOpeningDiff < 0.01m)
                {
                    // Opening balance match - MEDIUM-HIGH SCORE
                    score = 60;
                    reason = "Opening balance matches statement";
                    _logger?.LogInformation("[AccountSelection] SCORE (opening balance match): {AccountName}, Score={Score}", account.Name, score);
                }
                else
                {
                    // Check if current balance matches (account may have new transactions)
                    var currentDiff = Math.Abs(account.CurrentBalance - statementOpeningBalance.Value);
                    var storedCurrentDiff = Math.Abs(storedCurrent - fileClosing);

                    // The current balance is tried only when the opening balance did not match,
                    // and it scores lower at 50.
                    if (currentDiff < 0.01m || storedCurrentDiff < 0.01m)
                    {
                        // Current balance match - MEDIUM SCORE
                        score = 50;
                        reason = "Current balance matches statement start";
                        _logger?.LogInformation("[AccountSelection] SCORE (current balance match): {AccountName}, Score={Score}", account.Name, score);
                    }
                }
            }

            // Check institution match - LOW SCORE fallback
            if (score < 30 && !string.IsNullOrEmpty(statementInstitution))
            {
                var instNameMatch = !string.IsNullOrEmpty(account.InstitutionName) &&
                    (account.InstitutionName.Contains(statementInstitution, StringComparison.OrdinalIgnoreCase) ||
                     statementInstitution.Contains(account.InstitutionName, StringComparison.OrdinalIgnoreCase));
                // The second test takes the first two space-separated words of the bank name and
                // needs every one of them to be longer than 2 characters and present in the
                // account name. A two-letter first word makes this test fail.
                var accountNameInst = account.Name.Contains(statementInstitution, StringComparison.OrdinalIgnoreCase) ||
                    statementInstitution.Split(' ').Take(2).All(word => word.Length > 2 && account.Name.Contains(word, StringComparison.OrdinalIgnoreCase));

                if (instNameMatch)
                {
                    score = 40;
                    reason = $"Bank name matches: {statementInstitution}";
                    _logger?.LogInformation("[AccountSelection] SCORE (institution match): {AccountName}, Score={Score}", account.Name, score);
                }
                else if (accountNameInst)
                {
                    score = 30;
                    reason = $"Bank name in account: {statementInstitution}";
                    _logger?.LogInformation("[AccountSelection] SCORE (bank name in account): {AccountName}, Score={Score}", account.Name, score);
                }
            }

            // Check if account name matches detected account number in file (alternative check)
            if (score < 10 && !string.IsNullOrEmpty(statementAccountNumber) && account.Name.Contains(statementAccountNumber, StringComparison.OrdinalIgnoreCase))
            {
                score = 10;
                reason = $"Account name matches file info";
                _logger?.LogInformation("[AccountSelection] SCORE (name match): {AccountName}, Score={Score}", account.Name, score);
            }

            // Only a positive score marks an option recommended, so accounts with no match keep
            // MatchScore 0 and are never auto-selected.
            if (score > 0)
            {
                option.IsRecommended = true;
                option.RecommendationReason = reason;
                option.MatchScore = score;
            }

            Accounts.Add(option);
        }

        _logger?.LogDebug("[AccountSelection] Added {Count} accounts to selection list", Accounts.Count);
    }

    /// <summary>
    /// Account type compatibility check - currently accepts every account type
    /// </summary>
    private static bool IsCompatibleAccountType(string accountType, string fileType)
    {
        // Always allow selection - let user decide if account type matches
        // Bank statements can have different format variations
        return true;
    }

    private void AutoSelectMatchingAccount()
    {
        _logger?.LogDebug("[AccountSelection] AutoSelectMatchingAccount called, {Count} accounts available", Accounts.Count);

        // First try: Find the BEST match (highest match score) among recommended accounts
        var bestMatch = Accounts
            .Where(a => a.IsRecommended && a.MatchScore > 0)
            .OrderByDescending(a => a.MatchScore)
            .FirstOrDefault();

        if (bestMatch != null)
        {
            _logger?.LogInformation("[AccountSelection] Auto-selecting BEST account: {AccountName} (Score: {Score}, Reason: {Reason})",
                bestMatch.Name, bestMatch.MatchScore, bestMatch.RecommendationReason);
            SelectedAccount = bestMatch;
            TipMessage = bestMatch.RecommendationReason ?? $"Recommended: {bestMatch.Name}";
            return;
        }

        // No recommended account - user must choose manually
        _logger?.LogWarning("[AccountSelection] No recommended account found - manual selection required");
        // The existing SelectedAccount is not changed here. Initialize has already cleared it
        // before the load.
        TipMessage = null;
    }

    public bool HasAccountSelected => SelectedAccount != null;
    public bool IsCreateNewSelected => CreateNewAccount;
    /// <summary>
    /// Choosing to create a new account sets SelectedAccount to null, so CanProceed and Validate
    /// both stay false in that mode.
    /// </summary>
    public bool CanProceed => SelectedAccount != null;
    public bool ShowTip => !string.IsNullOrEmpty(TipMessage);

    [RelayCommand]
    private void SelectAccount(ImportAccountOption account)
    {
        // The two choices exclude each other: picking an account clears the create-new flag, and
        // SelectCreateNew clears the selected account.
        CreateNewAccount = false;
        SelectedAccount = account;
        OnAccountSelected?.Invoke(account);
    }

    [RelayCommand]
    private void SelectCreateNew()
    {
        SelectedAccount = null;
        CreateNewAccount = true;
        OnCreateNewAccountRequested?.Invoke();
    }

    partial void OnSelectedAccountChanged(ImportAccountOption? value)
    {
        // ShowTip is computed from TipMessage, yet it is raised here when the selection changes.
        OnPropertyChanged(nameof(ShowTip));
    }

    public bool Validate()
    {
        if (!HasAccountSelected)
        {
            SetError("Please select an account to import into.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Extract the last 4 digits from an account number string
    /// </summary>
    private static string? ExtractLast4Digits(string? accountNumber)
    {
        if (string.IsNullOrWhiteSpace(accountNumber))
            return null;

        // Extract only digits
        var digits = new string(accountNumber.Where(char.IsDigit).ToArray());

        if (digits.Length >= 4)
            return digits[^4..];  // Last 4 characters

        return digits.Length > 0 ? digits : null;
    }

    /// <summary>
    /// Extract last 4 digits from account name if it contains an account number
    /// e.g., "Visa ****1234" -> "1234", "Chequing (ending 5678)" -> "5678"
    /// </summary>
    private static string? ExtractLast4DigitsFromName(string? accountName)
    {
        if (string.IsNullOrWhiteSpace(accountName))
            return null;

        // Pattern: three or more asterisks followed by 4 digits
        var match = Regex.Match(accountName, @"\*{3,}(\d{4})", RegexOptions.IgnoreCase);
        if (match.Success)
            return match.Groups[1].Value;

        // Pattern: three or more x's followed by 4 digits
        match = Regex.Match(accountName, @"[xX]{3,}(\d{4})", RegexOptions.IgnoreCase);
        if (match.Success)
            return match.Groups[1].Value;

        // Pattern: 4 digits at the end of a parenthesized part
        match = Regex.Match(accountName, @"\(.*?(\d{4})\)", RegexOptions.IgnoreCase);
        if (match.Success)
            return match.Groups[1].Value;

        // Pattern: "ending {4digits}"
        match = Regex.Match(accountName, @"ending\s*(\d{4})", RegexOptions.IgnoreCase);
        if (match.Success)
            return match.Groups[1].Value;

        // Pattern: "ends in {4digits}" or "end in {4digits}"
        match = Regex.Match(accountName, @"ends?\s*in\s*(\d{4})", RegexOptions.IgnoreCase);
        if (match.Success)
            return match.Groups[1].Value;

        // Pattern: " #{4digits}" at end
        match = Regex.Match(accountName, @"#(\d{4})$", RegexOptions.IgnoreCase);
        if (match.Success)
            return match.Groups[1].Value;

        return null;
    }
}
