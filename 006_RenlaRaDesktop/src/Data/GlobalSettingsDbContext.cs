using Microsoft.EntityFrameworkCore;

namespace RenlaRa.Desktop.Data;

/// <summary>
/// Desktop-local database context for storing global/installation-level settings.
/// </summary>
public class GlobalSettingsDbContext : DbContext
{
    private readonly string _dbPath;

    /// <summary>
    /// Creates a new instance with the specified database file path.
    /// </summary>
    public GlobalSettingsDbContext(string dbPath)
    {
        _dbPath = dbPath;
    }

    /// <summary>
    /// Creates a new instance from options (configured externally).
    /// </summary>
    public GlobalSettingsDbContext(DbContextOptions<GlobalSettingsDbContext> options)
        : base(options)
    {
        // Empty path makes OnConfiguring skip its own setup and rely on the supplied options.
        _dbPath = string.Empty;
    }

    /// <summary>
    /// Global settings entries.
    /// </summary>
    public DbSet<AppSetting> AppSettings => Set<AppSetting>();

    /// <inheritdoc />
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Options passed in take precedence; with neither options nor a path the context is left
        // unconfigured.
        if (!optionsBuilder.IsConfigured && !string.IsNullOrEmpty(_dbPath))
        {
            optionsBuilder.UseSqlite($"Data Source={_dbPath}");
        }
    }

    /// <inheritdoc />
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Called first so the per-entity configuration below is applied on top of the base model.
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<AppSetting>(entity =>
        {
            entity.ToTable("AppSettings");
            entity.HasKey(e => e.Id);

            entity.Property(e => e.Category)
                .IsRequired()
                .HasMaxLength(100);

            entity.Property(e => e.Key)
                .IsRequired()
                .HasMaxLength(200);

            entity.Property(e => e.Value)
                .HasMaxLength(10000);

            entity.Property(e => e.ValueType)
                .IsRequired()
                .HasMaxLength(50);

            // Unique constraint on Category + Key combination
            entity.HasIndex(e => new { e.Category, e.Key })
                .IsUnique();

            // Index for category-based lookups
            entity.HasIndex(e => e.Category);
        });
    }
}
