using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class AddUncategorizedCoveringIndex : Migration
    {
    }
}
