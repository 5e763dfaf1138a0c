/*
 * Entity Framework Core migration that adds two columns to the DetectedSubscriptions table in Up
 * and drops them again in Down, so rolling it back restores the earlier schema.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260301003716_SubscriptionV2Properties")]
    public partial class SubscriptionV2Properties : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows need a value for this non-nullable column, so the false default fills
            // them in.
            migrationBuilder.AddColumn<bool>(
                name: "IsPayeeUserEdited",
                table: "DetectedSubscriptions",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Nullable, so existing rows can stay empty.
            migrationBuilder.AddColumn<string>(
                name: "RawPayeeName",
                table: "DetectedSubscriptions",
                type: "nvarchar(1000)",
                maxLength: 1000,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values stored in them.
            migrationBuilder.DropColumn(
                name: "IsPayeeUserEdited",
                table: "DetectedSubscriptions");

            migrationBuilder.DropColumn(
                name: "RawPayeeName",
                table: "DetectedSubscriptions");
        }
    }
}
