using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260827003734_AddInvoiceDeliveryCc")]
    public partial class AddInvoiceDeliveryCc : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "CcEmail",
                table: "RecurringInvoices",
                type: "character varying(1000)",
                maxLength: 1000,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CcEmail",
                table: "ScheduledInvoiceSends",
                type: "character varying(1000)",
                maxLength: 1000,
                nullable: true);
        }
    }
}
