/*
 * Replaces the unique index on tag names with one that ignores ASCII letter case in SQLite.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260325204527_TagNameCaseInsensitiveIndex")]
    public partial class TagNameCaseInsensitiveIndex : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropped first because the new index reuses its name; IF EXISTS tolerates the index
            // being absent.
            migrationBuilder.Sql("DROP INDEX IF EXISTS \"IX_Tags_Name\";");
            // With NOCASE, "Work" and "work" collide, so creating the index fails if such rows
            // already exist.
            migrationBuilder.Sql("CREATE UNIQUE INDEX \"IX_Tags_Name\" ON \"Tags\" (\"Name\" COLLATE NOCASE);");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
