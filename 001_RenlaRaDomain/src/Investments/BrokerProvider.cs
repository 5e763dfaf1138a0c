/*
 * Names where a broker connection comes from: SnapTrade or manual.
 */
namespace RenlaRa.Domain.Investments;

public enum BrokerProvider
{
    SnapTrade,
    Manual
}
