/*
 * Stores statements with ids the application assigns and a required file name, content type and
 * storage path. The ending balance is a required column pair and the beginning balance an optional
 * one. Statements have one-to-many lines that are deleted with them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Statements;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps Statement to the Statements table; its parsed lines are a child table deleted with it.
/// </summary>
public class StatementConfiguration : IEntityTypeConfiguration<Statement>
{
    public void Configure(EntityTypeBuilder<Statement> builder)
    {
        builder.ToTable("Statements");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(s => s.FileName).IsRequired().HasMaxLength(500);
        builder.Property(s => s.ContentType).IsRequired().HasMaxLength(255);
        builder.Property(s => s.ContentHash).HasMaxLength(64);
        builder.Property(s => s.StoragePath).IsRequired().HasMaxLength(1000);
        builder.Property(s => s.SourceUrl).HasMaxLength(2000);
        builder.HasMoney(s => s.EndingBalance, "EndingBalance");
        // BeginningBalance and BeginningBalanceCurrency are nullable, while the ending pair is
        // required.
        builder.HasOptionalMoney(s => s.BeginningBalance, "BeginningBalance");

        builder.HasMany(s => s.Lines)
            .WithOne()
            .HasForeignKey(l => l.StatementId)
            .OnDelete(DeleteBehavior.Cascade);
        // Lines are filled through the backing field.
        builder.Navigation(s => s.Lines).UsePropertyAccessMode(PropertyAccessMode.Field);

        // The composite index supports finding an account's statements by period end.
        builder.HasIndex(s => new { s.AccountId, s.PeriodEnd });
    }
}
