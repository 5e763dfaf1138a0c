/*
 * Turns a bank connection record and its linked accounts into bindable view state. The constructor
 * copies the connection's identity, status and last error, builds one child view model per linked
 * account, and turns the last successful sync time into relative text. Status, message, syncing
 * flag and sync text raise change notifications through the generated properties.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Banking.Services;

namespace RenlaRa.Desktop.ViewModels.BankSync;

public partial class BankConnectionViewModel : ObservableObject
{
    public Guid Id { get; }
    public string InstitutionName { get; }

    [ObservableProperty]
    private BankConnectionStatusInfo _status;

    [ObservableProperty]
    private string? _statusMessage;

    [ObservableProperty]
    private bool _isSyncing;

    [ObservableProperty]
    private string? _lastSyncText;

    public ObservableCollection<LinkedAccountViewModel> LinkedAccounts { get; } = new();

    /// <summary>
    /// Derived from the collection on each read, with no change notification of its own.
    /// </summary>
    public int AccountCount => LinkedAccounts.Count;

    public BankConnectionViewModel(BankConnectionInfo connection)
    {
        Id = connection.Id;
        InstitutionName = connection.InstitutionName;
        Status = connection.Status;
        StatusMessage = connection.LastError;

        foreach (var account in connection.LinkedAccounts)
        {
            LinkedAccounts.Add(new LinkedAccountViewModel(account));
        }

        // With no successful sync, LastSyncText stays null.
        if (connection.LastSuccessfulSync.HasValue)
        {
            // The gap is measured against UtcNow once, so the text is fixed at construction; for
            // example, 90 minutes gives TotalHours 1.5, which truncates to "1 hours ago".
            var diff = DateTime.UtcNow - connection.LastSuccessfulSync.Value;
            LastSyncText = diff.TotalMinutes < 1 ? "Just now" :
                          diff.TotalMinutes < 60 ? $"{(int)diff.TotalMinutes} minutes ago" :
                          diff.TotalHours < 24 ? $"{(int)diff.TotalHours} hours ago" : $"{(int)diff.TotalDays} days ago";
        }
    }
}

public partial class LinkedAccountViewModel : ObservableObject
{
    public string Name { get; }
    public string MaskedNumber { get; }
    public string AccountType { get; }
    public string InternalAccountName { get; }
    public decimal Balance { get; }

    [ObservableProperty]
    private bool _isEnabled;

    public LinkedAccountViewModel(LinkedBankAccountInfo account)
    {
        Name = account.Name;
        MaskedNumber = account.MaskedNumber;
        AccountType = account.AccountType;
        InternalAccountName = account.InternalAccountName;
        IsEnabled = account.IsEnabled;
        Balance = account.CurrentBalance;
    }
}
