using MediatR;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// 保留中の取引に対して照合を再実行するコマンド
/// </summary>
/// <param name="AccountId">対象口座 ID</param>
public record RunMatchingForPendingTransactionsCommand(Guid AccountId) : IRequest<RunMatchingResult>;

/// <summary>
/// 再照合処理の結果
/// </summary>
public record RunMatchingResult
{
    /// <summary>処理が正常終了したか</summary>
    public bool Success { get; init; }

    /// <summary>照合した取引件数</summary>
    public int TransactionsChecked { get; init; }

    /// <summary>新たに見つかった一致数</summary>
    public int NewMatchesFound { get; init; }

    /// <summary>エラーメッセージ</summary>
    public string? ErrorMessage { get; init; }

    /// <summary>成功結果を生成する</summary>
    public static RunMatchingResult Ok(int checked_, int matched) => new()
    {
        Success = true,
        TransactionsChecked = checked_,
        NewMatchesFound = matched
    };

    /// <summary>失敗結果を生成する</summary>
    public static RunMatchingResult Failed(string error) => new()
    {
        Success = false,
        ErrorMessage = error
    };
}
