#pragma warning disable CA1014 // Mark assemblies with CLSCompliantAttribute
#pragma warning disable CA1062 // Validate arguments of public methods

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations;

/// <inheritdoc />
public partial class AddInvoiceDeliveryCc : Migration
{
}
