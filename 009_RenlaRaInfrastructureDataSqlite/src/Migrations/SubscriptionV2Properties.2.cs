/*
 * Adds two columns to the SQLite schema when this migration is applied, and removes them again
 * when it is rolled back. The migration id orders this migration among the others for the context
 * it is bound to.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <summary>
    /// Adds merchant_profiles.Country (TEXT NULL) and
    /// subscription_plans.IntroOfferCount (INTEGER NOT NULL DEFAULT 0).
    /// </summary>
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260301003659_SubscriptionV2Properties")]
    public partial class SubscriptionV2Properties : Migration
    {
        /// <summary>
        /// Existing subscription_plans rows get IntroOfferCount 0 from the default, which the NOT
        /// NULL column needs. Existing merchant_profiles rows get a null Country.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ── merchant_profiles.Country (nullable — no data loss) ──────────
            migrationBuilder.AddColumn<string>(
                name: "Country",
                table: "merchant_profiles",
                type: "TEXT",
                nullable: true);

            // ── subscription_plans.IntroOfferCount (default 0) ──
            migrationBuilder.AddColumn<int>(
                name: "IntroOfferCount",
                table: "subscription_plans",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);
        }

        /// <summary>
        /// Rolling back discards any Country and IntroOfferCount values stored after the upgrade.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Country",
                table: "merchant_profiles");

            migrationBuilder.DropColumn(
                name: "IntroOfferCount",
                table: "subscription_plans");
        }
    }
}
