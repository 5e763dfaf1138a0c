/*
 * Moves the Attachments table between two schemas: Up renames FilePath to Url, adds a required
 * integer SourceType, and prefixes every existing Url with '/uploads/'. Down undoes these steps in
 * reverse order.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(RenlaRaDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20260317193341_AddAttachmentSourceTypeAndUrl")]
    public partial class AddAttachmentSourceTypeAndUrl : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(
            Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder
        )
        {
            // The rename keeps existing path values, and it must run first because the backfill
            // SQL below targets the Url column.
            _ = migrationBuilder.RenameColumn(
                name: "FilePath",
                table: "Attachments",
                newName: "Url");

            // The column is non-nullable, so the default of 0 gives existing rows a value and
            // marks them all Local.
            _ = migrationBuilder.AddColumn<int>(
                name: "SourceType",
                table: "Attachments",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Backfill: convert existing file paths to /uploads/{filename} so the API
            // can serve them via static files (SourceType 0 = Local).
            _ = migrationBuilder.Sql(
                "UPDATE Attachments SET Url = '/uploads/' + Url");
        }

        /// <inheritdoc />
        protected override void Down(
            Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder
        )
        {
            // Undo the backfill: remove the /uploads/ prefix from local file paths.
            _ = migrationBuilder.Sql(
                "UPDATE Attachments SET Url = SUBSTRING(Url, 10, DATALENGTH(Url)) WHERE SourceType = 0 AND Url LIKE '/uploads/%'");

            // The column is dropped only after the prefix-stripping update, because that update
            // filters on SourceType. It starts at character 10 since '/uploads/' is nine
            // characters, so '/uploads/a.png' becomes 'a.png'.
            _ = migrationBuilder.DropColumn(
                name: "SourceType",
                table: "Attachments");

            // The rename runs last because the update above refers to the column as Url.
            _ = migrationBuilder.RenameColumn(
                name: "Url",
                table: "Attachments",
                newName: "FilePath");
        }
    }
}
#pragma warning restore CA1814
