/*
 * Adds a required DeductiblePercent decimal column to the Categories table on upgrade, and removes
 * it again on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260313230431_AddCategoryDeductiblePercent")]
    public partial class AddCategoryDeductiblePercent : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows receive the default of 100, so the NOT NULL constraint holds for them;
            // the decimal is stored as SQLite TEXT with declared precision 5, scale 2 (up to
            // 999.99).
            migrationBuilder.AddColumn<decimal>(
                name: "DeductiblePercent",
                table: "Categories",
                type: "TEXT",
                precision: 5,
                scale: 2,
                nullable: false,
                defaultValue: 100m);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored percentage.
            migrationBuilder.DropColumn(
                name: "DeductiblePercent",
                table: "Categories");
        }
    }
}
