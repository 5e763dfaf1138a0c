using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps TransferPattern to the TransferPatterns table.
/// </summary>
public class TransferPatternConfiguration : IEntityTypeConfiguration<TransferPattern>
{
    public void Configure(EntityTypeBuilder<TransferPattern> builder)
    {
        builder.ToTable("TransferPatterns");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(p => p.NormalizedPayeePattern).IsRequired().HasMaxLength(500);

        builder.HasIndex(p => new { p.OutgoingAccountId, p.IncomingAccountId, p.NormalizedPayeePattern });
    }
}
