/*
 * Rolls back this EF Core migration by dropping the DetectedSubscriptions table from the SQLite
 * schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class AddDetectedSubscriptions : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes every stored row, so rolling back loses all its
            // data.
            migrationBuilder.DropTable(
                name: "DetectedSubscriptions");
        }
    }
}
