/*
 * Declares the storage contract for AmazonCapture receipts: lookups by ID, signature, order ID,
 * date range and status, plus add, update and delete, all asynchronous. A capture moves from
 * Captured through Matched, ManualReview, SplitCreated or Dismissed, and the status-based reads
 * and counts report where captures sit in that flow.
 */
namespace RenlaRa.Domain.Amazon;

public interface IAmazonCaptureRepository
{
    Task<AmazonCapture?> GetByIdAsync(AmazonCaptureId id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Signature is only filled by AmazonCapture.SetSignature, so a capture saved before that call
    /// has no signature to find here.
    /// </summary>
    Task<AmazonCapture?> GetBySignatureAsync(string signature, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AmazonCapture>> GetUnmatchedAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AmazonCapture>> GetByOrderIdAsync(string orderId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AmazonCapture>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AmazonCapture>> GetByStatusAsync(AmazonCaptureStatus status, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AmazonCapture>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<bool> SignatureExistsAsync(string signature, CancellationToken cancellationToken = default);
    Task AddAsync(AmazonCapture capture, CancellationToken cancellationToken = default);
    Task UpdateAsync(AmazonCapture capture, CancellationToken cancellationToken = default);
    Task DeleteAsync(AmazonCapture capture, CancellationToken cancellationToken = default);
    Task<IDictionary<AmazonCaptureStatus, int>> GetStatusCountsAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AmazonCapture>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default);
}
