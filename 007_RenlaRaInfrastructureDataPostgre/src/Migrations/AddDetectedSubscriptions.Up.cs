/*
 * Creates the DetectedSubscriptions table. Each row holds a payee and account with an amount, a
 * frequency, first, last and next expected dates, an occurrence count and a confidence score. Each
 * row belongs to one account through a cascading foreign key. Three indexes serve lookups by
 * account, by payee and account together, and by status.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260228200311_AddDetectedSubscriptions")]
    public partial class AddDetectedSubscriptions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Amount is numeric(18,2), while AmountVariance keeps four decimals. ConfidenceScore
            // is numeric(5,4), so it holds values such as 0.8750 up to 9.9999. Frequency and
            // Status are stored as integers, and both boolean flags default to false. The seen and
            // expected dates are plain dates, while LastDetectionRun, CreatedAt and ModifiedAt
            // carry a time zone. CategoryId is the only nullable column and gets no foreign key
            // here.
            migrationBuilder.CreateTable(
                name: "DetectedSubscriptions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    PayeeName = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: false),
                    AccountId = table.Column<Guid>(type: "uuid", nullable: false),
                    AmountVariance = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    IsVariableAmount = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    Frequency = table.Column<int>(type: "integer", nullable: false),
                    AverageIntervalDays = table.Column<int>(type: "integer", nullable: false),
                    FirstSeenDate = table.Column<DateOnly>(type: "date", nullable: false),
                    LastSeenDate = table.Column<DateOnly>(type: "date", nullable: false),
                    NextExpectedDate = table.Column<DateOnly>(type: "date", nullable: false),
                    OccurrenceCount = table.Column<int>(type: "integer", nullable: false),
                    ConfidenceScore = table.Column<decimal>(type: "numeric(5,4)", precision: 5, scale: 4, nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    CategoryId = table.Column<Guid>(type: "uuid", nullable: true),
                    IsBusiness = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    LastDetectionRun = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,2)", precision: 18, scale: 2, nullable: false),
                    CurrencyCode = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    Version = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key is on Id only.
                    table.PrimaryKey("PK_DetectedSubscriptions", x => x.Id);
                    // Deleting an account also deletes its rows in this table.
                    table.ForeignKey(
                        name: "FK_DetectedSubscriptions_Accounts_AccountId",
                        column: x => x.AccountId,
                        principalTable: "Accounts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL does not index a foreign key column on its own, so this index serves the
            // cascade and lookups by account.
            migrationBuilder.CreateIndex(
                name: "IX_DetectedSubscriptions_AccountId",
                table: "DetectedSubscriptions",
                column: "AccountId");

            // PayeeName comes first, so this index also serves lookups by payee alone. It is not
            // unique, so the same payee and account can appear in several rows.
            migrationBuilder.CreateIndex(
                name: "IX_DetectedSubscriptions_PayeeName_AccountId",
                table: "DetectedSubscriptions",
                columns: new[] { "PayeeName", "AccountId" });

            // Speeds up selecting the rows that are in one status.
            migrationBuilder.CreateIndex(
                name: "IX_DetectedSubscriptions_Status",
                table: "DetectedSubscriptions",
                column: "Status");
        }
    }
}
