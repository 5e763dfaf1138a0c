/*
 * Checks that SetAttachmentList, given three files and index 0, sets the position text to 1/3,
 * raises PropertyChanged for it and raises CanExecuteChanged on the next command, so a bound view
 * refreshes both.
 */
using RenlaRa.Desktop.ViewModels.Attachments;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class AttachmentViewerTests
{
    [Fact]
    public void Opening_the_first_of_three_attachments_refreshes_the_counter_and_enables_next()
    {
        var viewer = new AttachmentViewerViewModel();
        var changed = new List<string?>();
        viewer.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        var nextChanged = false;
        // Both handlers are attached before the call, so only notifications raised by
        // SetAttachmentList count.
        viewer.NavigateNextCommand.CanExecuteChanged += (_, _) => nextChanged = true;

        viewer.SetAttachmentList(
            [new() { FileName = "a.pdf" }, new() { FileName = "b.pdf" }, new() { FileName = "c.pdf" }], 0);

        Assert.Equal("1/3", viewer.CurrentPosition);
        Assert.Contains(nameof(AttachmentViewerViewModel.CurrentPosition), changed);
        Assert.True(nextChanged);
        Assert.True(viewer.NavigateNextCommand.CanExecute(null));
    }
}
