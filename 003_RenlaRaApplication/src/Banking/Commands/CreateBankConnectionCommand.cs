using RenlaRa.Application.Common;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Command to create a new bank connection after successful Teller authentication.
/// </summary>
public record CreateBankConnectionCommand(
    string AccessToken,
    string InstitutionName,
    string InstitutionId,
    IReadOnlyList<BankAccountMappingDto> AccountMappings,
    BankProvider Provider = BankProvider.Plaid
) : ICommand<CreateBankConnectionResult>;
