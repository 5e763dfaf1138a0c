using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    public partial class AddInvoiceDeliveryBcc : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "BccEmail",
                table: "RecurringInvoices",
                type: "character varying(1000)",
                maxLength: 1000,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "BccEmail",
                table: "ScheduledInvoiceSends",
                type: "character varying(1000)",
                maxLength: 1000,
                nullable: true);
        }
    }
}
