using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// Read model for one recorded investment transaction; security and per-share fields stay null when
/// the row has no security.
/// </summary>
public record InvestmentTransactionDto
{
    public Guid Id { get; init; }

    // 계좌 정보
    public Guid AccountId { get; init; }
    /// <summary>
    /// Initialised to empty so the name is never null even when no account name is supplied.
    /// </summary>
    public string AccountName { get; init; } = string.Empty;

    // 거래 정보
    public DateOnly Date { get; init; }
    public Guid? SecurityId { get; init; }

    // 종목 정보 (SecurityId가 있을 때만)
    public string? Symbol { get; init; }
    public string? SecurityName { get; init; }

    // 거래 유형
    public InvestmentAction? Action { get; init; }
    public InvestmentTransactionType? Type { get; init; }

    // 명목 계정 (Type이 nominal일 때)
    public string? Name { get; init; }

    // 주식별 거래 정보
    public decimal? Shares { get; init; }
    public decimal? PricePerShare { get; init; }
    public decimal? Commission { get; init; }

    // 금액
    public decimal Amount { get; init; }
    /// <summary>
    /// Defaults to "USD" when no currency is set.
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";

    public string? Memo { get; init; }
}
