using RenlaRa.Application.StatementProcessing.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Import.Matching;

/// <summary>
/// Extension methods to convert existing DTOs to new matching interfaces.
/// </summary>
public static class MatchingAdapterExtensions
{
    /// <summary>
    /// Converts StatementTransaction to MatchCandidate for the new matching pipeline.
    /// </summary>
    public static MatchCandidate ToMatchCandidate(this StatementTransaction st) => new()
    {
        CandidateId = st.RowNumber.ToString(),
        Date = st.Date,
        Amount = st.Amount,
        PayeeName = st.Description,
        ImportId = st.ImportId,
        CheckNumber = st.CheckNumber,
        Memo = st.Memo,
        Source = "Import"
    };

    /// <summary>
    /// Converts RegisterTransaction to ExistingTransaction.
    /// </summary>
    public static ExistingTransaction ToExistingTransaction(this RegisterTransaction rt) => new()
    {
        Id = rt.Id,
        Date = rt.Date,
        Amount = rt.Amount,
        PayeeOriginalName = rt.Payee ?? "",
        PayeeDisplayName = rt.Payee ?? "",
        ImportId = rt.ImportId,
        CheckNumber = rt.CheckNumber,
        Memo = null
    };

    /// <summary>
    /// Converts Transaction domain entity to ExistingTransaction.
    /// </summary>
    public static ExistingTransaction ToExistingTransaction(this Transaction t) => new()
    {
        Id = t.Id.Value,
        Date = t.Date,
        Amount = t.Amount.Amount,
        PayeeOriginalName = t.PayeeOriginalName ?? "",
        PayeeDisplayName = t.PayeeDisplayName ?? t.PayeeOriginalName ?? "",
        ImportId = t.ImportId,
        CheckNumber = t.CheckNumber,
        Memo = t.Memo,
        ExternalTransactionId = t.ExternalTransactionId,
        IsTransfer = t.TransferPairId is not null
    };

    /// <summary>
    /// Converts TransactionDto to ExistingTransaction.
    /// </summary>
    public static ExistingTransaction ToExistingTransaction(this TransactionDto t) => new()
    {
        Id = t.Id,
        Date = t.Date,
        Amount = t.Amount,
        PayeeOriginalName = t.PayeeOriginalName ?? t.PayeeDisplayName ?? "",
        PayeeDisplayName = t.PayeeDisplayName ?? t.PayeeOriginalName ?? "",
        ImportId = t.ImportSource,
        CheckNumber = t.CheckNumber,
        Memo = t.Memo,
        ExternalTransactionId = t.ExternalTransactionId,
        IsTransfer = t.TransferPairId.HasValue
    };

    /// <summary>
    /// Sets IsLinkedToInvoicePayment on each existing transaction in the collection.
    /// </summary>
    public static async Task<IReadOnlyList<ExistingTransaction>> WithInvoicePaymentLinksAsync(
        this IReadOnlyList<ExistingTransaction> existings,
        IInvoicePaymentRepository invoicePaymentRepository,
        CancellationToken cancellationToken = default)
    {
        // An empty input is returned as is, so no repository query is made for it.
        if (existings.Count == 0)
        {
            return existings;
        }

        // Every existing id is sent in one batch query rather than one query per transaction.
        var txIds = existings.Select(e => new TransactionId(e.Id)).ToList();
        var payments = await invoicePaymentRepository.GetByLinkedTransactionIdsAsync(txIds, cancellationToken);
        // Payments without a linked transaction are dropped; the set also collapses duplicates
        // when several payments point at the same transaction.
        var linkedIds = payments
            .Where(p => p.LinkedTransactionId is not null)
            .Select(p => p.LinkedTransactionId!.Value)
            .ToHashSet();

        // When nothing is linked, the original list instance is returned unchanged rather than a
        // copy.
        if (linkedIds.Count == 0)
        {
            return existings;
        }

        // Records are copied with a with-expression, so the caller's items are never mutated; only
        // linked ones get the flag, others pass through as the same instances.
        return existings.Select(e => linkedIds.Contains(e.Id)
            ? e with { IsLinkedToInvoicePayment = true }
            : e)
            .ToList();
    }

    /// <summary>
    /// Converts a list of StatementTransactions to MatchCandidates.
    /// </summary>
    public static IReadOnlyList<MatchCandidate> ToMatchCandidates(this IEnumerable<StatementTransaction> sts) =>
        sts.Select(ToMatchCandidate).ToList();

    /// <summary>
    /// Converts a list of RegisterTransactions to ExistingTransactions.
    /// </summary>
    public static IReadOnlyList<ExistingTransaction> ToExistingTransactions(this IEnumerable<RegisterTransaction> rts) =>
        rts.Select(ToExistingTransaction).ToList();

    /// <summary>
    /// Converts a list of Transaction domain entities to ExistingTransactions.
    /// </summary>
    public static IReadOnlyList<ExistingTransaction> ToExistingTransactions(this IEnumerable<Transaction> ts) =>
        ts.Select(ToExistingTransaction).ToList();

    /// <summary>
    /// Converts a list of TransactionDtos to ExistingTransactions.
    /// </summary>
    public static IReadOnlyList<ExistingTransaction> ToExistingTransactions(this IEnumerable<TransactionDto> ts) =>
        ts.Select(ToExistingTransaction).ToList();
}
