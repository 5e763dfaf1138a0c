/*
 * Moves the Categories Type column between two numbering schemes with raw SQL. Up spreads old
 * values 0, 1 and 2 to 0, 2 and 5, and Down folds values 0 through 8 back onto 0, 1 and 2. Each
 * direction first adds 100 to every row, so no remap statement can catch a row another statement
 * already moved.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260312213112_ExpandCategoryType")]
    public partial class ExpandCategoryType : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // 全レコードを一旦100シフト（衝突回避）
            migrationBuilder.Sql("UPDATE Categories SET Type = Type + 100;");

            // For example, old Type 1 becomes 101 and then 2. Without the shift, mapping 1 to 2
            // would let the next statement, which maps 2 to 5, move those rows again.
            migrationBuilder.Sql("UPDATE Categories SET Type = 0 WHERE Type = 100;");
            migrationBuilder.Sql("UPDATE Categories SET Type = 2 WHERE Type = 101;");
            migrationBuilder.Sql("UPDATE Categories SET Type = 5 WHERE Type = 102;");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // 全レコードを一旦100シフト
            migrationBuilder.Sql("UPDATE Categories SET Type = Type + 100;");

            // Several new codes collapse into one old code, so running Down and then Up does not
            // restore every original value.
            migrationBuilder.Sql("UPDATE Categories SET Type = 0 WHERE Type = 100;");
            migrationBuilder.Sql("UPDATE Categories SET Type = 1 WHERE Type = 101;");
            migrationBuilder.Sql("UPDATE Categories SET Type = 1 WHERE Type = 102;");
            migrationBuilder.Sql("UPDATE Categories SET Type = 0 WHERE Type = 103;");
            migrationBuilder.Sql("UPDATE Categories SET Type = 1 WHERE Type = 104;");
            migrationBuilder.Sql("UPDATE Categories SET Type = 2 WHERE Type = 105;");
            migrationBuilder.Sql("UPDATE Categories SET Type = 1 WHERE Type = 106;");
            migrationBuilder.Sql("UPDATE Categories SET Type = 1 WHERE Type = 107;");
            migrationBuilder.Sql("UPDATE Categories SET Type = 1 WHERE Type = 108;");
        }
    }
}
