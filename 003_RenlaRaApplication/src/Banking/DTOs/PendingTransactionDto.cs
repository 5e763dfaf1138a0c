using System;
using System.Collections.Generic;

namespace RenlaRa.Application.Banking.DTOs
{
    /// <summary>
    /// Represents a pending transaction waiting for review/categorization.
    /// </summary>
    public record PendingTransactionDto
    {
        /// <summary>Transaction ID.</summary>
        public Guid Id { get; init; }

        /// <summary>Account ID.</summary>
        public Guid AccountId { get; init; }

        /// <summary>Account name.</summary>
        public string AccountName { get; init; } = null!;

        /// <summary>Linked card/account ID if this is a credit card charge. Empty Guid otherwise.</summary>
        public Guid LinkedAccountId { get; init; }

        /// <summary>Transaction date.</summary>
        public DateTime Date { get; init; }

        /// <summary>Transaction amount (negative for debit, positive for credit).</summary>
        public decimal Amount { get; init; }

        /// <summary>Payee name.</summary>
        public string PayeeName { get; init; } = string.Empty;

        /// <summary>Merchant name (alternative to payee).</summary>
        public string? MerchantName { get; init; }

        /// <summary>Display name (payee or merchant).</summary>
        public string DisplayName => MerchantName ?? PayeeName;

        /// <summary>Bank category from import (may be empty).</summary>
        public string? BankCategory { get; init; }

        /// <summary>Transaction status (ForReview, Cleared, Reconciled).</summary>
        public string Status { get; init; } = "ForReview";

        /// <summary>Assigned category ID (null if uncategorized).</summary>
        public Guid? AssignedCategoryId { get; init; }

        /// <summary>Assigned category name (null if not set).</summary>
        public string? AssignedCategoryName { get; init; }

        /// <summary>Matched payee ID (null if uncategorized).</summary>
        public Guid? MatchedPayeeId { get; init; }

        /// <summary>Matched payee name (null if not set).</summary>
        public string? MatchedPayeeName { get; init; }

        /// <summary>Memo/notes.</summary>
        public string? Memo { get; init; }

        /// <summary>True if this transaction is pending (not yet posted).</summary>
        public bool IsPending { get; init; }

        /// <summary>Import timestamp.</summary>
        public DateTime ImportedAt { get; init; }

        /// <summary>True if amount is negative (expense).</summary>
        public bool IsDebit => Amount < 0;

        /// <summary>Absolute amount for display.</summary>
        public decimal AbsoluteAmount => Math.Abs(Amount);

        /// <summary>True if this transaction has been split across multiple categories.</summary>
        public bool IsSplit => Splits.Count > 0;

        /// <summary>Individual split entries (empty when not split).</summary>
        public IReadOnlyList<TransactionSplitDto> Splits { get; init; } = [];

        /// <summary>Tag names assigned to this transaction.</summary>
        public IReadOnlyList<string> TagNames { get; init; } = [];

        /// <summary>True if this transaction is an account-to-account transfer.</summary>
        public bool IsTransfer { get; init; }

        /// <summary>Destination account ID when IsTransfer is true.</summary>
        public Guid? TransferAccountId { get; init; }

        /// <summary>Destination account name when IsTransfer is true.</summary>
        public string? TransferAccountName { get; init; }

        /// <summary>AI-suggested category name (not yet applied — shown as suggestion only).</summary>
        public string? AiSuggestedCategoryName { get; init; }

        /// <summary>Source of the current category pre-fill: "rule" | "mapping" | "imported" | null.</summary>
        public string? CategorySource { get; init; }

        /// <summary>Usage type of the assigned category ("expense" | "income" | "both" | "transfer"). Null when the category was not found.</summary>
        public string? CategoryUsageType { get; init; }

        // Amazon integration fields (display only)

        /// <summary>True if the transaction is an Amazon purchase.</summary>
        public bool IsAmazonTransaction { get; init; }
        /// <summary>True if a matching Amazon order was found.</summary>
        public bool HasAmazonOrderMatch { get; init; }
        /// <summary>Matched Amazon order number, if any.</summary>
        public string? AmazonOrderNumber { get; init; }
        /// <summary>Matched Amazon order ID, if any.</summary>
        public Guid? AmazonOrderId { get; init; }
        /// <summary>True if the transaction is an Amazon subscription charge.</summary>
        public bool IsAmazonSubscription { get; init; }
        /// <summary>Type of Amazon subscription (Prime, Music, etc.).</summary>
        public string? AmazonSubscriptionType { get; init; }
        /// <summary>AI-suggested category name for the Amazon transaction.</summary>
        public string? AmazonSuggestedCategoryName { get; init; }

        /// <summary>Semantic transaction code (Ofx_TransactionCode). Use constants from TransactionCodeConstants.</summary>
        public int TransactionCode { get; init; }

        // Transfer account detection fields (display only)

        /// <summary>True if the payee name contains card/account-number keywords indicating a transfer.</summary>
        public bool IsDetectedTransfer { get; init; }

        /// <summary>Detected destination account short name (e.g. "Chase Visa").</summary>
        public string? DetectedTransferAccountName { get; init; }

        /// <summary>Matched RenlaRa account ID, null if no confident match.</summary>
        public Guid? DetectedTransferAccountId { get; init; }

        /// <summary>4-digit account suffix extracted from the payee name.</summary>
        public string? DetectedTransferAccountDigits { get; init; }

        /// <summary>True when IsDetectedTransfer is true and a confident account match was found.</summary>
        public bool HasDetectedTransferMatch => DetectedTransferAccountId.HasValue;

        /// <summary>True when Last4Digits matched but the card name has no clear scored winner; UI should show account dropdown.</summary>
        public bool NeedsTransferReview { get; init; }

        // One-click duplicate-link fields (from DB MatchedTransactionId + ConfidencePercent + MatchRule)

        /// <summary>Matched ExistingTransaction ID from the original import (null if not matched).</summary>
        public Guid? MatchedTransactionId { get; init; }

        /// <summary>Match confidence percentage (0-100). Null when not a match.</summary>
        public int? MatchConfidencePercent { get; init; }

        /// <summary>Match type detected (exact, strong, fuzzy, virtual_card, split).</summary>
        public string? MatchType { get; init; }

        /// <summary>Match reasoning explanation for display in tooltip.</summary>
        public string? MatchReason { get; init; }

        /// <summary>True if transaction matched via offsetting import (one-click link candidate).</summary>
        public bool HasMatch => MatchedTransactionId.HasValue;
    }
}
