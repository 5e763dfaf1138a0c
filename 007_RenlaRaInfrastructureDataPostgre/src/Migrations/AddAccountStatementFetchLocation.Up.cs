/*
 * Adds two optional text columns to the Accounts table, so existing account rows need no values
 * and are left with nulls.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    public partial class AddAccountStatementFetchLocation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The folder column allows up to 500 characters and the file name column below allows
            // 260. PostgreSQL rejects longer strings on insert or update.
            migrationBuilder.AddColumn<string>(
                name: "StatementDownloadFolder",
                table: "Accounts",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "LastStatementFileName",
                table: "Accounts",
                type: "character varying(260)",
                maxLength: 260,
                nullable: true);
        }
    }
}
