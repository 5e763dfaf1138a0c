/*
 * Adds two columns to the DetectedSubscriptions table through EF Core migrations: Up creates them,
 * and Down drops the same two columns so the schema returns to its prior shape.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260301003659_SubscriptionV2Properties")]
    public partial class SubscriptionV2Properties : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite stores the bool as INTEGER, and the false default fills rows that already
            // exist so the NOT NULL rule holds for them.
            migrationBuilder.AddColumn<bool>(
                name: "IsPayeeUserEdited",
                table: "DetectedSubscriptions",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // Nullable, so existing rows simply get null and need no default.
            migrationBuilder.AddColumn<string>(
                name: "RawPayeeName",
                table: "DetectedSubscriptions",
                type: "TEXT",
                maxLength: 1000,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards whatever values they held.
            migrationBuilder.DropColumn(
                name: "IsPayeeUserEdited",
                table: "DetectedSubscriptions");

            migrationBuilder.DropColumn(
                name: "RawPayeeName",
                table: "DetectedSubscriptions");
        }
    }
}
