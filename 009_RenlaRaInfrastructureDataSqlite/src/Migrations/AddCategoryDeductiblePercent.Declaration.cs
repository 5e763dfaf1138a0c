using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <summary>
    /// <inheritdoc />
    /// </summary>
    public partial class AddCategoryDeductiblePercent : Migration
    {
    }
}
