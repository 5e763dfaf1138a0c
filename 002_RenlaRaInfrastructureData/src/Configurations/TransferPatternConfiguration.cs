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

        // The queries order by ConfirmationCount, so it is the mapped property on the Count column.
        builder.Ignore(p => p.Count);
        builder.Property(p => p.ConfirmationCount).HasColumnName("Count");

        builder.HasIndex(p => new { p.OutgoingAccountId, p.IncomingAccountId, p.NormalizedPayeePattern });
    }
}
