/*
 * Works out reconciliation balances from signed transaction amounts: amounts of zero or more count
 * as deposits and negative ones as withdrawals at their absolute value. Each WithCleared… or
 * WithUncleared… call returns the balance that is used from then on. CalculateBalance builds the
 * balance that ValidateCompletion checks. SuggestAdjustment and GetReconciliationProgress read an
 * existing balance's Difference and IsBalanced. ApplyTransaction and UnapplyTransaction update a
 * balance one amount at a time, in the currency of its opening balance.
 */
using RenlaRa.Domain.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using RenlaRa.Domain.Reconciliation.ValueObjects;

namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// Service for calculating reconciliation balances
/// </summary>
public sealed class ReconciliationSessionService : IReconciliationSessionService
{
    public ReconciliationBalance CalculateBalance(
        IEnumerable<ReconciliationTransactionData> transactions,
        decimal openingBalance,
        decimal statementEndingBalance,
        bool isLiabilityAccount = false,
        string currencyCode = "USD")
    {
        var balance = ReconciliationBalance.Create(
            Money.FromCode(openingBalance, currencyCode),
            Money.FromCode(statementEndingBalance, currencyCode));

        // Only cleared transactions count. Each result replaces balance, so deposits and
        // withdrawals build up across the loop.
        foreach (var tx in transactions.Where(t => t.IsCleared))
        {
            // A zero amount takes the deposit branch.
            if (tx.Amount >= 0)
            {
                // Positive amounts are deposits/credits
                balance = balance.WithClearedDeposit(Money.FromCode(tx.Amount, currencyCode));
            }
            else
            {
                // Negative amounts are withdrawals/debits
                balance = balance.WithClearedWithdrawal(Money.FromCode(Math.Abs(tx.Amount), currencyCode));
            }
        }

        return balance;
    }

    public ReconciliationValidationResult ValidateCompletion(
        IEnumerable<ReconciliationTransactionData> transactions,
        decimal openingBalance,
        decimal statementEndingBalance,
        bool isLiabilityAccount = false,
        string currencyCode = "USD")
    {
        var balance = CalculateBalance(transactions, openingBalance, statementEndingBalance, isLiabilityAccount, currencyCode);

        // A balanced result returns before any message is built, so a valid result carries no
        // difference.
        if (balance.IsBalanced)
        {
            return ReconciliationValidationResult.Valid();
        }

        // Calculate the difference
        var difference = Math.Abs(balance.Difference.Amount);

        // A positive Difference reads as "short" and zero or negative as "over". For example, a
        // Difference of -25 gives "over by" 25, written in the current culture's currency format.
        var direction = balance.Difference.Amount > 0 ? "short" : "over";

        var validationResult = ReconciliationValidationResult.Invalid(
            new List<string> { $"Reconciliation is {direction} by {difference:C}. The cleared balance does not match the statement ending balance." },
            difference
        );

        return validationResult;
    }

    public AdjustmentSuggestion? SuggestAdjustment(ReconciliationBalance balance)
    {
        if (balance.IsBalanced)
            return null;

        var difference = balance.Difference.Amount;
        // The sign follows the same rule as the message. A Difference of 40 suggests a deposit of
        // 40, and -40 suggests a withdrawal of 40.
        var isDeposit = difference > 0;
        var amount = Math.Abs(difference);

        return new AdjustmentSuggestion
        {
            Amount = amount,
            IsDeposit = isDeposit,
            SuggestedMemo = isDeposit
                ? "Reconciliation adjustment - deposit"
                : "Reconciliation adjustment - withdrawal"
        };
    }

    public ReconciliationBalance ApplyTransaction(ReconciliationBalance balance, decimal amount)
    {
        if (amount >= 0)
        {
            // The new amount takes its currency from the opening balance, so it matches the
            // balance it joins.
            return balance.WithClearedDeposit(Money.FromCode(amount, balance.OpeningBalance.Currency.Code));
        }
        return balance.WithClearedWithdrawal(Money.FromCode(Math.Abs(amount), balance.OpeningBalance.Currency.Code));
    }

    public ReconciliationBalance UnapplyTransaction(ReconciliationBalance balance, decimal amount)
    {
        if (amount >= 0)
        {
            // This uses the same sign rule as ApplyTransaction, so unapplying an amount reaches
            // the matching uncleared operation.
            return balance.WithUnclearedDeposit(Money.FromCode(amount, balance.OpeningBalance.Currency.Code));
        }
        return balance.WithUnclearedWithdrawal(Money.FromCode(Math.Abs(amount), balance.OpeningBalance.Currency.Code));
    }

    public ReconciliationProgress GetReconciliationProgress(ReconciliationBalance balance)
    {
        var clearedBalance = balance.ClearedBalance.Amount;
        var targetBalance = balance.StatementEndingBalance.Amount;
        var difference = Math.Abs(balance.Difference.Amount);
        var isComplete = balance.IsBalanced;

        int progressPercentage;
        if (isComplete)
        {
            progressPercentage = 100;
        }
        else
        {
            // Progress based on how close the cleared balance is to target
            var totalRange = Math.Abs(targetBalance - balance.OpeningBalance.Amount);
            // When the opening balance equals the target, there is no range to measure, so an
            // unbalanced session shows 0.
            if (totalRange == 0)
            {
                progressPercentage = 0;
            }
            else
            {
                var coveredAmount = totalRange - difference;
                // Opening 1000 and target 1500 give a range of 500. A remaining difference of 100
                // covers 400, which is 80%. A difference larger than the range makes the covered
                // amount negative, and that is clamped to 0.
                progressPercentage = Math.Max(0, Math.Min(100, (int)Math.Round((coveredAmount / totalRange) * 100)));
            }
        }

        return new ReconciliationProgress
        {
            ClearedBalance = clearedBalance,
            TargetBalance = targetBalance,
            Difference = difference,
            IsComplete = isComplete,
            ProgressPercentage = progressPercentage
        };
    }
}
