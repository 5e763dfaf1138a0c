using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations;

[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260603185913_AddInstanceSettings")]
public partial class AddInstanceSettings : Migration;
