/*
 * Validates a processed statement whose balances agree with its rows but which holds two identical
 * entries, and expects it to pass while still reporting them.
 */
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Application.StatementProcessing.Models;
using RenlaRa.Application.StatementProcessing.Services;
using Xunit;

namespace RenlaRa.Tests.Application.StatementProcessing;

/// <summary>
/// The checks run on an imported statement before its rows are taken in.
/// </summary>
public class StatementValidatorTests
{
    [Fact]
    public void A_statement_with_only_warnings_is_valid_and_carries_them()
    {
        var day = new DateOnly(2024, 3, 5);
        // Two rows of -10 take the balance from 100 to 80, matching the ending balance, and both
        // share day, amount and description, which gives one potential duplicate.
        var statement = new StatementProcessingResult
        {
            Success = true,
            Metadata = new StatementMetadata { BeginningBalance = 100m, EndingBalance = 80m },
            Transactions = [StatementTransaction.Create(1, day, -10m, "Coffee Shop"), StatementTransaction.Create(2, day, -10m, "Coffee Shop")]
        };

        var result = new StatementValidatorService(NullLogger<StatementValidatorService>.Instance).Validate(statement);

        Assert.True(result.IsValid);
        Assert.Single(result.PotentialDuplicates);
        Assert.Single(result.Warnings);
    }
}
