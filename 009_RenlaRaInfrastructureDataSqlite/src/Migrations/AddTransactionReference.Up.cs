/*
 * Adds an optional Reference column of up to 100 characters to Transactions.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260222000649_AddTransactionReference")]
    public partial class AddTransactionReference : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so it needs no default, and rows that already exist read it
            // as null.
            migrationBuilder.AddColumn<string>(
                name: "Reference",
                table: "Transactions",
                type: "TEXT",
                maxLength: 100,
                nullable: true);
        }
    }
}
