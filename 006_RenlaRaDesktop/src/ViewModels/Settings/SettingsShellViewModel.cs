using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Desktop.ViewModels.Import.Templates;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// The Settings screen: a grouped list of sections on the left and the chosen section's page on
/// the right. Each page's view model is made from the container the first time its section is
/// opened and kept while the screen lives.
/// </summary>
public partial class SettingsShellViewModel : ViewModelBase, INavigationAware
{
    private readonly IServiceProvider _serviceProvider;
    private readonly Dictionary<Type, object> _sectionContent = new();

    public ObservableCollection<SettingsSectionGroup> Sections { get; } = [];

    [ObservableProperty]
    private SettingsSectionItem? _selectedSection;

    [ObservableProperty]
    private object? _selectedSectionContent;

    /// <summary>
    /// A dialog a page shows over the whole Settings screen; null when none is open.
    /// </summary>
    [ObservableProperty]
    private object? _activeDialog;

    public SettingsShellViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;

        Sections.Add(new SettingsSectionGroup("GENERAL",
        [
            new("General", "General", Symbol.Settings, typeof(GeneralSettingsViewModel)),
            new("Company", "Company", Symbol.Building, typeof(CompanyInfoSettingsViewModel)),
            new("Features", "Features", Symbol.Apps, typeof(FeaturesSettingsViewModel)),
            new("Appearance", "Appearance", Symbol.PaintBrush, typeof(AppearanceSettingsViewModel)),
            new("Shortcuts", "Keyboard Shortcuts", Symbol.Keyboard, typeof(ShortcutsViewModel)),
        ]));
        Sections.Add(new SettingsSectionGroup("CONNECTIONS",
        [
            new("Connections", "Connections", Symbol.PlugConnected, typeof(ConnectionsSettingsViewModel)),
            new("BankConnections", "Bank Connections", Symbol.BuildingBank, typeof(BankConnectionsViewModel)),
            new("BrokerSync", "Broker Sync", Symbol.ArrowSync, typeof(BrokerSyncSettingsViewModel)),
            new("MarketData", "Market Data", Symbol.ChartMultiple, typeof(MarketDataSettingsViewModel)),
            new("Email", "Email", Symbol.Mail, typeof(EmailSettingsViewModel)),
            new("AI", "AI Models", Symbol.Sparkle, typeof(AISettingsViewModel)),
        ]));
        Sections.Add(new SettingsSectionGroup("DATA",
        [
            new("Backup", "Backup", Symbol.Save, typeof(BackupSettingsViewModel)),
            new("ImportTemplates", "Import Templates", Symbol.DocumentTable, typeof(TemplateListViewModel)),
            new("Logs", "Logs", Symbol.DocumentText, typeof(LogViewerViewModel)),
        ]));
        Sections.Add(new SettingsSectionGroup("ACCOUNT",
        [
            new("License", "License", Symbol.Key, typeof(LicenseSettingsViewModel)),
            new("Privacy", "Privacy", Symbol.Shield, typeof(PrivacySettingsViewModel)),
            new("About", "About", Symbol.Info, typeof(AboutViewModel)),
        ]));
    }

    [RelayCommand]
    private void SelectSection(SettingsSectionItem? section)
    {
        if (section == null)
            return;

        ClearError();
        try
        {
            if (!_sectionContent.TryGetValue(section.ViewModelType, out var content))
            {
                // The page view models take their services from the container; the ones App does
                // not register are built the same way from their constructors.
                content = ActivatorUtilities.GetServiceOrCreateInstance(_serviceProvider, section.ViewModelType);
                _sectionContent[section.ViewModelType] = content;
            }

            SelectedSection = section;
            SelectedSectionContent = content;
        }
        catch (Exception ex)
        {
            SetError($"Could not open {section.Title}: {ex.Message}");
        }
    }

    /// <summary>
    /// The parameter names a section by key, optionally followed by ":" and a page tab, e.g.
    /// "Connections:SimpleFIN". Without one the first section opens.
    /// </summary>
    public void OnNavigatedTo(object? parameter)
    {
        var target = parameter as string;
        var parts = string.IsNullOrWhiteSpace(target) ? [] : target.Split(':', 2);
        var section = parts.Length > 0
            ? Sections.SelectMany(g => g.Sections).FirstOrDefault(s => string.Equals(s.Key, parts[0], StringComparison.OrdinalIgnoreCase))
            : null;

        if (section == null && SelectedSection != null)
            return;

        SelectSection(section ?? Sections[0].Sections[0]);

        if (parts.Length > 1 && SelectedSectionContent is ConnectionsSettingsViewModel connections)
        {
            var tab = connections.ProviderTabs.FirstOrDefault(t =>
                string.Equals(t.Id, parts[1], StringComparison.OrdinalIgnoreCase) && t.IsVisible);
            if (tab != null)
                connections.SelectTabCommand.Execute(tab);
        }
    }

    public void OnNavigatedFrom()
    {
    }
}

/// <summary>
/// A heading in the Settings list and the sections under it.
/// </summary>
public record SettingsSectionGroup(string Title, IReadOnlyList<SettingsSectionItem> Sections);

/// <summary>
/// One entry in the Settings list: the key navigation parameters name it by, its title and icon,
/// and the view model of its page.
/// </summary>
public record SettingsSectionItem(string Key, string Title, Symbol Symbol, Type ViewModelType);
