/*
 * Adds a nullable LinkedSplitId column, which holds a Guid stored as SQLite TEXT, to
 * InvoicePayments, then indexes it; Down undoes both steps in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260409155944_AddLinkedSplitIdToInvoicePayment")]
    public partial class AddLinkedSplitIdToInvoicePayment : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable lets existing payment rows take null with no default value.
            migrationBuilder.AddColumn<Guid>(
                name: "LinkedSplitId",
                table: "InvoicePayments",
                type: "TEXT",
                nullable: true);

            // No unique flag is set, so several payments may share one LinkedSplitId.
            migrationBuilder.CreateIndex(
                name: "IX_InvoicePayments_LinkedSplitId",
                table: "InvoicePayments",
                column: "LinkedSplitId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is dropped first because it depends on the column removed next.
            migrationBuilder.DropIndex(
                name: "IX_InvoicePayments_LinkedSplitId",
                table: "InvoicePayments");

            migrationBuilder.DropColumn(
                name: "LinkedSplitId",
                table: "InvoicePayments");
        }
    }
}
