/*
 * Creates PropertyValuations, where each row records a valuation of one account on a date: a
 * consensus value with its currency, the method and confidence as integers, and optional notes and
 * sources.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    public partial class AddPropertyValuations : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // AccountId has no foreign key here, so rows can outlive or precede their account at
            // the database level. Sources is TEXT with no length limit.
            migrationBuilder.CreateTable(
                name: "PropertyValuations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    AccountId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ValuationDate = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Method = table.Column<int>(type: "INTEGER", nullable: false),
                    Confidence = table.Column<int>(type: "INTEGER", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    Sources = table.Column<string>(type: "TEXT", nullable: true),
                    ConsensusValue = table.Column<decimal>(type: "TEXT", precision: 18, scale: 2, nullable: false),
                    CurrencyCode = table.Column<string>(type: "TEXT", maxLength: 3, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Version = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PropertyValuations", x => x.Id);
                });

            // This index lists every valuation of one account.
            migrationBuilder.CreateIndex(
                name: "IX_PropertyValuations_AccountId",
                table: "PropertyValuations",
                column: "AccountId");

            // This composite index, on account and then date, reads an account's valuations in
            // date order. It is not unique, so one account may have several valuations on the same
            // day.
            migrationBuilder.CreateIndex(
                name: "IX_PropertyValuations_AccountId_ValuationDate",
                table: "PropertyValuations",
                columns: new[] { "AccountId", "ValuationDate" });
        }
    }
}
