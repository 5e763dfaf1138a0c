/*
 * Creates PropertyValuations and two indexes for reading one account's valuations. Each row is a
 * dated consensus value for an account, with an int Method and Confidence, notes and sources.
 * AccountId has no foreign key, so the database does not check it against Accounts and does not
 * remove valuations when an account is deleted.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260317184238_AddPropertyValuations")]
    public partial class AddPropertyValuations : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ValuationDate is a date with no time part. Notes is capped at 1000 characters, while
            // Sources is nvarchar(max) with no limit. ConsensusValue is a required decimal(18,2)
            // such as 350000.00, stored with its CurrencyCode. Version is a plain int with no
            // default.
            migrationBuilder.CreateTable(
                name: "PropertyValuations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ValuationDate = table.Column<DateOnly>(type: "date", nullable: false),
                    Method = table.Column<int>(type: "int", nullable: false),
                    Confidence = table.Column<int>(type: "int", nullable: false),
                    Notes = table.Column<string>(type: "nvarchar(1000)", maxLength: 1000, nullable: true),
                    Sources = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ConsensusValue = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                    CurrencyCode = table.Column<string>(type: "nvarchar(3)", maxLength: 3, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PropertyValuations", x => x.Id);
                });

            // Finds all valuations of one account without scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_PropertyValuations_AccountId",
                table: "PropertyValuations",
                column: "AccountId");

            // AccountId comes first and ValuationDate second, so an account's valuations read in
            // date order, and the latest is found by reading from the high end. The index is not
            // unique, so two valuations of one account on the same date are both kept.
            migrationBuilder.CreateIndex(
                name: "IX_PropertyValuations_AccountId_ValuationDate",
                table: "PropertyValuations",
                columns: new[] { "AccountId", "ValuationDate" });
        }
    }
}
