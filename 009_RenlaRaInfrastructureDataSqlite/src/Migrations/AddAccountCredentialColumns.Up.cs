using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260223162707_AddAccountCredentialColumns")]
    public partial class AddAccountCredentialColumns : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "AccountUrl",
                table: "Accounts",
                type: "TEXT",
                maxLength: 2000,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "UserNameEncrypted",
                table: "Accounts",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PasswordEncrypted",
                table: "Accounts",
                type: "TEXT",
                nullable: true);
        }
    }
}
