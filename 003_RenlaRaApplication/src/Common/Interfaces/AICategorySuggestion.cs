namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// A category suggested by <see cref="IAICategoryService"/>, as a hierarchy path in the form
/// of the existing category names it was given ("Parent:Child").
/// </summary>
public record AICategorySuggestion(string CategoryPath);

/// <summary>
/// One transaction of a batch sent to <see cref="IAICategoryService.SuggestCategoriesBatchAsync"/>;
/// the suggestions come back keyed by <see cref="Id"/>.
/// </summary>
public record TransactionForCategorization(Guid Id, string Description, decimal Amount);
