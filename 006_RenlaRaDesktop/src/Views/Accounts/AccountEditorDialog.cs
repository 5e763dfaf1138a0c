/*
 * Sets up an account editor control. The constructor records a default as-of date, the optional
 * amortization service and the edit flag. It then builds the profit-and-loss section from a
 * required accounting service, loads the XAML, and binds either the supplied view model or a
 * freshly created one.
 */
using System;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Avalonia;
using RenlaRa.Application.Accounts;
using RenlaRa.Application.RealEstate;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Views.RealEstate;
using RenlaRa.Domain.Entities;
using Serilog;

namespace RenlaRa.Desktop.Views.Accounts;

public partial class AccountEditorDialog : UserControl
{
    private static readonly ILogger Logger = LoggerFactory.Create("Desktop.Views.Accounts.AccountEditorDialog");
    private readonly DateOnly _defaultAsOfDate;
    private readonly bool _canEditPropertyValues;
    private readonly IMortgageAmortizationService? _amortizationService;
    private PropertyValueSectionView? _propertyValueSection;
    private TransactionTemplateSectionView? _templateSectionView;
    private readonly ProfitAndLossSectionView _profitAndLossSectionView;
    public AccountEditorDialog(
        AccountEditorViewModel? viewModel = null,
        DateOnly? defaultAsOfDate = null,
        IMortgageAmortizationService? amortizationService = null,
        IAccountingCalculations? accountingCalculations = null,
        bool canEditPropertyValues = true)
    {
        // A missing date falls back to today's local date, taken once at construction.
        _defaultAsOfDate = defaultAsOfDate ?? DateOnly.FromDateTime(DateTime.Now);
        _amortizationService = amortizationService;
        _canEditPropertyValues = canEditPropertyValues;
        // This runs before InitializeComponent, so a null accounting service throws before any UI
        // is loaded.
        _profitAndLossSectionView = new ProfitAndLossSectionView(accountingCalculations ?? throw new InvalidOperationException("Accounting calculations service is not available."));
        InitializeComponent();
        DataContext = viewModel ?? CreateNewAccountViewModel();
    }

    private static AccountEditorViewModel CreateNewAccountViewModel()
    {
        var viewModel = new AccountEditorViewModel();
        // A new account starts as an asset unless a view model is supplied.
        viewModel.ApplyAccountType(AccountType.Asset);
        return viewModel;
    }

    private static Control BuildPropertyValueSection(IServiceProvider? services)
    {
        // The service provider is not consulted, and each call builds a fresh view.
        return new PropertyValueSectionView();
    }
}
