/*
 * Describes one bank provider for display and setup: its name, description, browser requirement,
 * investment support and an optional setup link.
 */
using RenlaRa.Domain.Banking;

namespace RenlaRa.Application.Banking.Interfaces;

public record BankProviderInfo(
    BankProvider Provider,
    string DisplayName,
    string Description,
    bool RequiresBrowser,
    bool SupportsInvestments,
    string? SetupUrl = null);
