/*
 * Migration step that creates two tables. InstanceSecretMeta holds a salt, Argon2 cost parameters
 * and a verifier. InstanceSettings holds values grouped by category and key, each with a type name
 * and an IsEncrypted flag. A unique index keeps each (Category, Key) pair single.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    public partial class AddInstanceSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Salt is binary of up to 64 bytes. The memory cost is stored in kilobytes, next to
            // the iteration and parallelism counts, all as required ints. Verifier may hold up to
            // 500 characters.
            migrationBuilder.CreateTable(
                name: "InstanceSecretMeta",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Salt = table.Column<byte[]>(type: "varbinary(64)", maxLength: 64, nullable: false),
                    Argon2MemoryKb = table.Column<int>(type: "int", nullable: false),
                    Argon2Iterations = table.Column<int>(type: "int", nullable: false),
                    Argon2Parallelism = table.Column<int>(type: "int", nullable: false),
                    Verifier = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The key is only a Guid, so nothing in this schema limits the table to a
                    // single row.
                    table.PrimaryKey("PK_InstanceSecretMeta", x => x.Id);
                });

            // Value is capped at 4000 characters, and this cap also applies to rows flagged
            // IsEncrypted. ValueType allows 500 characters, Key 100 and Category 50.
            migrationBuilder.CreateTable(
                name: "InstanceSettings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Category = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Key = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    Value = table.Column<string>(type: "nvarchar(4000)", maxLength: 4000, nullable: false),
                    ValueType = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: false),
                    IsEncrypted = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Id is a surrogate key, kept separate from the Category/Key pair that
                    // identifies a setting.
                    table.PrimaryKey("PK_InstanceSettings", x => x.Id);
                });

            // The same Key may appear under different categories, but inserting a second row with
            // an existing (Category, Key) pair fails.
            migrationBuilder.CreateIndex(
                name: "IX_InstanceSettings_Category_Key",
                table: "InstanceSettings",
                columns: new[] { "Category", "Key" },
                unique: true);
        }
    }
}
