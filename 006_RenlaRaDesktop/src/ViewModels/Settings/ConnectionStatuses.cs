namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// Which kind of accounts a connection provider tab syncs.
/// </summary>
public enum ConnectionProviderType
{
    Banking,
    Investments
}

/// <summary>
/// The SimpleFIN tab's state: no access URL, switched off, a URL held, a test running, a test
/// passed, or a test or sync failed.
/// </summary>
public enum SimpleFinConnectionStatus
{
    NotConfigured,
    Disabled,
    Connected,
    Testing,
    Configured,
    Failed
}

/// <summary>
/// The SnapTrade tab's state: keys missing, switched off, keys held, a test running, or a test failed.
/// </summary>
public enum SnapTradeConnectionStatus
{
    NotConfigured,
    Disabled,
    Configured,
    Testing,
    Failed
}

/// <summary>
/// The Plaid tab's state: keys missing, switched off, keys held, a test running, or a test failed.
/// </summary>
public enum PlaidConnectionStatus
{
    NotConfigured,
    Disabled,
    Configured,
    Testing,
    Failed
}
