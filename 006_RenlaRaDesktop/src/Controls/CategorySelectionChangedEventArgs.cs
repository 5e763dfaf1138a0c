/*
 * Event data holding a category path and an optional identifier, both fixed at construction and
 * read-only.
 */
using System;

namespace RenlaRa.Desktop.Controls;

public class CategorySelectionChangedEventArgs : EventArgs
{
    public string CategoryPath { get; }
    public Guid? CategoryId { get; }

    public CategorySelectionChangedEventArgs(string categoryPath, Guid? categoryId)
    {
        CategoryPath = categoryPath;
        CategoryId = categoryId;
    }
}
