/*
 * Entity Framework Core migration for RenlaRaDbContext that changes the ChatSessions table; EF
 * Core orders it among other migrations by its attribute id, and Down undoes Up.
 */
namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    /// <summary>
    /// Adds Mode column to ChatSessions with DEFAULT 0 for existing rows.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(RenlaRaDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20260424155143_AddChatSessionMode")]
    public partial class AddChatSessionMode : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // A non-nullable int needs a default so rows already in the table receive a value,
            // since SQL Server rejects adding NOT NULL columns to populated tables otherwise.
            migrationBuilder.AddColumn<int>(
                name: "Mode",
                table: "ChatSessions",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards stored Mode values; reapplying Up brings them back as
            // 0.
            migrationBuilder.DropColumn(
                name: "Mode",
                table: "ChatSessions");
        }
    }
}
