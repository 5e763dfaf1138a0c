/*
 * Outcomes of a duplicate prompt; Cancel is zero, so default(DuplicateDecision) is Cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.Dialogs;

public enum DuplicateDecision
{
    Cancel,
    ExcludeAsDuplicate,
    AcceptAnyway
}
