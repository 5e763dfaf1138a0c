using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Setup;

// The step view model built is BankSyncStepViewModel.cs; this piece keeps only the options enum.

/// <summary>
/// Bank sync connection options.
/// </summary>
public enum BankSyncOption
{
    SimpleFIN,
    Plaid,
    ManualOnly
}
