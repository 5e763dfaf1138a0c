/*
 * Stores budgets with ids the application assigns, a required name and a three-character currency
 * code. Budgets have a one-to-many link to category lines by BudgetId, and deleting a budget
 * deletes its lines.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Budgeting;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps Budget to the Budgets table; its category lines are a child table deleted with it.
/// </summary>
public class BudgetConfiguration : IEntityTypeConfiguration<Budget>
{
    public void Configure(EntityTypeBuilder<Budget> builder)
    {
        builder.ToTable("Budgets");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(b => b.Name).IsRequired().HasMaxLength(200);
        builder.Property(b => b.Description).HasMaxLength(2000);
        builder.Property(b => b.CurrencyCode).IsRequired().HasMaxLength(3);

        builder.HasMany(b => b.Categories)
            .WithOne()
            .HasForeignKey(c => c.BudgetId)
            .OnDelete(DeleteBehavior.Cascade);
        // Field access lets EF Core fill the categories collection through its backing field
        // rather than through the property.
        builder.Navigation(b => b.Categories).UsePropertyAccessMode(PropertyAccessMode.Field);

        builder.HasIndex(b => b.Year);
    }
}
