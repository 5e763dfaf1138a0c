#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    /// <summary>
    /// AddAppLogs
    /// </summary>
    public partial class AddAppLogs : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
