/*
 * Declares an internal partial EF Core migration model snapshot for the PostgreSQL migrations
 * namespace, with one empty public constructor.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using RenlaRa.Infrastructure.Data;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    internal partial class RenlaRaDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Parameterless and empty, so construction does nothing beyond the ModelSnapshot base
        /// constructor.
        /// </summary>
        public RenlaRaDbContextModelSnapshot()
        {
        }
    }
}
