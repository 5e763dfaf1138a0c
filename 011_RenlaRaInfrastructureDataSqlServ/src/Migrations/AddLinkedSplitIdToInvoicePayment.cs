/*
 * Adds a nullable uniqueidentifier column, LinkedSplitId, to the InvoicePayments table through
 * Entity Framework Core, with an index on it. Down undoes this, dropping the index before the
 * column.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260409155958_AddLinkedSplitIdToInvoicePayment")]
    public partial class AddLinkedSplitIdToInvoicePayment : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing payment rows need no value and read as NULL
            // afterwards.
            migrationBuilder.AddColumn<Guid>(
                name: "LinkedSplitId",
                table: "InvoicePayments",
                type: "uniqueidentifier",
                nullable: true);

            // The index is not unique, so many payments can share one LinkedSplitId.
            migrationBuilder.CreateIndex(
                name: "IX_InvoicePayments_LinkedSplitId",
                table: "InvoicePayments",
                column: "LinkedSplitId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes first because SQL Server won't drop a column that an index still
            // covers.
            migrationBuilder.DropIndex(
                name: "IX_InvoicePayments_LinkedSplitId",
                table: "InvoicePayments");

            // This drops every LinkedSplitId value that is stored.
            migrationBuilder.DropColumn(
                name: "LinkedSplitId",
                table: "InvoicePayments");
        }
    }
}
