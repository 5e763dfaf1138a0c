#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260313230441_AddCategoryDeductiblePercent")]
    public partial class AddCategoryDeductiblePercent : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder) => migrationBuilder.AddColumn<decimal>(name: "DeductiblePercent", table: "Categories", type: "decimal(5,2)", precision: 5, scale: 2, nullable: false, defaultValue: 100m);

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder) => migrationBuilder.DropColumn(name: "DeductiblePercent", table: "Categories");
    }
}
