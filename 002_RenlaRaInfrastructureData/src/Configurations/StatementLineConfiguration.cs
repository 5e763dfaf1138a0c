/*
 * Stores statement lines with ids the application assigns, a required description and transaction
 * type, and a two-decimal amount kept as a plain decimal instead of a currency pair.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Statements;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps StatementLine to the StatementLines table.
/// </summary>
public class StatementLineConfiguration : IEntityTypeConfiguration<StatementLine>
{
    public void Configure(EntityTypeBuilder<StatementLine> builder)
    {
        builder.ToTable("StatementLines");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(l => l.Description).IsRequired().HasMaxLength(1000);
        builder.Property(l => l.Amount).HasPrecision(18, 2);
        builder.Property(l => l.TransactionType).IsRequired().HasMaxLength(50);

        // Indexed so that a statement's lines load by StatementId.
        builder.HasIndex(l => l.StatementId);
    }
}
