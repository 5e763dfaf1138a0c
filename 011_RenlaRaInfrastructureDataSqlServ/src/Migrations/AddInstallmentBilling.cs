/*
 * EF Core migration that adds installment-billing columns to the RecurringInvoiceLineItems and
 * InvoiceLineItems tables and indexes InvoiceLineItems.InstallmentRunId. Down undoes Up in reverse
 * dependency order: it drops the index first, then every added column.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations;

[DbContext(typeof(RenlaRaDbContext))]
[Migration("20261021154330_AddInstallmentBilling")]
public partial class AddInstallmentBilling : Migration
{
    /// <summary>
    /// Existing rows get NULL in the six nullable columns, so no backfill runs here.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.AddColumn<bool>(
            name: "InstallmentAppendCounter",
            table: "RecurringInvoiceLineItems",
            type: "bit",
            nullable: true);

        migrationBuilder.AddColumn<int>(
            name: "InstallmentCount",
            table: "RecurringInvoiceLineItems",
            type: "int",
            nullable: true);

        migrationBuilder.AddColumn<Guid>(
            name: "InstallmentRunId",
            table: "RecurringInvoiceLineItems",
            type: "uniqueidentifier",
            nullable: true);

        // SQL Server rounds values to two fractional digits, so 100.005 is stored as 100.01.
        // Totals above 16 integer digits overflow.
        migrationBuilder.AddColumn<decimal>(
            name: "InstallmentTotal",
            table: "RecurringInvoiceLineItems",
            type: "decimal(18,2)",
            precision: 18,
            scale: 2,
            nullable: true);

        // A non-nullable column added to a populated table needs a default value. Without one, SQL
        // Server rejects the ALTER, so existing rows are set to false.
        migrationBuilder.AddColumn<bool>(
            name: "InstallmentWarningDismissed",
            table: "RecurringInvoiceLineItems",
            type: "bit",
            nullable: false,
            defaultValue: false);

        migrationBuilder.AddColumn<int>(
            name: "InstallmentNumber",
            table: "InvoiceLineItems",
            type: "int",
            nullable: true);

        migrationBuilder.AddColumn<Guid>(
            name: "InstallmentRunId",
            table: "InvoiceLineItems",
            type: "uniqueidentifier",
            nullable: true);

        // Only the InvoiceLineItems copy of InstallmentRunId is indexed. The
        // RecurringInvoiceLineItems column of the same name gets no index.
        migrationBuilder.CreateIndex(
            name: "IX_InvoiceLineItems_InstallmentRunId",
            table: "InvoiceLineItems",
            column: "InstallmentRunId");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // This drop must come before the column drops, because SQL Server refuses to drop a column
        // that an index still references.
        migrationBuilder.DropIndex(
            name: "IX_InvoiceLineItems_InstallmentRunId",
            table: "InvoiceLineItems");

        migrationBuilder.DropColumn(
            name: "InstallmentAppendCounter",
            table: "RecurringInvoiceLineItems");

        migrationBuilder.DropColumn(
            name: "InstallmentCount",
            table: "RecurringInvoiceLineItems");

        migrationBuilder.DropColumn(
            name: "InstallmentRunId",
            table: "RecurringInvoiceLineItems");

        migrationBuilder.DropColumn(
            name: "InstallmentTotal",
            table: "RecurringInvoiceLineItems");

        migrationBuilder.DropColumn(
            name: "InstallmentWarningDismissed",
            table: "RecurringInvoiceLineItems");

        migrationBuilder.DropColumn(
            name: "InstallmentNumber",
            table: "InvoiceLineItems");

        // InstallmentRunId exists in both tables. The table argument picks this one.
        migrationBuilder.DropColumn(
            name: "InstallmentRunId",
            table: "InvoiceLineItems");
    }
}
