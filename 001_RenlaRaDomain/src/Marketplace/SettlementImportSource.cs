/*
 * Where a settlement came from: CSV upload, API sync or manual entry.
 */
namespace RenlaRa.Domain.Marketplace;

public enum SettlementImportSource
{
    CsvUpload = 0,
    ApiSync = 1,
    ManualEntry = 2
}
