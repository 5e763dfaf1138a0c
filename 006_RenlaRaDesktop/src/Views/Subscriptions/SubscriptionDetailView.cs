/*
 * Code-behind for a user control whose layout comes entirely from its paired XAML; the constructor
 * only loads that markup.
 */
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Subscriptions;

namespace RenlaRa.Desktop.Views.Subscriptions
{
    public partial class SubscriptionDetailView : UserControl
    {
        public SubscriptionDetailView()
        {
            // Builds the control tree from the XAML, so any code touching child controls must run
            // after this call.
            InitializeComponent();
        }
    }
}
