/*
 * Creates WalletConnections, which links a chain address and a label to an account and records
 * sync state: the last sync date, the last attempt, the last error and an enabled flag.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    public partial class AddWalletConnections : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Chain is an integer and Address is TEXT of up to 200 characters. The sync fields are
            // nullable, so a connection can exist before any sync has run.
            migrationBuilder.CreateTable(
                name: "WalletConnections",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Address = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Chain = table.Column<int>(type: "INTEGER", nullable: false),
                    Label = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    AccountId = table.Column<Guid>(type: "TEXT", nullable: false),
                    LastSyncDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastSyncAttempt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastError = table.Column<string>(type: "TEXT", maxLength: 2000, nullable: true),
                    IsEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Version = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WalletConnections", x => x.Id);
                    // Each connection must point at an existing Accounts row, and deleting the
                    // account deletes its connections.
                    table.ForeignKey(
                        name: "FK_WalletConnections_Accounts_AccountId",
                        column: x => x.AccountId,
                        principalTable: "Accounts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The index on AccountId is not unique, so one account can hold many connections;
            // SQLite can use this index to find them when the account's cascade delete runs.
            migrationBuilder.CreateIndex(
                name: "IX_WalletConnections_AccountId",
                table: "WalletConnections",
                column: "AccountId");

            // The unique pair stops the same Address from being registered twice on one Chain,
            // while the same Address on a different Chain value is allowed. The match is exact
            // text, so addresses that differ only in letter case count as distinct.
            migrationBuilder.CreateIndex(
                name: "IX_WalletConnections_Address_Chain",
                table: "WalletConnections",
                columns: new[] { "Address", "Chain" },
                unique: true);
        }
    }
}
