/*
 * Lists the states a broker connection can be in.
 */
namespace RenlaRa.Domain.Investments;

public enum BrokerConnectionStatus
{
    Active,
    AuthenticationRequired,
    Error,
    Syncing,
    Disabled
}
