namespace RenlaRa.Application.Common.Models;

/// <summary>
/// One page of a larger result set, with the count of all matches.
/// </summary>
public class PagedResult<T>
{
    public IReadOnlyList<T> Items { get; }
    public int TotalCount { get; }
    public int Page { get; }
    public int PageSize { get; }

    /// <summary>
    /// Sum of the amounts of all matches (not just this page), where the query computes it.
    /// </summary>
    public decimal TotalAmount { get; set; }

    public int TotalPages => PageSize > 0 ? (int)Math.Ceiling(TotalCount / (double)PageSize) : 0;

    public PagedResult(IReadOnlyList<T> items, int totalCount, int page, int pageSize)
    {
        Items = items;
        TotalCount = totalCount;
        Page = page;
        PageSize = pageSize;
    }
}
