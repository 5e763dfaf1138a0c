/*
 * Shows one credential request's connection details read-only and collects a password and a save
 * choice from the user. Confirm and Cancel each set Confirmed and then call OnClose, so the host
 * assigns OnClose before either runs and reads ToResult afterwards.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Dialogs;

public partial class ServerCredentialPromptViewModel : ViewModelBase
{
    public RenlaRa.Application.Common.Models.DatabaseProvider Provider { get; }
    public string ServerOrHost { get; }
    public string Database { get; }
    public string Username { get; }
    public string Reason { get; }
    public bool Confirmed { get; private set; }
    public Action? OnClose { get; set; }

    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    private bool _savePassword = true;

    public ServerCredentialPromptViewModel(ServerCredentialRequest request)
    {
        Provider = request.Provider;
        ServerOrHost = request.ServerOrHost;
        Database = request.Database;
        Username = request.Username;
        Reason = request.Reason;
    }

    /// <summary>
    /// Chains to the main constructor with fixed SQL Server, localhost, RenlaRa and sa values.
    /// </summary>
    public ServerCredentialPromptViewModel()
        : this(new ServerCredentialRequest(
            RenlaRa.Application.Common.Models.DatabaseProvider.SqlServer,
            "localhost",
            "RenlaRa",
            "sa",
            "Enter the password for this database."))
    {
    }

    /// <summary>
    /// Password and SavePassword are returned even when Confirmed is false, so Confirmed tells
    /// whether they apply.
    /// </summary>
    public ServerCredentialResult ToResult()
        => new(Confirmed, Password, SavePassword);

    [RelayCommand]
    private void Confirm()
    {
        Confirmed = true;
        OnClose?.Invoke();
    }

    [RelayCommand]
    private void Cancel()
    {
        Confirmed = false;
        OnClose?.Invoke();
    }
}
