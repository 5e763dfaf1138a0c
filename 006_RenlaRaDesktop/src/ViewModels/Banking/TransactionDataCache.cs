/*
 * Holds the transaction rows last loaded for a date range, together with account names and the
 * server-reported total, so a view can reuse them without reloading. CoversDateRange tells callers
 * whether a requested range can be served from the cache. Add and Remove keep the list in step
 * with local edits. Invalidate marks the data stale but keeps it. Clear empties it entirely.
 */
using System;
using System.Collections.Generic;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.ViewModels.Banking;

public class TransactionDataCache
{
    public List<TransactionRowViewModel> MasterList { get; private set; } = new();

    public Dictionary<Guid, string> AccountNames { get; private set; } = new();

    public (DateTime? StartDate, DateTime? EndDate)? LoadedDateRange { get; private set; }

    public bool IsValid { get; private set; }

    public decimal ServerTotalAmount { get; set; }

    public void Load(
        List<TransactionRowViewModel> transactions,
        DateTime? startDate,
        DateTime? endDate,
        decimal serverTotalAmount,
        Dictionary<Guid, string> accountNames)
    {
        // The caller's list and dictionary are stored as references, not copied. Later changes
        // made through either side show up in the other.
        MasterList = transactions;
        LoadedDateRange = (startDate, endDate);
        ServerTotalAmount = serverTotalAmount;
        AccountNames = accountNames;
        IsValid = true;
    }

    public bool CoversDateRange(DateTime? startDate, DateTime? endDate)
    {
        if (!IsValid) return false;

        if (!LoadedDateRange.HasValue)
            return !startDate.HasValue && !endDate.HasValue;

        var (cachedStart, cachedEnd) = LoadedDateRange.Value;
        // Only an exact match counts: a narrower range inside the loaded one returns false and
        // needs a fresh Load.
        return cachedStart == startDate && cachedEnd == endDate;
    }

    public void Invalidate()
    {
        // Only the flag is cleared; the rows stay in place and can still be edited and counted
        // until the next Load or Clear.
        IsValid = false;
    }

    public void AddTransaction(TransactionRowViewModel transaction)
    {
        MasterList.Add(transaction);
    }

    public bool RemoveTransaction(Guid transactionId)
    {
        // Removes only the first row with that Id.
        var index = MasterList.FindIndex(t => t.Id == transactionId);

        if (index >= 0)
        {
            MasterList.RemoveAt(index);
            return true;
        }

        return false;
    }

    public TransactionRowViewModel? FindById(Guid transactionId)
    {
        return MasterList.Find(t => t.Id == transactionId);
    }

    /// <summary>
    /// With a null accountId every row is counted. A row can add to both counts, since the two
    /// checks are independent.
    /// </summary>
    public (int Uncategorized, int NeedsAssistant) ComputeCounts(
        Guid? accountId,
        Func<TransactionRowViewModel, bool> needsAssistant)
    {
        var uncategorized = 0;
        var needsAssist = 0;

        foreach (var tx in MasterList)
        {
            if (accountId.HasValue && tx.AccountId != accountId.Value)
                continue;

            if (needsAssistant(tx))
                needsAssist++;

            if (tx.IsUncategorized)
                uncategorized++;
        }

        return (uncategorized, needsAssist);
    }

    public void Clear()
    {
        // Because Load stored the caller's objects, clearing here also empties the list and
        // dictionary the caller passed in.
        MasterList.Clear();
        AccountNames.Clear();
        LoadedDateRange = null;
        IsValid = false;
        ServerTotalAmount = 0;
    }
}
