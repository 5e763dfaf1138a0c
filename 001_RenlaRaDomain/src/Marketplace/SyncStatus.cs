/*
 * Connection and sync states of a marketplace link; NotConnected, at 0, is the default.
 */
namespace RenlaRa.Domain.Marketplace;

public enum SyncStatus
{
    NotConnected = 0,
    Connected = 1,
    Syncing = 2,
    Error = 3,
    RateLimited = 4
}
