/*
 * Declares an Entity Framework Core migration class whose declaration here adds only an empty
 * public constructor.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    public partial class AddPropertyValuations : Migration
    {
        /// <summary>
        /// Runs nothing beyond the base Migration constructor.
        /// </summary>
        public AddPropertyValuations()
        {
        }
    }
}
