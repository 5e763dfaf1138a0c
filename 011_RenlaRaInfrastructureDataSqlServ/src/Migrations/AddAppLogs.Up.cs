/*
 * Migration step that creates the AppLogs table, with one row per log entry. Only Id, Timestamp,
 * Level and Message are required, and every other column may be NULL.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    public partial class AddAppLogs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Timestamp is datetimeoffset, so each entry keeps its offset along with the time.
            // Level is capped at 20 characters. Message, MessageTemplate, Exception and Properties
            // are unbounded nvarchar(max).
            migrationBuilder.CreateTable(
                name: "AppLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Timestamp = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    Level = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    Message = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    MessageTemplate = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Exception = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SourceContext = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    MachineName = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    UserName = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    AppVersion = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    ProcessId = table.Column<int>(type: "int", nullable: true),
                    Properties = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // No database default is set for Id, so each inserted row must carry its own
                    // Guid.
                    table.PrimaryKey("PK_AppLogs", x => x.Id);
                });

            // Non-unique index that serves lookups of entries written from one machine.
            migrationBuilder.CreateIndex(
                name: "IX_AppLogs_MachineName",
                table: "AppLogs",
                column: "MachineName");

            // Non-unique index on Timestamp that serves time-range filters and ordering by time.
            migrationBuilder.CreateIndex(
                name: "IX_AppLogs_Timestamp",
                table: "AppLogs",
                column: "Timestamp");
        }
    }
}
