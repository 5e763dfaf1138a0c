namespace RenlaRa.Application.Subscriptions.AI;

/// <summary>
/// AI post-classification result for a subscription merchant.
/// </summary>
/// <param name="MerchantName">Clean canonical merchant name.</param>
/// <param name="IsSubscription">True if AI confirms this is a recurring subscription.</param>
/// <param name="Confidence">AI confidence 0-1.</param>
/// <param name="SuggestedCategory">Subscription category (Streaming, Cloud Storage, etc.).</param>
public record SubscriptionAIResult(
    string? MerchantName,
    bool IsSubscription,
    decimal Confidence,
    string? SuggestedCategory = null);
