using RenlaRa.Domain.AI;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Keeps a single AI settings row, always looked up by AISettingsId.Default.
/// </summary>
public class AISettingsRepository : IAISettingsRepository
{
    private readonly RenlaRaDbContext _context;
    private readonly IServiceScopeFactory _scopeFactory;

    public AISettingsRepository(RenlaRaDbContext context, IServiceScopeFactory scopeFactory)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _scopeFactory = scopeFactory;
    }

    /// <summary>
    /// Gets the current AI settings, creating default settings if none exist
    /// </summary>
    public async Task<AISettings> GetAsync(CancellationToken cancellationToken = default)
    {
        // Read through a context of its own, made for the company file open now: the shell's AI
        // settings provider is a singleton whose repository was made before any file was open.
        using var scope = _scopeFactory.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<RenlaRaDbContext>();

        // AsNoTracking returns a detached entity, so Update below takes the Find-and-copy path
        // rather than marking it Modified.
        var settings = await context.AISettings
            .AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == AISettingsId.Default, cancellationToken);

        if (settings == null)
        {
            // Create and save default settings if none exist
            settings = AISettings.CreateDefault();
            // The default is added and saved on first read, so GetAsync writes to the database
            // when the row is missing.
            await context.AISettings.AddAsync(settings, cancellationToken);
            await context.SaveChangesAsync(cancellationToken);
        }

        return settings;
    }

    /// <summary>
    /// Updates the AI settings
    /// </summary>
    public void Update(AISettings settings)
    {
        // Update only stages changes. Nothing is saved until the caller calls SaveChanges on the
        // shared context.
        var tracked = _context.Entry(settings);
        
        // If not tracked, attach and update
        if (tracked.State == EntityState.Detached)
        {
            var existing = _context.AISettings.Find(settings.Id);
            if (existing != null)
            {
                // Values are copied onto the tracked instance, because attaching a second instance
                // with the same key would throw.
                _context.Entry(existing).CurrentValues.SetValues(settings);
            }
            else
            {
                _context.AISettings.Add(settings);
            }
        }
        else
        {
            tracked.State = EntityState.Modified;
        }
    }
}
