using CommunityToolkit.Mvvm.Messaging.Messages;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

/// <summary>
/// <see cref="ValueChangedMessage{T}.Value"/> carries the new badge count.
/// </summary>
public sealed class MarketplaceBadgeChangedMessage(int count) : ValueChangedMessage<int>(count);
