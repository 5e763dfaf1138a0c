/*
 * Holds bindable state for the banking center screen: open flags for its dialogs, progress text
 * for bulk categorizing, per-status transaction counts, multi-select state and account filter
 * toggles. The MVVM Toolkit source generator turns each private field into a public property that
 * raises change notification. Fields that carry NotifyPropertyChangedFor attributes also raise
 * notification for the listed names, so dependent values bound in the view refresh in the same
 * change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.BankSync;
using System;
using RenlaRa.Desktop.ViewModels.Common;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class BankingCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    /// <summary>
    /// A change also notifies CanShowQboMigration, so bindings re-read it.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanShowQboMigration))] private bool _hasBankSyncedTransactions;
    [ObservableProperty] private bool _isBankSetupOpen;
    [ObservableProperty] private BankSetupWizardViewModel? _bankSetupWizard;
    [ObservableProperty] private bool _isImportDialogOpen;
    /// <summary>
    /// The field starts as null despite its non-nullable type, so readers get null until it is
    /// first assigned.
    /// </summary>
    [ObservableProperty] private string _importDialogMessage = null!;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasInfoMessage))] private string? _infoMessage;
    /// <summary>
    /// Starting or ending the bulk run also notifies CanFixAllUncategorized.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanFixAllUncategorized))] private bool _isCategorizingAll;
    [ObservableProperty] private string? _categorizationProgressText;
    [ObservableProperty] private string? _categorizationElapsedText;
    [ObservableProperty] private string? _categorizationEstimatedText;
    [ObservableProperty] private bool _isOpeningAssistant;
    [ObservableProperty] private bool _isAIAvailable;
    [ObservableProperty] private bool _isUpdating;
    /// <summary>
    /// Opening or closing the tags dialog also notifies IsAnyDialogOpen.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))] private bool _isTagsDialogOpen;
    [ObservableProperty] private TagsEditorViewModel? _tagsEditorViewModel;

    // ── Multi-select ──
    [ObservableProperty] private int _selectedCount;
    [ObservableProperty] private bool _selectAll;

    /// <summary>
    /// Generated setters compare the old and new values and raise notification only when the count
    /// actually changes.
    /// </summary>
    [ObservableProperty] private int _allCount;
    [ObservableProperty] private int _forReviewCount;
    [ObservableProperty] private int _matchedCount;
    [ObservableProperty] private int _partialMatchCount;
    [ObservableProperty] private int _excludedCount;
    [ObservableProperty] private int _splitCount;
    [ObservableProperty] private bool _canCombineIntoDeposit;
    [ObservableProperty] private string _lastSyncText = null!;
    [ObservableProperty] private bool _isEnriching;
    [ObservableProperty] private bool _isRulesDialogOpen;
    [ObservableProperty] private RulesManagerViewModel? _rulesDialogViewModel;

    [ObservableProperty] private DateTime? _customEndDate;

    /// <summary>
    /// This filter notifies the same four derived names as the one below, so toggling either
    /// refreshes the account and migration flags.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccounts))]
    [NotifyPropertyChangedFor(nameof(HasMultipleAccounts))]
    [NotifyPropertyChangedFor(nameof(ShowNoAccountsState))]
    [NotifyPropertyChangedFor(nameof(CanShowQboMigration))]
    private bool _hideZeroBalanceAccounts;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccounts))]
    [NotifyPropertyChangedFor(nameof(HasMultipleAccounts))]
    [NotifyPropertyChangedFor(nameof(ShowNoAccountsState))]
    [NotifyPropertyChangedFor(nameof(CanShowQboMigration))]
    private bool _hideAccountsWithNoTransactions;
}
