using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.AI.Commands.ApplyRecategorization;

/// <summary>
/// Applies approved recategorization suggestions to transactions.
/// </summary>
public record ApplyRecategorizationCommand(
    IReadOnlyList<PayeeGroupResult> PayeeGroupResults,
    IReadOnlyList<AmazonMatchResult> AmazonResults,
    string ProvidersUsed,
    CategorySetPreference CategorySet = CategorySetPreference.AiDecide
) : ICommand<ApplyRecategorizationResult>;
