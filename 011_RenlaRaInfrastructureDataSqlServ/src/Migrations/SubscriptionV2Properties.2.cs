/*
 * Registers an Entity Framework Core migration for RenlaRaDbContext; the identifier in its
 * attribute sets its order among migrations.
 */
namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations;

/// <inheritdoc />
[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(RenlaRaDbContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20260301003716_SubscriptionV2Properties")]
public partial class SubscriptionV2Properties : Microsoft.EntityFrameworkCore.Migrations.Migration
{
    /// <summary>
    /// EF Core creates migrations through reflection, which needs a public parameterless
    /// constructor.
    /// </summary>
    public SubscriptionV2Properties() { }
}
