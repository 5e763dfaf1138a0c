/*
 * Adds two columns to the Attachments table when the migration is applied and drops them again
 * when it is rolled back, with Down reversing Up.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260317193349_AddAttachmentSourceTypeAndUrl")]
    public partial class AddAttachmentSourceTypeAndUrl : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows need a value for this non-nullable column, so they are filled with
            // "File"; without a default, PostgreSQL rejects adding a NOT NULL column to a table
            // that already has rows.
            migrationBuilder.AddColumn<string>(
                name: "SourceType",
                table: "Attachments",
                type: "character varying(20)",
                maxLength: 20,
                nullable: false,
                defaultValue: "File");

            // Nullable, so existing rows simply get NULL and no default is needed.
            migrationBuilder.AddColumn<string>(
                name: "Url",
                table: "Attachments",
                type: "character varying(2048)",
                maxLength: 2048,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops both columns and discards any values stored in them.
            migrationBuilder.DropColumn(
                name: "SourceType",
                table: "Attachments");

            migrationBuilder.DropColumn(
                name: "Url",
                table: "Attachments");
        }
    }
}
