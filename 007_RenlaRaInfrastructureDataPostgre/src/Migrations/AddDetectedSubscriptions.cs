/*
 * Rolls the database back past this migration by dropping the DetectedSubscriptions table when EF
 * Core runs Down.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    /// <inheritdoc />
    public partial class AddDetectedSubscriptions : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes all of its stored rows.
            migrationBuilder.DropTable(
                name: "DetectedSubscriptions");
        }
    }
}
