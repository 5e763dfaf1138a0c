/*
 * Registers an Entity Framework Core migration for RenlaRaDbContext under its timestamped
 * identifier, using class attributes and an empty constructor.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20261021154330_AddInstallmentBilling")]
    public partial class AddInstallmentBilling : Migration
    {
        /// <summary>
        /// The constructor sets nothing up, so all wiring comes from the attributes above.
        /// </summary>
        public AddInstallmentBilling()
        {
        }
    }
}
