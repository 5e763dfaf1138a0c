/*
 * Creates two tables for instance-wide configuration. InstanceSecretMeta keeps a salt, Argon2 cost
 * settings and a verifier string per row. InstanceSettings holds category-and-key values, each
 * tagged with a value type and an encrypted flag. There is no foreign key between the two, so
 * either can be written on its own, and Up only creates empty tables without seeding any rows.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260603185913_AddInstanceSettings")]
    public partial class AddInstanceSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Salt is raw bytes in a BLOB and the three Argon2 columns are plain integers, so
            // nothing at the database ties their values to each other or to the salt.
            migrationBuilder.CreateTable(
                name: "InstanceSecretMeta",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Salt = table.Column<byte[]>(type: "BLOB", maxLength: 64, nullable: false),
                    Argon2MemoryKb = table.Column<int>(type: "INTEGER", nullable: false),
                    Argon2Iterations = table.Column<int>(type: "INTEGER", nullable: false),
                    Argon2Parallelism = table.Column<int>(type: "INTEGER", nullable: false),
                    Verifier = table.Column<string>(type: "TEXT", maxLength: 500, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Version = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InstanceSecretMeta", x => x.Id);
                });

            // Rows carry a Guid Id as primary key, and Value is required, so an unset setting has
            // to be a missing row rather than a null value.
            migrationBuilder.CreateTable(
                name: "InstanceSettings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Category = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    Key = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Value = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: false),
                    ValueType = table.Column<string>(type: "TEXT", maxLength: 500, nullable: false),
                    IsEncrypted = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Version = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InstanceSettings", x => x.Id);
                });

            // The unique index rejects a second row with the same Category and Key. SQLite
            // compares TEXT with binary collation by default, so Mail/Host and mail/host count as
            // two different pairs.
            migrationBuilder.CreateIndex(
                name: "IX_InstanceSettings_Category_Key",
                table: "InstanceSettings",
                columns: new[] { "Category", "Key" },
                unique: true);
        }
    }
}
