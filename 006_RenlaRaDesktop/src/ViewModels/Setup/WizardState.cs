using System;
using RenlaRa.Domain.Entities;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Represents the current state of the setup wizard.
/// Tracks all user selections and progress throughout the onboarding flow.
/// </summary>
public class WizardState
{
    /// <summary>
    /// Gets or sets the current step number (0-11).
    /// </summary>
    public int CurrentStep { get; set; }

    /// <summary>
    /// Gets or sets whether the wizard has been completed.
    /// </summary>
    public bool IsComplete { get; set; }

    /// <summary>
    /// Gets or sets when the wizard was started.
    /// </summary>
    public DateTime StartedAt { get; set; }

    /// <summary>
    /// Gets or sets when the wizard was completed (if applicable).
    /// </summary>
    public DateTime? CompletedAt { get; set; }

    /// <summary>
    /// Gets or sets the selected business type.
    /// </summary>
    public BusinessType? SelectedBusinessType { get; set; }

    /// <summary>
    /// Gets or sets whether the user wants mileage tracking.
    /// </summary>
    public bool WantsMileageTracking { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the user wants invoicing.
    /// </summary>
    public bool WantsInvoicing { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the user wants Sell/Marketplace Orders feature.
    /// </summary>
    public bool WantsMarketplaces { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the user wants investment tracking.
    /// </summary>
    public bool WantsInvestments { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the user wants banking integration.
    /// </summary>
    public bool WantsBanking { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the user wants Amazon Order Matching.
    /// </summary>
    public bool WantsAmazon { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the user wants budgets.
    /// </summary>
    public bool WantsBudgets { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the user wants scheduled payments.
    /// </summary>
    public bool WantsScheduledPayments { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the user wants bills.
    /// </summary>
    public bool WantsBills { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the user wants subscriptions.
    /// </summary>
    public bool WantsSubscriptions { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the user wants to use Amazon Matching.
    /// </summary>
    public bool WantsAmazonMatching { get; set; } = false;

    /// <summary>
    /// Gets or sets the Amazon match sensitivity level.
    /// </summary>
    public AmazonMatchSensitivity? AmazonSensitivity { get; set; }

    /// <summary>
    /// Gets or sets whether to exclude AWS transactions from Amazon matching.
    /// </summary>
    public bool ExcludeAwsTransactions { get; set; } = true;

    /// <summary>
    /// Gets or sets whether to exclude Prime video transactions from Amazon matching.
    /// </summary>
    public bool ExcludePrimeTransactions { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the user wants Bank Sync.
    /// </summary>
    public bool WantsBankSync { get; set; } = false;

    /// <summary>
    /// Gets or sets the SimpleFIN connection ID if configured.
    /// </summary>
    public Guid? SimpleFINConnectionId { get; set; }

    /// <summary>
    /// Gets or sets whether the user wants Investment Sync.
    /// </summary>
    public bool WantsInvestmentSync { get; set; } = false;

    /// <summary>
    /// Gets or sets the SnapTrade connection ID if configured.
    /// </summary>
    public Guid? SnapTradeConnectionId { get; set; }

    /// <summary>
    /// Gets or sets whether to automatically create split transactions.
    /// </summary>
    public bool AutoCreateSplits { get; set; } = true;

    /// <summary>
    /// Gets or sets the AI categorization mode.
    /// </summary>
    public AICategorization AIMode { get; set; } = AICategorization.None;

    /// <summary>
    /// Gets or sets the selected AI provider (if using cloud AI).
    /// </summary>
    public string? SelectedProvider { get; set; }

    /// <summary>
    /// Gets or sets whether the user has downloaded the local model.
    /// </summary>
    public bool LocalModelDownloaded { get; set; } = false;

    /// <summary>
    /// Gets or sets whether to anonymize merchant names for cloud AI.
    /// </summary>
    public bool AnonymizeMerchantNames { get; set; } = true;

    /// <summary>
    /// Gets or sets whether to include transaction amounts for cloud AI.
    /// </summary>
    public bool SendTransactionAmounts { get; set; } = false;

    /// <summary>
    /// Gets or sets the import data source (if importing).
    /// </summary>
    public ImportSource? ImportSource { get; set; }

    /// <summary>
    /// Gets or sets the import file path (if importing from file).
    /// </summary>
    public string? ImportFilePath { get; set; }

    /// <summary>
    /// Gets or sets whether backups are enabled.
    /// </summary>
    public bool BackupsEnabled { get; set; } = true;

    /// <summary>
    /// Gets or sets the backup frequency.
    /// </summary>
    public BackupFrequency BackupFrequency { get; set; }

    /// <summary>
    /// Gets or sets the backup retention count.
    /// </summary>
    public int BackupRetentionCount { get; set; } = 5;

    /// <summary>
    /// Gets or sets the backup path.
    /// </summary>
    public string? BackupPath { get; set; }

}
