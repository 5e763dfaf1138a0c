#pragma warning disable CA1861
#pragma warning disable 1591

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

public partial class AddInstanceSettings : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(name: "InstanceSecretMeta");

        migrationBuilder.DropTable(name: "InstanceSettings");
    }
}
