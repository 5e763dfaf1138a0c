/*
 * Supplies the account editor dialog with converter objects and a template for option items, with
 * a new instance on each call. The template stacks a title over a smaller description, bound by
 * name to the item's DisplayName and Description.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Accounts;

namespace RenlaRa.Desktop.Views.Accounts;

public partial class AccountEditorDialog : UserControl
{
    internal static NullableDateTimeToDateTimeOffsetConverter CreateDateTimeOffsetConverter() => new();

    internal static AccountTypeOptionConverter CreateAccountTypeOptionConverter() => new();

    internal static NullableDateTimeToDateTimeConverter CreateDateTimeConverter() => new();

    /// <summary>
    /// Both lambda arguments are ignored, so the bindings resolve against the rendered item as
    /// DataContext and show nothing where it lacks those properties.
    /// </summary>
    internal static IDataTemplate CreateOptionTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var title = new TextBlock { FontSize = 14 };
            title.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
            // A resource observable rather than a one-time lookup lets the brush follow later
            // changes to the resource.
            title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("TextPrimaryBrush"));

            var description = new TextBlock { FontSize = 11 };
            description.Bind(TextBlock.TextProperty, new Binding("Description"));
            description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("TextTertiaryBrush"));

            return new StackPanel
            {
                Spacing = 2,
                Children = { title, description }
            };
        });
}
