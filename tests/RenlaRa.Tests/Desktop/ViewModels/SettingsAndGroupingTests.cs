using System.Reflection;
using RenlaRa.Application.Export.Models;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Export;
using RenlaRa.Desktop.ViewModels.Settings;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class SettingsAndGroupingTests
{
    [Fact]
    public void A_field_picked_at_one_grouping_level_leaves_the_other_levels()
    {
        var account = new ExportFieldDefinition("Account", "Account", default, true);
        var month = new ExportFieldDefinition("Month", "Month", default, true);
        var payee = new ExportFieldDefinition("Payee", "Payee", default, true);
        var picker = new GroupingFieldPickerViewModel([account, month, payee]);

        void PickAll() { picker.GroupLevel1Field = account; picker.GroupLevel2Field = month; picker.GroupLevel3Field = payee; }

        PickAll();
        picker.GroupLevel1Field = month;
        Assert.Equal(["Month"], picker.GroupLevels.Select(l => l.FieldKey));

        PickAll();
        picker.GroupLevel1Field = payee;
        Assert.Equal(["Payee", "Month"], picker.GroupLevels.Select(l => l.FieldKey));

        PickAll();
        picker.GroupLevel2Field = payee;
        Assert.Equal(["Account", "Payee"], picker.GroupLevels.Select(l => l.FieldKey));
    }
}
