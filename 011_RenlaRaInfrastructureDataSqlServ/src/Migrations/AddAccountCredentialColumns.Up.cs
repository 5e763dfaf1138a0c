/*
 * Migration step that adds three nullable columns to Accounts, so rows that already exist get NULL
 * in each of them and need no backfill.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    public partial class AddAccountCredentialColumns : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The stored address must fit in 2000 characters.
            migrationBuilder.AddColumn<string>(
                name: "AccountUrl",
                table: "Accounts",
                type: "nvarchar(2000)",
                maxLength: 2000,
                nullable: true);

            // nvarchar(max) puts no length cap on this value.
            migrationBuilder.AddColumn<string>(
                name: "UserNameEncrypted",
                table: "Accounts",
                type: "nvarchar(max)",
                nullable: true);

            // Same unbounded, nullable shape as UserNameEncrypted.
            migrationBuilder.AddColumn<string>(
                name: "PasswordEncrypted",
                table: "Accounts",
                type: "nvarchar(max)",
                nullable: true);
        }
    }
}
