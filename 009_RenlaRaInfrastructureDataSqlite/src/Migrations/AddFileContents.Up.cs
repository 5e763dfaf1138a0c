/*
 * Creates the FileContents table, which stores file bytes in a BLOB keyed by their SHA-256 text
 * instead of a generated id, together with the byte size, MIME type and creation time.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    public partial class AddFileContents : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "FileContents",
                columns: table => new
                {
                    Sha256 = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    Content = table.Column<byte[]>(type: "BLOB", nullable: false),
                    SizeBytes = table.Column<long>(type: "INTEGER", nullable: false),
                    MimeType = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // With the hash as primary key, a second row with the same Sha256 value is
                    // rejected, so content that hashes the same is stored only once; 64 characters
                    // fits a SHA-256 digest written in hex.
                    table.PrimaryKey("PK_FileContents", x => x.Sha256);
                });
        }
    }
}
