/*
 * Adds an optional CcEmail column of up to 1000 characters to RecurringInvoices and to
 * ScheduledInvoiceSends. The second table comes from AddInvoiceDeliveryQueue, which must run first
 * or this ALTER fails.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    public partial class AddInvoiceDeliveryCc : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable with no default, so existing rows get NULL and need no data
            // step.
            migrationBuilder.AddColumn<string>(
                name: "CcEmail",
                table: "RecurringInvoices",
                type: "nvarchar(1000)",
                maxLength: 1000,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CcEmail",
                table: "ScheduledInvoiceSends",
                type: "nvarchar(1000)",
                maxLength: 1000,
                nullable: true);
        }
    }
}
