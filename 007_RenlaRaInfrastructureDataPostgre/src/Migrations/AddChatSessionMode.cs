/*
 * Adds a required Mode text column to the ledger.ChatSessions table through an Entity Framework
 * Core migration, and Down removes it again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data.PostgreSql;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260424155203_AddChatSessionMode")]
    /// <inheritdoc />
    public partial class AddChatSessionMode : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get "PublicGlobal" so the NOT NULL rule holds for them.
            migrationBuilder.AddColumn<string>(
                name: "Mode",
                schema: "ledger",
                table: "ChatSessions",
                type: "text",
                maxLength: 30,
                nullable: false,
                defaultValue: "PublicGlobal");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards stored modes, so running Up again resets every row to
            // "PublicGlobal".
            migrationBuilder.DropColumn(
                name: "Mode",
                schema: "ledger",
                table: "ChatSessions");
        }
    }
}
