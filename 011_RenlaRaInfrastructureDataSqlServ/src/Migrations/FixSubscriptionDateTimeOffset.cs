/*
 * Changes the SQL Server type of the LastDetectionRun column in DetectedSubscriptions from
 * datetimeoffset to datetime2, and Down changes it back.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260228220102_FixSubscriptionDateTimeOffset")]
    public partial class FixSubscriptionDateTimeOffset : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQL Server drops the offset when converting, keeping the local clock time, so 10:00
            // +02:00 is stored as 10:00.
            migrationBuilder.AlterColumn<DateTime>(
                name: "LastDetectionRun",
                table: "DetectedSubscriptions",
                type: "datetime2",
                oldClrType: typeof(DateTimeOffset),
                oldType: "datetimeoffset");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rows get an offset of +00:00, so 10:00 becomes 10:00 +00:00; any offset lost in Up
            // is not recovered.
            migrationBuilder.AlterColumn<DateTimeOffset>(
                name: "LastDetectionRun",
                table: "DetectedSubscriptions",
                type: "datetimeoffset",
                oldClrType: typeof(DateTime),
                oldType: "datetime2");
        }
    }
}
