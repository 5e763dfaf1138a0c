using RenlaRa.Application.Common;

namespace RenlaRa.Application.Marketplace.Commands.ImportSettlement;

/// <summary>
/// Imports a marketplace settlement/remittance file (CSV or XLSX) and parses it
/// according to the marketplace account's configured settlement column mappings.
/// </summary>
public record ImportSettlementCommand(Guid MarketplaceAccountId, Stream FileStream, string FileName) : ICommand<Guid>;
