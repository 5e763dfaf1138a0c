/*
 * Adds a required integer Mode column to ChatSessions.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260424155203_AddChatSessionMode")]
    public partial class AddChatSessionMode : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing sessions receive 0 during the upgrade. PostgreSQL adds a non-null column to
            // a table with rows only when a default is supplied.
            migrationBuilder.AddColumn<int>(
                name: "Mode",
                table: "ChatSessions",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }
    }
}
