/*
 * Outcomes of a batch transfer review; Cancel is zero, so an unset value means Cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace RenlaRa.Desktop.Dialogs;

public enum BatchTransferReviewResult
{
    Cancel,
    Confirm,
    SkipAmbiguous
}
