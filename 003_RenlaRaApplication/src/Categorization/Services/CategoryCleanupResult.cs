/*
 * Immutable result of a category duplicate cleanup: three counts plus detail messages.
 */
namespace RenlaRa.Application.Categorization.Services;

public record CategoryCleanupResult(
    int DuplicateGroupsFound,
    int CategoriesRemapped,
    int TransactionsUpdated,
    List<string> Details);
