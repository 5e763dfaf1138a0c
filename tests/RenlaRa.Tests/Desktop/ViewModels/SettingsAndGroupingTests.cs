/*
 * Covers grouping and settings view models without a database. It checks the three-level grouping
 * picker, the connections settings screen and the backup settings screen. Fake is a DispatchProxy
 * that implements any service interface: it keeps values that are set on properties and answers
 * other calls from a supplied function, falling back to defaults by return type. The settings
 * tests use Fake to check that building a screen leaves stored store-order preferences intact, and
 * that backups arriving late are listed once.
 */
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

        // Fills all three levels with distinct fields before each case, so the cases do not depend
        // on one another.
        void PickAll() { picker.GroupLevel1Field = account; picker.GroupLevel2Field = month; picker.GroupLevel3Field = payee; }

        PickAll();
        // Level 1 takes Month from level 2. Only Month remains, so Payee at level 3 is dropped as
        // well.
        picker.GroupLevel1Field = month;
        Assert.Equal(["Month"], picker.GroupLevels.Select(l => l.FieldKey));

        PickAll();
        // Level 1 takes Payee from level 3. Month stays at level 2, giving Payee then Month.
        picker.GroupLevel1Field = payee;
        Assert.Equal(["Payee", "Month"], picker.GroupLevels.Select(l => l.FieldKey));

        PickAll();
        // Level 2 takes Payee from level 3. Account stays at level 1 and level 3 is left empty.
        picker.GroupLevel2Field = payee;
        Assert.Equal(["Account", "Payee"], picker.GroupLevels.Select(l => l.FieldKey));
    }

    [Fact]
    public void Opening_connections_settings_keeps_the_stored_store_order_preferences()
    {
        // Setting properties on the fake stores them, so these values act as preferences that are
        // already saved.
        var settings = Fake<IDesktopSettingsService>.Create();
        settings.AmazonAutoMatchThreshold = 90;
        settings.AmazonDateToleranceDays = 3;
        settings.AmazonExcludeAWS = false;
        settings.AmazonExcludePrime = false;
        settings.AmazonAutoCreateSplits = true;

        var vm = new ConnectionsSettingsViewModel(settings, new ApiKeyEncryptionService(), Fake<IScopedMediator>.Create());

        // The first tuple checks that construction wrote nothing back to the settings. The second
        // checks that the view model took the stored values.
        Assert.Equal((90, 3, false, false, true),
            (settings.AmazonAutoMatchThreshold, settings.AmazonDateToleranceDays, settings.AmazonExcludeAWS,
             settings.AmazonExcludePrime, settings.AmazonAutoCreateSplits));
        Assert.Equal((90, 3, false, false, true),
            (vm.AmazonAutoMatchThreshold, vm.AmazonDateToleranceDays, vm.AmazonExcludeAWS,
             vm.AmazonExcludePrime, vm.AmazonAutoCreateSplits));
    }

    [Fact]
    public async Task Opening_backup_settings_lists_each_recent_backup_once()
    {
        // GetBackupsAsync answers only after 50 ms, so the list arrives after the constructor
        // returns. Any other method gets null and falls back to Fake's defaults.
        var backups = Fake<IBackupService>.Create(method => method switch
        {
            "GetBackupsAsync" => Task.Run<IReadOnlyList<BackupFileInfo>>(async () =>
            {
                await Task.Delay(50);
                return [new BackupFileInfo("Books_20260101.zip", "/backups/Books_20260101.zip", DateTime.Now, 2048)];
            }),
            "GetLatestBackupAsync" => Task.FromResult<BackupFileInfo?>(null),
            "GetDefaultBackupFolder" => "/backups",
            _ => null,
        });

        var vm = new BackupSettingsViewModel(Fake<IDesktopSettingsService>.Create(), backups);
        // Polls up to 100 × 20 ms for LastBackupDate to be set. It then waits 200 ms more, so any
        // second fill of the list can land before the count is checked.
        for (var i = 0; i < 100 && vm.LastBackupDate == null; i++)
            await Task.Delay(20);
        await Task.Delay(200);

        Assert.Single(vm.RecentBackups);
    }

    /// <summary>Stands in for a service: properties keep what is set; other members answer from the given function (strings start empty).</summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        /// <summary>
        /// Property values, keyed by the member name without its get_ or set_ prefix. A fresh fake
        /// starts empty.
        /// </summary>
        private readonly Dictionary<string, object?> _values = [];
        /// <summary>
        /// Answers null until Create replaces it, sending every member to the fallbacks in Invoke.
        /// </summary>
        private Func<string, object?[], object?> _answer = (_, _) => null;

        /// <summary>
        /// This overload's function sees only the member name. A null function answers null to
        /// every call.
        /// </summary>
        public static T Create(Func<string, object?>? answer = null)
            => Create((name, _) => answer?.Invoke(name));

        /// <summary>The function is also given each call's arguments.</summary>
        public static T Create(Func<string, object?[], object?> answer)
        {
            // DispatchProxy's factory builds the proxy. The cast reaches the Fake object so its
            // answer function is set before the proxy is returned.
            var proxy = Create<T, Fake<T>>();
            ((Fake<T>)(object)proxy)._answer = answer;
            return proxy;
        }

        /// <summary>
        /// Resolves each call in order: setters store the value and return, then getters return a
        /// stored value if there is one, then a non-null answer from the function is used, then a
        /// default is chosen by return type. For example, an unset, unanswered string property
        /// gives an empty string, an int gives 0 and a plain Task gives a completed task.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            var name = method!.Name;
            if (name.StartsWith("set_"))
            {
                // name[4..] strips the four-character prefix, so set_X and get_X share key X.
                _values[name[4..]] = args![0];
                return null;
            }
            if (name.StartsWith("get_") && _values.TryGetValue(name[4..], out var stored))
                return stored;
            var type = method.ReturnType;
            if (_answer(name, args ?? []) is { } answered)
                return answered;
            if (type == typeof(Task))
                return Task.CompletedTask;
            if (type == typeof(string))
                return string.Empty;
            // Value types other than void get their zero value. Void, classes and generic tasks
            // get null.
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
