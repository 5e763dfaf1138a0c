using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using RenlaRa.Application.Database.Migration;
using RenlaRa.Desktop.Localization;
using RenlaRa.Infrastructure.Data;
using RenlaRa.Infrastructure.Data.Sqlite;

namespace RenlaRa.Desktop.Views.Migration;

public partial class MigrateDatabaseDialog : Window
{
}
