using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Abstractions;
using RenlaRa.Application.Investments.Commands;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Queries;
using RenlaRa.Application.Transactions.Queries;
using RenlaRa.Core.Persistence;
using RenlaRa.Domain.Investments;
using RenlaRa.Domain.Shared.ValueObjects;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Navigation;
using RenlaRa.Desktop.ViewModels.Investments;
using MediatR;
using System;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Investments
{
    /// <summary>
    /// View model for the holding edit dialog.
    /// </summary>
    [ViewForViewModel(typeof(HoldingDialog))]
    public partial class HoldingDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Most dependencies are nullable, so the dialog can be built with only some of them
        /// present.
        /// </summary>
        private readonly UpdateHoldingCommand? _updateHoldingCommand;
        private readonly GetAccountsQuery? _getAccountsQuery;
        private readonly GetAllSecuritiesQuery? _getAllSecuritiesQuery;
        private readonly UpdateHoldingAccountCommand? _updateAccountCommand;
        private readonly UpdateHoldingSecurityCommand? _updateSecurityCommand;
        private readonly AddSecurityCommand? _addSecurityCommand;
        private readonly GetSecurityByIdQuery? _getSecurityByIdQuery;
        private readonly EditSecurityCommand? _editSecurityCommand;
        private readonly GetAccountByIdQuery? _getAccountByIdQuery;
        private readonly ISecurityQuoteService? _securityQuoteService;
        /// <summary>
        /// These hold the loaded values, which lets edits be compared against the originals to
        /// decide which update commands are needed.
        /// </summary>
        private string? _originalAccountId;
        private string? _originalSecurityId;
        private decimal? _originalSharesOwned;
        private decimal? _originalCostBasis;
        private decimal? _originalPricePerShare;
        /// <summary>
        /// Not nullable, so it starts at zero until a holding is loaded.
        /// </summary>
        private decimal _avgCostBasisPerShare;
        private string? _securityHoldingKey;
        /// <summary>
        /// Null means no market price is known.
        /// </summary>
        private decimal? _currentMarketPrice;

        /// <summary>
        /// Event raised when the dialog should be closed with a result.
        /// </summary>
        public event EventHandler<HoldingDialogResult>? CloseRequested;

        /// <summary>
        /// Gets the dialog title.
        /// </summary>
        [ObservableProperty]
        private string _dialogTitle = "Edit Investment Holding";

        /// <summary>
        /// Gets the available accounts for selection.
        /// </summary>
        public ObservableCollection<AccountOptionViewModel> Accounts { get; } = new();

        /// <summary>
        /// Gets or sets the selected account for reassignment.
        /// </summary>
        [ObservableProperty]
        private AccountOptionViewModel? _selectedAccount;
        public IRelayCommand CancelCommand { get; }
        /// <summary>
        /// Get-only, so it is fixed at construction and does not react to later changes.
        /// </summary>
        public bool CanChangeAccountSecurity { get; }

        /// <summary>
        /// Gets the available securities for swap dropdown.
        /// </summary>
        public ObservableCollection<SecurityOptionViewModel> Securities { get; } = new();

        /// <summary>
        /// Gets or sets the selected security for swap.
        /// </summary>
        [ObservableProperty]
        private SecurityOptionViewModel? _selectedSecurity;

        /// <summary>
        /// Gets or sets the number of shares text.
        /// </summary>
        [ObservableProperty]
        private string _sharesText = string.Empty;

        /// <summary>
        /// Gets or sets the price per share text.
        /// </summary>
        [ObservableProperty]
        private string _pricePerShareText = string.Empty;
        /// <summary>
        /// Gets or sets whether the dialog is in edit mode.
        /// </summary>
        [ObservableProperty]
        private bool _isEditMode;

        /// <summary>
        /// Gets or sets the purchase date.
        /// </summary>
        [ObservableProperty]
        private DateTime? _purchaseDate;

        /// <summary>
        /// Gets the formatted total cost basis display.
        /// </summary>
        [ObservableProperty]
        private string _totalCostBasisDisplay = "$0.00";

        /// <summary>
        /// Gets or sets the validation error message.
        /// </summary>
        [ObservableProperty]
        private string? _validationError;

        /// <summary>
        /// Command to manage securities (admin only).
        /// </summary>
        public IAsyncRelayCommand ManageSecuritiesCommand { get; }
    }
}
