/*
 * Creates SharedSettings, a key-value store of settings grouped by category, each with a value
 * type label and an encrypted flag.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    public partial class AddSharedSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Unlike the Guid-keyed tables, Id is an integer with SQLite AUTOINCREMENT, so ids
            // keep increasing and are not reused after rows are deleted. The table tracks
            // UpdatedAt, has no Version column, and allows Value to be null.
            migrationBuilder.CreateTable(
                name: "SharedSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Category = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Key = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Value = table.Column<string>(type: "TEXT", maxLength: 10000, nullable: true),
                    ValueType = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    IsEncrypted = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SharedSettings", x => x.Id);
                });

            // Only one row is allowed per Category and Key, matched as exact text, so a second
            // insert of the same pair fails instead of adding a row.
            migrationBuilder.CreateIndex(
                name: "IX_SharedSettings_Category_Key",
                table: "SharedSettings",
                columns: new[] { "Category", "Key" },
                unique: true);
        }
    }
}
