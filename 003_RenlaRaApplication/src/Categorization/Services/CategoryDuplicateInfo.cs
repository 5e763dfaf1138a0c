/*
 * Immutable snapshot of one category: its id, name, optional parent name, full path and
 * transaction count.
 */
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categorization.Services;

public record CategoryDuplicateInfo(
    CategoryId CategoryId,
    string Name,
    string? ParentName,
    string FullPath,
    int TransactionCount);
