namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Current phase of the migration process.
/// </summary>
public enum MigrationPhase
{
    /// <summary>
    /// Phases run in this order, with Complete and Failed as the end states.
    /// </summary>
    Initializing = 0,
    CreatingAccounts = 1,
    CreatingCategories = 2,
    CreatingPayees = 3,
    ImportingTransactions = 4,
    FinalizingBalances = 5,
    Complete = 6,
    Failed = 7
}
