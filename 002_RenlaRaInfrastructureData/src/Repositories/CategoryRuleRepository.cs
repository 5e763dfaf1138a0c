/*
 * Reads category rules from the Entity Framework context passed to the constructor, and stages
 * changes to them in that context. The list queries filter the CategoryRules set and return the
 * highest Priority first. Add, update and delete only change what the shared context tracks.
 * Nothing reaches the database until that context saves, so several calls can be committed
 * together.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories
{
    /// <summary>
    /// Entity Framework implementation of ICategoryRuleRepository
    /// </summary>
    public class CategoryRuleRepository : ICategoryRuleRepository
    {
        private readonly RenlaRaDbContext _context;

        public CategoryRuleRepository(RenlaRaDbContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Returns null when no rule has this id.
        /// </summary>
        public async Task<CategoryRule?> GetByIdAsync(CategoryRuleId id, CancellationToken ct = default)
        {
            return await _context.CategoryRules
                .FirstOrDefaultAsync(r => r.Id == id, ct);
        }

        public async Task<IEnumerable<CategoryRule>> GetAllAsync(CancellationToken ct = default)
        {
            return await _context.CategoryRules
                .OrderByDescending(r => r.Priority)
                .ToListAsync(ct);
        }

        public async Task AddAsync(CategoryRule entity, CancellationToken ct = default)
        {
            await _context.CategoryRules.AddAsync(entity, ct);
        }

        /// <summary>
        /// Update attaches the entity and marks it as modified, so every column is written when the
        /// context saves. The work is synchronous, so a completed task is returned and ct is never
        /// checked.
        /// </summary>
        public Task UpdateAsync(CategoryRule entity, CancellationToken ct = default)
        {
            _context.CategoryRules.Update(entity);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removal is only staged here; the row is deleted when the context saves.
        /// </summary>
        public Task DeleteAsync(CategoryRule entity, CancellationToken ct = default)
        {
            _context.CategoryRules.Remove(entity);
            return Task.CompletedTask;
        }

        public async Task<bool> ExistsAsync(CategoryRuleId id, CancellationToken ct = default)
        {
            return await _context.CategoryRules.AnyAsync(r => r.Id == id, ct);
        }

        public async Task<IReadOnlyList<CategoryRule>> GetEnabledRulesAsync(CancellationToken ct = default)
        {
            return await _context.CategoryRules
                .Where(r => r.IsEnabled)
                .OrderByDescending(r => r.Priority)
                .ToListAsync(ct);
        }

        /// <summary>
        /// Name breaks ties, so rules with equal Priority come back in a stable, alphabetical
        /// order.
        /// </summary>
        public async Task<IReadOnlyList<CategoryRule>> GetAllOrderedByPriorityAsync(CancellationToken ct = default)
        {
            return await _context.CategoryRules
                .OrderByDescending(r => r.Priority)
                .ThenBy(r => r.Name)
                .ToListAsync(ct);
        }

        public async Task<IReadOnlyList<CategoryRule>> GetByTypeAsync(CategoryRuleType ruleType, CancellationToken ct = default)
        {
            return await _context.CategoryRules
                .Where(r => r.RuleType == ruleType)
                .OrderByDescending(r => r.Priority)
                .ToListAsync(ct);
        }

        public async Task<IReadOnlyList<CategoryRule>> GetByCategoryAsync(CategoryId categoryId, CancellationToken ct = default)
        {
            return await _context.CategoryRules
                .Where(r => r.CategoryId == categoryId)
                .OrderByDescending(r => r.Priority)
                .ToListAsync(ct);
        }

        /// <summary>
        /// Passing excludeRuleId leaves that rule out of the match. Example: rule A named "Rent" is
        /// checked with A's own id, gives false, and so A can keep its name.
        /// </summary>
        public async Task<bool> ExistsWithNameAsync(string name, CategoryRuleId? excludeRuleId = null, CancellationToken ct = default)
        {
            var query = _context.CategoryRules.Where(r => r.Name == name);
            
            if (excludeRuleId is not null)
            {
                query = query.Where(r => r.Id != excludeRuleId);
            }

            return await query.AnyAsync(ct);
        }

        public async Task<int> GetMaxPriorityAsync(CancellationToken ct = default)
        {
            // MaxAsync over an empty set of non-nullable ints throws, so AnyAsync guards it.
            // Priorities 3 and 7 give 7, and an empty table gives 0.
            return await _context.CategoryRules.AnyAsync(ct)
                ? await _context.CategoryRules.MaxAsync(r => r.Priority, ct)
                : 0;
        }
    }
}
