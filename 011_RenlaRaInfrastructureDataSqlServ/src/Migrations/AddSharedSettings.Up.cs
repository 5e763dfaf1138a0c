/*
 * Creates SharedSettings, a store of text values addressed by Category and Key, each with a
 * ValueType string and an IsEncrypted flag. A unique index keeps each key once within its
 * category. EF Core applies the class once per database, identified by its Migration attribute id.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260222162555_AddSharedSettings")]
    public partial class AddSharedSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is an int identity with seed 1 and step 1, so the database numbers rows 1, 2, 3
            // in insert order and inserts do not supply it. A failed or rolled-back insert still
            // uses up its number. Value is nullable. The change timestamp is named UpdatedAt, not
            // ModifiedAt, and there is no Version column.
            migrationBuilder.CreateTable(
                name: "SharedSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Category = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    Key = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", maxLength: 10000, nullable: true),
                    ValueType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    IsEncrypted = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SharedSettings", x => x.Id);
                });

            // Unique on Category and Key: rows ("A", "Host") and ("B", "Host") can both exist, but
            // a second ("A", "Host") is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_SharedSettings_Category_Key",
                table: "SharedSettings",
                columns: new[] { "Category", "Key" },
                unique: true);
        }
    }
}
