using Microsoft.EntityFrameworkCore.Migrations;

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations;

public partial class AddCategoryDeductiblePercent : Migration {
}
