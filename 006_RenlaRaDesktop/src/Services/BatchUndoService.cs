/*
 * Keeps a bounded, thread-safe, last-in-first-out history of batch undo entries, each holding a
 * description, a transaction count and a Guid-to-Guid snapshot. Push drops the oldest entry once
 * ten are held, and Pop and PeekLast return the newest entry or null when the stack is empty.
 */
namespace RenlaRa.Desktop.Services;

public class BatchUndoEntry
{
    public required string Description { get; init; }
    public int TransactionCount { get; init; }
    public required Dictionary<Guid, Guid> Snapshot { get; init; }
    public DateTime Timestamp { get; init; } = DateTime.Now;
}

public class BatchUndoService
{
    private readonly Stack<BatchUndoEntry> _undoStack = new();
    private readonly object _lock = new();
    private const int MaxEntries = 10;

    public bool CanUndo
    {
        get { lock (_lock) return _undoStack.Count > 0; }
    }

    public int UndoCount
    {
        get { lock (_lock) return _undoStack.Count; }
    }

    public void Push(BatchUndoEntry entry)
    {
        lock (_lock)
        {
            if (_undoStack.Count >= MaxEntries)
            {
                var items = _undoStack.ToArray();
                _undoStack.Clear();
                // ToArray lists newest first, so the oldest entry is the last item; pushing back
                // from the second-to-last down to index 0 keeps the order and drops only the
                // oldest. With 10 held, indices 8 to 0 go back (9 entries), and the new entry
                // makes 10 again.
                for (var i = items.Length - 2; i >= 0; i--)
                    _undoStack.Push(items[i]);
            }

            _undoStack.Push(entry);
        }
    }

    public BatchUndoEntry? Pop()
    {
        lock (_lock)
        {
            return _undoStack.Count > 0 ? _undoStack.Pop() : null;
        }
    }

    public BatchUndoEntry? PeekLast()
    {
        lock (_lock)
        {
            return _undoStack.Count > 0 ? _undoStack.Peek() : null;
        }
    }

    public void Clear()
    {
        lock (_lock)
        {
            _undoStack.Clear();
        }
    }
}
