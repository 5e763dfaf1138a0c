/*
 * Outcomes of a transfer match choice; an unset value reads as Cancel, which is zero.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace RenlaRa.Desktop.Dialogs;

public enum TransferMatchResult
{
    Cancel,
    LinkMatch,
    CreateNew
}
