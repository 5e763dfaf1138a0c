/*
 * Builds two pieces of the guide panel's visual tree in code: a table-of-contents button for one
 * topic, and a section block whose topic list creates each item through Build_3. Every displayed
 * value comes from a binding against the current DataContext, so the returned controls show data
 * only once they sit where a topic or section object is their DataContext. Colors come from
 * dynamic resources, so a theme change updates them without rebuilding the controls.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using RenlaRa.Desktop.ViewModels.Guide;

namespace RenlaRa.Desktop.Views.Guide
{
    public partial class UserGuidePanel : UserControl
    {
        private partial class XamlClosure_95
        {
            /// <summary>
            /// Returns a button that, when clicked, runs the SelectTopicCommand found on the
            /// DataContext of the nearest UserControl ancestor and passes this item's TopicId as
            /// the parameter. The command lookup walks up the tree, so the button must end up
            /// inside a UserControl whose DataContext exposes that command, or the binding finds no
            /// command.
            /// </summary>
            public static object Build_1(IServiceProvider serviceProvider)
            {
                var root = new Button
                {
                    Classes = { "toc-item" },
                    [!Button.CommandProperty] = new Binding("DataContext.SelectTopicCommand")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                        {
                            AncestorType = typeof(UserControl)
                        }
                    },
                    [!Button.CommandParameterProperty] = new Binding("TopicId"),
                    Content = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 10,
                        Children =
                        {
                            new SymbolIcon
                            {
                                // The icon's symbol is read from the item's IconKind value.
                                [!SymbolIcon.SymbolProperty] = new Binding("IconKind"),
                                FontSize = 18,
                                [!FAIconElement.ForegroundProperty] = new DynamicResourceExtension("AccentPrimaryBrush")
                            },
                            new StackPanel
                            {
                                Spacing = 2,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        // Title and Description stack vertically beside the icon,
                                        // and Description is cut off with an ellipsis past 280
                                        // pixels.
                                        [!TextBlock.TextProperty] = new Binding("Title"),
                                        FontWeight = FontWeight.Medium,
                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush")
                                    },
                                    new TextBlock
                                    {
                                        [!TextBlock.TextProperty] = new Binding("Description"),
                                        FontSize = 11,
                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush"),
                                        TextTrimming = TextTrimming.CharacterEllipsis,
                                        MaxWidth = 280
                                    }
                                }
                            }
                        }
                    }
                };
                return root;
            }

            /// <summary>
            /// Returns a header over the list of TopLevelTopics. The template lambda ignores its
            /// topic and name-scope arguments and passes the captured serviceProvider to Build_3
            /// for each item; the ItemsControl then gives each built control its topic as
            /// DataContext.
            /// </summary>
            public static object Build_2(IServiceProvider serviceProvider)
            {
                var root = new StackPanel
                {
                    Children =
                    {
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("SectionTitle"),
                            Classes = { "section-header" }
                        },
                        new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("TopLevelTopics"),
                            ItemTemplate = new FuncDataTemplate<GuideTopicViewModel>(
                                (topic, nameScope) => (Control)Build_3(serviceProvider))
                        }
                    }
                };
                return root;
            }
        }
    }
}
