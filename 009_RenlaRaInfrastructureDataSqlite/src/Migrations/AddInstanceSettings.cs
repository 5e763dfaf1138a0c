/*
 * Undoes this EF Core migration on rollback by dropping two tables, InstanceSecretMeta first and
 * then InstanceSettings, which removes their stored rows too.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations;

public partial class AddInstanceSettings : Microsoft.EntityFrameworkCore.Migrations.Migration
{
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "InstanceSecretMeta");

        migrationBuilder.DropTable(
            name: "InstanceSettings");
    }
}
