using RenlaRa.Application.Common;

namespace RenlaRa.Application.Subscriptions.Commands.DetectSubscriptions;

/// <summary>
/// Command to run subscription detection analysis.
/// </summary>
/// <param name="ExcludedCategories">
/// Optional list of category names to exclude from detection analysis.
/// Useful for excluding habitual spending like Groceries, Gas, Transport, Dining, etc.
/// </param>
public sealed record DetectSubscriptionsCommand(
    IReadOnlyList<string>? ExcludedCategories = null) : ICommand<int>;
