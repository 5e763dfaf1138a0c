/*
 * Adds two columns to the Attachments table when applied and drops both when rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations;

/// <inheritdoc />
[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260317193349_AddAttachmentSourceTypeAndUrl")]
public partial class AddAttachmentSourceTypeAndUrl : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The default of 0 fills existing rows, which a non-nullable column added to a populated
        // table needs.
        _ = migrationBuilder.AddColumn<int>(
            name: "SourceType",
            table: "Attachments",
            type: "integer",
            nullable: false,
            defaultValue: 0);

        // Existing rows get null here, and maxLength keeps the model in step with the
        // varchar(2048) type.
        _ = migrationBuilder.AddColumn<string>(
            name: "Url",
            table: "Attachments",
            type: "character varying(2048)",
            maxLength: 2048,
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping these columns discards any values stored since Up ran.
        _ = migrationBuilder.DropColumn(
            name: "SourceType",
            table: "Attachments");

        _ = migrationBuilder.DropColumn(
            name: "Url",
            table: "Attachments");
    }
}
