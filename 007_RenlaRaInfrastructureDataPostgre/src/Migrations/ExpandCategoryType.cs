using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260312213146_ExpandCategoryType")]
    public partial class ExpandCategoryType : Migration
    {
        /// <summary>
        /// Renumbers the three stored kinds 0, 1, 2 to 0, 2, 5 in the wider set; e.g. a row with
        /// Type 1 becomes 101, then 2. Any Type outside 0..2 before this runs ends up 100 higher
        /// and is matched by none of the mappings.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Phase 1: Offset all existing values by 100 to prevent collisions independent of row order
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = \"Type\" + 100;");

            // Phase 2: Map the offset values (100, 101, 102) back to their new target values (0, 2, 5)
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = 0 WHERE \"Type\" = 100;");
            // Mapping from the offset range means a row just set to 2 here cannot be caught again
            // by the later WHERE clauses.
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = 2 WHERE \"Type\" = 101;");
            // After this step no row keeps a value of 100 or more if the table held only 0, 1 and
            // 2.
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = 5 WHERE \"Type\" = 102;");
        }

        /// <summary>
        /// Lossy rollback: many kinds fold into 0, 1 or 2, so running Up again afterwards does not
        /// restore the original kinds; e.g. 5 reverts to 2, which Up then turns into 5 only by
        /// chance.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Phase 1: Offset all existing values by 100 to prevent collisions independent of row order
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = \"Type\" + 100;");

            // Phase 2: Map the offset values back to the original set of values
            // 0 stays 0
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = 0 WHERE \"Type\" = 100;");
            
            // Down migration rollback mapping:
            // 101 reverts to 1
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = 1 WHERE \"Type\" = 101;");
            
            // 102 reverts to 1
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = 1 WHERE \"Type\" = 102;");
            
            // 103 reverts to 0
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = 0 WHERE \"Type\" = 103;");
            
            // 104 reverts to 1
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = 1 WHERE \"Type\" = 104;");
            
            // 105 reverts to 2
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = 2 WHERE \"Type\" = 105;");
            
            // 106 reverts to 1
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = 1 WHERE \"Type\" = 106;");
            
            // 107 reverts to 1
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = 1 WHERE \"Type\" = 107;");
            
            // 108 reverts to 1
            migrationBuilder.Sql("UPDATE \"Categories\" SET \"Type\" = 1 WHERE \"Type\" = 108;");
        }
    }
}
