namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Result of creating a bank connection with accounts.
/// </summary>
/// <param name="Success">Whether the operation succeeded.</param>
/// <param name="ConnectionId">Created bank connection id.</param>
/// <param name="LinkedAccountIds">Created linked account ids.</param>
/// <param name="CreatedInternalAccountIds">Internal accounts created by the operation.</param>
/// <param name="ExternalToLinkedAccountIdMap">External account id to linked account id map.</param>
/// <param name="ErrorMessage">Failure message.</param>
public record CreateBankConnectionResult(
    bool Success,
    Guid? ConnectionId = null,
    IReadOnlyList<Guid>? LinkedAccountIds = null,
    IReadOnlyList<Guid>? CreatedInternalAccountIds = null,
    IReadOnlyDictionary<string, Guid>? ExternalToLinkedAccountIdMap = null,
    string? ErrorMessage = null)
{
    /// <summary>
    /// Creates a success result.
    /// </summary>
    public static CreateBankConnectionResult Ok(
        Guid connectionId,
        IReadOnlyList<Guid> linkedAccountIds,
        IReadOnlyList<Guid> createdInternalAccountIds,
        IReadOnlyDictionary<string, Guid>? externalToLinkedMap = null) =>
        new(true, connectionId, linkedAccountIds, createdInternalAccountIds, externalToLinkedMap);

    /// <summary>
    /// Creates a failure result.
    /// </summary>
    public static CreateBankConnectionResult Failed(string errorMessage) =>
        new(false, null, null, null, null, errorMessage);
}
