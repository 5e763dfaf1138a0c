/*
 * Card view models for a bank sync screen. Each ConnectionCardViewModel is built from a
 * BankConnectionInfo and wraps its accounts in LinkedAccountCardViewModel children. It turns
 * timestamps into display text and token-state flags once, at construction. Card commands do no
 * work themselves: they raise SyncRequested, EditRequested, DisconnectRequested or
 * RefreshTokenRequested for a subscriber, which reports back through UpdateAfterSync or
 * SetSyncError. DisconnectDialogViewModel holds the connection being confirmed from Show until it
 * raises Confirmed or Cancelled.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Banking.Services;

namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// Represents a single bank connection card in the UI.
/// </summary>
public partial class ConnectionCardViewModel : ObservableObject
{
    // Connection data
    public Guid Id { get; }
    public string InstitutionName { get; }
    public DateTime CreatedAt { get; }
    public DateTime? TokenExpirationDate { get; }
    /// <summary>
    /// Read from LinkedAccounts on each access, and it raises no PropertyChanged of its own.
    /// </summary>
    public int AccountCount => LinkedAccounts.Count;
    /// <summary>
    /// Yields Connected followed by the abbreviated month, the day and the four-digit year,
    /// formatted with the current culture.
    /// </summary>
    public string CreatedDateText => $"Connected {CreatedAt:MMM d, yyyy}";

    public ObservableCollection<LinkedAccountCardViewModel> LinkedAccounts { get; } = new();

    [ObservableProperty]
    private BankConnectionStatusInfo _status;

    [ObservableProperty]
    private string? _statusMessage;

    [ObservableProperty]
    private bool _isSyncing;

    [ObservableProperty]
    private string? _lastSyncText;

    [ObservableProperty]
    private string? _tokenExpirationText;

    [ObservableProperty]
    private bool _isTokenExpiringSoon;

    [ObservableProperty]
    private bool _isTokenExpired;

    [ObservableProperty]
    private bool _isTokenNormal;

    [ObservableProperty]
    private int _newTransactionsCount;

    [ObservableProperty]
    private bool _isExpanded = true;

    public ConnectionCardViewModel(BankConnectionInfo connection)
    {
        Id = connection.Id;
        InstitutionName = connection.InstitutionName;
        // Assigned through the generated properties, so each assignment raises PropertyChanged.
        Status = connection.Status;
        StatusMessage = connection.LastError;
        CreatedAt = connection.CreatedAt;
        TokenExpirationDate = connection.TokenExpirationDate;
        NewTransactionsCount = connection.NewTransactionsCount;

        foreach (var account in connection.LinkedAccounts)
        {
            LinkedAccounts.Add(new LinkedAccountCardViewModel(account));
        }

        UpdateLastSyncText(connection.LastSuccessfulSync);
        // Must run after TokenExpirationDate is assigned above, because
        // UpdateTokenExpirationStatus reads that property rather than taking a parameter.
        UpdateTokenExpirationStatus();
    }

    /// <summary>
    /// Fills fixed sample values so a designer can render the card without a BankConnectionInfo.
    /// These texts are literals and are not derived from the dates.
    /// </summary>
    public ConnectionCardViewModel()
    {
        // Default constructor for design-time preview
        Id = Guid.NewGuid();
        InstitutionName = "Sample Bank";
        Status = BankConnectionStatusInfo.Active;
        CreatedAt = DateTime.Now.AddDays(-30);
        TokenExpirationDate = DateTime.Now.AddDays(30);
        LastSyncText = "2 hours ago";
        TokenExpirationText = "Expires Feb 5, 2026";
        IsTokenNormal = true;
    }

    /// <summary>
    /// Sorts the time elapsed since lastSync, measured against UtcNow, into buckets and truncates
    /// the count. 45 seconds gives Just now; 90 minutes gives 1 hours ago, since TotalHours 1.5 is
    /// cast to 1; 50 hours gives 2 days ago. The text is computed once and does not advance with
    /// the clock.
    /// </summary>
    private void UpdateLastSyncText(DateTime? lastSync)
    {
        if (!lastSync.HasValue)
        {
            LastSyncText = "Never synced";
            return;
        }

        var timeSince = DateTime.UtcNow - lastSync.Value;
        if (timeSince.TotalMinutes < 1)
            LastSyncText = "Just now";
        else if (timeSince.TotalMinutes < 60)
            LastSyncText = $"{(int)timeSince.TotalMinutes} minutes ago";
        else if (timeSince.TotalHours < 24)
            LastSyncText = $"{(int)timeSince.TotalHours} hours ago";
        else
            LastSyncText = $"{(int)timeSince.TotalDays} days ago";
    }

    /// <summary>
    /// Each branch sets the text and at most one of the three flags, so a view can bind each visual
    /// state on its own. With no expiration date, all three flags are false and the text is null.
    /// If 3.8 days remain, the int cast gives Expires in 3 days; if 0.5 days remain, it gives
    /// Expires in 0 days.
    /// </summary>
    private void UpdateTokenExpirationStatus()
    {
        if (!TokenExpirationDate.HasValue)
        {
            TokenExpirationText = null;
            IsTokenExpiringSoon = false;
            IsTokenExpired = false;
            IsTokenNormal = false;
            return;
        }

        var daysUntilExpiry = (TokenExpirationDate.Value - DateTime.UtcNow).TotalDays;

        if (daysUntilExpiry <= 0)
        {
            TokenExpirationText = "Token expired";
            IsTokenExpired = true;
            IsTokenExpiringSoon = false;
            IsTokenNormal = false;
        }
        else if (daysUntilExpiry <= 7)
        {
            TokenExpirationText = $"Expires in {(int)daysUntilExpiry} days";
            IsTokenExpiringSoon = true;
            IsTokenExpired = false;
            IsTokenNormal = false;
        }
        else
        {
            TokenExpirationText = $"Token expires: {TokenExpirationDate.Value:MMM d, yyyy}";
            IsTokenExpiringSoon = false;
            IsTokenExpired = false;
            IsTokenNormal = true;
        }
    }

    /// <summary>
    /// Called after a successful sync. Resets Status to Active and clears any message left by
    /// SetSyncError. The linked account cards are not changed here.
    /// </summary>
    public void UpdateAfterSync(int newTransactions)
    {
        LastSyncText = "Just now";
        NewTransactionsCount = newTransactions;
        Status = BankConnectionStatusInfo.Active;
        StatusMessage = null;
    }

    /// <summary>
    /// Leaves LastSyncText and NewTransactionsCount as they were, so the card still shows the last
    /// good sync beside the error.
    /// </summary>
    public void SetSyncError(string errorMessage)
    {
        Status = BankConnectionStatusInfo.Error;
        StatusMessage = errorMessage;
    }

    /// <summary>
    /// Each command only raises its event with this card as the sender, so a handler can find the
    /// connection through the sender's Id. With no subscriber, the call does nothing.
    /// </summary>
    [RelayCommand]
    private void Sync()
    {
        SyncRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Edit()
    {
        EditRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Disconnect()
    {
        DisconnectRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void RefreshToken()
    {
        RefreshTokenRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    public event EventHandler? SyncRequested;
    public event EventHandler? EditRequested;
    public event EventHandler? DisconnectRequested;
    public event EventHandler? RefreshTokenRequested;
}

/// <summary>
/// Represents a linked bank account within a connection card.
/// </summary>
public partial class LinkedAccountCardViewModel : ObservableObject
{
    public Guid Id { get; }
    public string Name { get; }
    public string MaskedNumber { get; }
    public string AccountType { get; }
    public string? InternalAccountName { get; }
    public decimal Balance { get; }

    [ObservableProperty]
    private bool _isEnabled;

    [ObservableProperty]
    private string? _lastSyncText;

    /// <summary>
    /// Derived from SyncProgress. OnSyncProgressChanged below raises its notification, because the
    /// generator notifies only SyncProgress itself.
    /// </summary>
    public bool IsSyncing => SyncProgress == SyncProgressStatus.Downloading || SyncProgress == SyncProgressStatus.Processing;

    [ObservableProperty]
    private int _newTransactionsCount;

    [ObservableProperty]
    private SyncProgressStatus _syncProgress = SyncProgressStatus.Waiting;

    /// <summary>
    /// Partial hook generated for SyncProgress. It runs when the value changes through the property
    /// setter.
    /// </summary>
    partial void OnSyncProgressChanged(SyncProgressStatus value)
    {
        OnPropertyChanged(nameof(IsSyncing));
    }

    public LinkedAccountCardViewModel(LinkedBankAccountInfo account)
    {
        Id = account.Id;
        Name = account.Name;
        MaskedNumber = account.MaskedNumber;
        AccountType = account.AccountType;
        InternalAccountName = account.InternalAccountName;
        IsEnabled = account.IsEnabled;
        Balance = account.CurrentBalance;

        // Uses the same buckets as the connection card but with short suffixes, so 3 hours gives
        // 3h ago. With no LastSyncDate, the text stays null.
        if (account.LastSyncDate.HasValue)
        {
            var timeSince = DateTime.UtcNow - account.LastSyncDate.Value;
            if (timeSince.TotalMinutes < 1)
                LastSyncText = "Just now";
            else if (timeSince.TotalMinutes < 60)
                LastSyncText = $"{(int)timeSince.TotalMinutes}m ago";
            else if (timeSince.TotalHours < 24)
                LastSyncText = $"{(int)timeSince.TotalHours}h ago";
            else
                LastSyncText = $"{(int)timeSince.TotalDays}d ago";
        }
    }

    public LinkedAccountCardViewModel()
    {
        Id = Guid.NewGuid();
        Name = "Sample Account";
        MaskedNumber = "****1234";
        AccountType = "Checking";
        InternalAccountName = "My Checking";
        IsEnabled = true;
        Balance = 5234.56m;
        LastSyncText = "2h ago";
    }
}

/// <summary>
/// View model for the disconnect confirmation dialog.
/// </summary>
public partial class DisconnectDialogViewModel : ObservableObject
{
    /// <summary>
    /// Set by Show and read when DisconnectAsync raises Confirmed. The private setter ties it to
    /// the dialog's current opening.
    /// </summary>
    public Guid ConnectionId { get; private set; }

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private string _institutionName = string.Empty;

    [ObservableProperty]
    private bool _isDisconnecting;

    public DisconnectDialogViewModel()
    {
    }

    /// <summary>
    /// Resets IsDisconnecting so a reopened dialog starts in its idle state. IsVisible is set last,
    /// after the content it displays.
    /// </summary>
    public void Show(Guid connectionId, string institutionName)
    {
        ConnectionId = connectionId;
        InstitutionName = institutionName;
        IsDisconnecting = false;
        IsVisible = true;
    }

    public void Hide()
    {
        IsVisible = false;
    }

    [RelayCommand]
    private void Cancel()
    {
        Hide();
        // Hides the dialog before raising Cancelled, so handlers see it already closed.
        Cancelled?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private async Task DisconnectAsync()
    {
        // Ignores a second call made while one is still in progress.
        if (IsDisconnecting) return;
        
        IsDisconnecting = true;
        
        try
        {
            // Simulate async operation (e.g., calling API to revoke access)
            await Task.Delay(500);
            
            Hide();
            Confirmed?.Invoke(this, ConnectionId);
        }
        finally
        {
            // Placed in finally so the flag clears even if a Confirmed handler throws.
            IsDisconnecting = false;
        }
    }

    public event EventHandler? Cancelled;
    public event EventHandler<Guid>? Confirmed;
}
