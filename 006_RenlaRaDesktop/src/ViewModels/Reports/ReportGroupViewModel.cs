/*
 * One gallery section: a group label and its cards, filled by the gallery when it groups cards by
 * GroupName.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class ReportGroupViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _groupName = string.Empty;

    [ObservableProperty]
    private ObservableCollection<ReportCardViewModel> _reports = new();
}
