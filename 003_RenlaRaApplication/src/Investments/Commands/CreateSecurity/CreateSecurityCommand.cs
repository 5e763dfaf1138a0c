using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Mappings;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.CreateSecurity;

/// <summary>
/// Command to create a new investment security.
/// </summary>
public record CreateSecurityCommand : IRequest<SecurityDto>
{
    /// <summary>
    /// Security symbol (e.g., "AAPL").
    /// </summary>
    public string Symbol { get; init; } = string.Empty;

    /// <summary>
    /// Security name (e.g., "Apple Inc.").
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Type of security.
    /// </summary>
    public SecurityType Type { get; init; }

    /// <summary>
    /// Exchange where traded.
    /// </summary>
    public string? Exchange { get; init; }

    /// <summary>
    /// Number of decimal places in prices.
    /// </summary>
    public int? DecimalPlaces { get; init; }

    /// <summary>
    /// Initial price (USD).
    /// </summary>
    public decimal? InitialPrice { get; init; }

    /// <summary>
    /// CUSIP identifier.
    /// </summary>
    public string? Cusip { get; init; }

    /// <summary>
    /// Investment notes.
    /// </summary>
    public string? Notes { get; init; }
}

/// <summary>
/// Handler for CreateSecurityCommand.
/// </summary>
public class CreateSecurityCommandHandler : IRequestHandler<CreateSecurityCommand, SecurityDto>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateSecurityCommandHandler(
        ISecurityRepository securityRepository,
        IUnitOfWork unitOfWork)
    {
        _securityRepository = securityRepository;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Rejects a symbol already registered with ConflictException before anything is built, so no
    /// security is added or saved for a duplicate.
    /// </summary>
    public async Task<SecurityDto> Handle(CreateSecurityCommand request, CancellationToken cancellationToken)
    {
        // Check for duplicate symbol
        if (await _securityRepository.SymbolExistsAsync(request.Symbol, cancellationToken: cancellationToken))
        {
            throw new ConflictException($"Security with symbol '{request.Symbol}' already exists.");
        }

        // Create the security
        var security = Security.Create(
            request.Symbol,
            request.Name,
            request.Type,
            request.Exchange,
            request.DecimalPlaces);

        // Set initial price if provided
        if (request.InitialPrice.HasValue)
        {
            // The initial price is always taken as USD and stamped with the current UTC time; it is
            // recorded in the price history. A zero price is still applied, since only a missing
            // value is skipped.
            security.UpdatePrice(Money.USD(request.InitialPrice.Value), DateTime.UtcNow);
        }

        // Set optional CUSIP
        if (!string.IsNullOrWhiteSpace(request.Cusip))
        {
            // Blank or whitespace-only CUSIP and notes are treated as absent and leave the
            // security unchanged.
            security.SetCusip(request.Cusip);
        }

        // Set optional notes
        if (!string.IsNullOrWhiteSpace(request.Notes))
        {
            security.UpdateNotes(request.Notes);
        }

        // The security is only queued here; nothing is persisted until SaveChangesAsync on the
        // next line completes.
        await _securityRepository.AddAsync(security, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Maps the saved security to its DTO with false as the ToDto argument.
        return security.ToDto(false);
    }
}
