/*
 * Adds marketplace and workout-metric columns to existing tables. Up adds three nullable columns
 * to WorkoutSessions, four columns to WorkoutPerks and a composite index over three of the
 * WorkoutPerks columns. Down undoes the same changes, dropping the index before any columns.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    /// <inheritdoc />
    public partial class AddMarketplace : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing session rows simply get NULL and no default value is needed.
            migrationBuilder.AddColumn<int>(
                name: "Calories30min",
                table: "WorkoutSessions",
                type: "int",
                nullable: true);

            // decimal(10,2) holds up to eight digits before the point and two after, so the
            // largest value is 99999999.99.
            migrationBuilder.AddColumn<decimal>(
                name: "DistanceKm",
                table: "WorkoutSessions",
                type: "decimal(10,2)",
                precision: 10,
                scale: 2,
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "DurationMinutes",
                table: "WorkoutSessions",
                type: "int",
                nullable: true);

            // Non-nullable columns need a default, so existing perk rows are filled with false
            // (bit 0).
            migrationBuilder.AddColumn<bool>(
                name: "IsListed",
                table: "WorkoutPerks",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Existing perk rows start at 0.
            migrationBuilder.AddColumn<int>(
                name: "MintedInInventory",
                table: "WorkoutPerks",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // decimal(18,2) leaves sixteen integer digits and two fractional digits.
            migrationBuilder.AddColumn<decimal>(
                name: "PriceAmount",
                table: "WorkoutPerks",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "PriceInCredits",
                table: "WorkoutPerks",
                type: "int",
                nullable: true);

            // IsListed leads the key, so the index helps queries that filter on IsListed and then
            // filter or sort by PriceAmount within it.
            migrationBuilder.CreateIndex(
                name: "IX_WorkoutPerks_IsListed_PriceAmount_MintedInInventory",
                table: "WorkoutPerks",
                columns: new[] { "IsListed", "PriceAmount", "MintedInInventory" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This must come first, because SQL Server will not drop a column that an index still
            // references.
            migrationBuilder.DropIndex(
                name: "IX_WorkoutPerks_IsListed_PriceAmount_MintedInInventory",
                table: "WorkoutPerks");

            // Dropping these columns discards any data stored in them.
            migrationBuilder.DropColumn(
                name: "Calories30min",
                table: "WorkoutSessions");

            migrationBuilder.DropColumn(
                name: "DistanceKm",
                table: "WorkoutSessions");

            migrationBuilder.DropColumn(
                name: "DurationMinutes",
                table: "WorkoutSessions");

            migrationBuilder.DropColumn(
                name: "IsListed",
                table: "WorkoutPerks");

            migrationBuilder.DropColumn(
                name: "MintedInInventory",
                table: "WorkoutPerks");

            migrationBuilder.DropColumn(
                name: "PriceAmount",
                table: "WorkoutPerks");

            migrationBuilder.DropColumn(
                name: "PriceInCredits",
                table: "WorkoutPerks");
        }
    }
}
