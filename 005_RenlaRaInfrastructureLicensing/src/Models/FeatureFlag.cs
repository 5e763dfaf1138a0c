/*
 * Gives each gateable feature its own bit of a 64-bit value, so FeatureMatrix builds a tier's set
 * by OR-ing flags and a feature check tests membership with AND.
 */
namespace RenlaRa.Infrastructure.Licensing.Models;

/// <summary>
/// Features that can be enabled by a license.
/// </summary>
[Flags]
public enum FeatureFlag : long
{
    None = 0L,
    DataExport = 1L,
    Backup = 2L,
    BankImport = 4L,
    Budgets = 8L,
    BillReminders = 16L,
    ScheduledTransactions = 32L,
    BasicReports = 64L,
    PlaidSync = 1024L,
    CloudAI = 2048L,
    PdfParsing = 4096L,
    AdvancedReports = 8192L,
    Invoicing = 16384L,
    MileageTracking = 32768L,
    InvestmentTracking = 65536L,
    AmazonIntegration = 131072L,
    QboMigration = 262144L,
    MultiEntity = 1048576L,
    VendorManagement = 2097152L,
    CustomReports = 4194304L,
    BrokerageSync = 8388608L,
    LocalAI = 1073741824L,
    ApiAccess = 2147483648L,
    /// <summary>
    /// Plugins is bit 32 (2^32), beyond the range of int, which is why the enum is backed by long.
    /// </summary>
    Plugins = 4294967296L,
    PrioritySupport = 8589934592L,
    CustomBranding = 17179869184L
}
