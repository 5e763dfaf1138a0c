/*
 * Adds a required DeductiblePercent column to Categories, and every existing category row gets 100
 * as its value.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    public partial class AddCategoryDeductiblePercent : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // numeric(5,2) keeps two decimals and at most three integer digits, so values such as
            // 100.00 or 12.50 fit and 1000 does not.
            migrationBuilder.AddColumn<decimal>(
                name: "DeductiblePercent",
                table: "Categories",
                type: "numeric(5,2)",
                precision: 5,
                scale: 2,
                nullable: false,
                defaultValue: 100m);
        }
    }
}
