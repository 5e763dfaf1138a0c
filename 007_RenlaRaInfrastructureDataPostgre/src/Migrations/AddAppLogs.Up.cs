/*
 * Creates the AppLogs table for log entries and adds two single-column indexes to it. Only Id,
 * Timestamp, Level and Message are required. Every other column is nullable, so an entry can be
 * stored with just those four values.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260713195623_AddAppLogs")]
    public partial class AddAppLogs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is a uuid with no database default, so each insert must supply it. Timestamp is
            // timestamp with time zone, which PostgreSQL stores as UTC. Level is capped at 20
            // characters. Message, template, exception and properties are unbounded text.
            migrationBuilder.CreateTable(
                name: "AppLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Timestamp = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    Level = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Message = table.Column<string>(type: "text", nullable: false),
                    MessageTemplate = table.Column<string>(type: "text", nullable: true),
                    Exception = table.Column<string>(type: "text", nullable: true),
                    SourceContext = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    MachineName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    UserName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    AppVersion = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    ProcessId = table.Column<int>(type: "integer", nullable: true),
                    Properties = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // The primary key is Id alone, and nothing here makes any other column unique.
                    table.PrimaryKey("PK_AppLogs", x => x.Id);
                });

            // Lets queries that filter entries by machine name avoid a full table scan.
            migrationBuilder.CreateIndex(
                name: "IX_AppLogs_MachineName",
                table: "AppLogs",
                column: "MachineName");

            // Supports ordering entries by time or selecting a time range.
            migrationBuilder.CreateIndex(
                name: "IX_AppLogs_Timestamp",
                table: "AppLogs",
                column: "Timestamp");
        }
    }
}
