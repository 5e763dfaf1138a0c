/*
 * Holds one recent-file card for the welcome screen: connection details as plain properties,
 * display values as observable properties that raise change notifications, and Open and Remove
 * commands. The commands pass this card to the OnOpen or OnRemove callback that the owner assigns,
 * and do nothing while that callback is null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;

namespace RenlaRa.Desktop.ViewModels.Welcome;

public partial class RecentFileViewModel : ObservableObject
{
    public string ServerName { get; set; }
    public string DatabaseName { get; set; }
    public string Host { get; set; }
    public int? Port { get; set; }
    /// <summary>
    /// Starts as true, so a card built without setting it reports Windows authentication.
    /// </summary>
    public bool UseWindowsAuth { get; set; } = true;
    public string? EncryptedUsername { get; set; }
    public string? EncryptedPassword { get; set; }

    // Portable password protection
    public bool IsPasswordProtected { get; set; }
    public string? PasswordHint { get; set; }

    [ObservableProperty] private string _fileName = string.Empty;
    [ObservableProperty] private string _filePath = string.Empty;
    [ObservableProperty] private string _lastOpenedText = string.Empty;
    [ObservableProperty] private string _currency = "USD";
    [ObservableProperty] private bool _fileExists = true;
    [ObservableProperty] private int _iconStyleIndex;
    [ObservableProperty] private string _fileSizeText = string.Empty;

    /// <summary>
    /// DatabaseTypeLabel shows SQLite for any value other than 1 or 2, including the default 0.
    /// </summary>
    [ObservableProperty] private int _providerType;
    [ObservableProperty] private string _connectionSubtitle = string.Empty;

    /// <summary>
    /// The store's name for the card's badge; ProviderType holds the DatabaseProvider value.
    /// </summary>
    public string DatabaseTypeLabel => ProviderType switch
    {
        1 => "SQL Server",
        2 => "PostgreSQL",
        _ => "SQLite"
    };

    // UI display helpers for card styling
    public bool IsStyle0 => IconStyleIndex == 0;
    /// <summary>
    /// An IconStyleIndex outside 0 to 3 leaves all four style flags false.
    /// </summary>
    public bool IsStyle1 => IconStyleIndex == 1;
    public bool IsStyle2 => IconStyleIndex == 2;
    public bool IsStyle3 => IconStyleIndex == 3;

    // Callbacks (relay)
    public Action<RecentFileViewModel>? OnOpen { get; set; }
    public Action<RecentFileViewModel>? OnRemove { get; set; }

    /// <summary>
    /// The generated command is named OpenCommand, and likewise RemoveCommand below.
    /// </summary>
    [RelayCommand]
    private void Open() => OnOpen?.Invoke(this);

    [RelayCommand]
    private void Remove() => OnRemove?.Invoke(this);
}
