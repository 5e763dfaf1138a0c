/*
 * Builds the category detail panel and the resources it uses: InitializeComponent runs the eux
 * delegate on the panel when one is set, and otherwise passes euz a new root service provider and
 * the panel. ResourceBuilders creates each converter and type-label TextBlock when asked.
 */
#pragma warning disable CA2256

namespace RenlaRa.Desktop.Views.Categories
{
    using System;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Markup.Xaml.XamlIl.Runtime;
    using RenlaRa.Desktop.Controls;
    using RenlaRa.Desktop.Converters;

    public partial class CategoryDetailPanel : UserControl
    {
        private static void InitializeComponent(CategoryDetailPanel _)
        {
            if (eux != null)
            {
                eux.Invoke(_);
                return;
            }

            euz(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), _);
        }

        private partial class ResourceBuilders
        {
            /// <summary>
            /// Each builder ignores its service provider and returns a new object on every call.
            /// </summary>
            public static object BuildGreaterThanZeroConverter(IServiceProvider _)
            {
                return new GreaterThanZeroConverter();
            }

            public static object BuildColorToBrushConverter(IServiceProvider _)
            {
                return new ColorToBrushConverter();
            }

            public static object BuildFirstCategoryTypeText(IServiceProvider _)
            {
                // A Binding with no path binds to the whole data context, so the text is that
                // object turned into a display name by the shared converter instance.
                return new TextBlock()
                {
                    [!TextBlock.TextProperty] = new Binding()
                    {
                        Converter = CategoryTypeDisplayNameConverter.Instance,
                    },
                };
            }

            /// <summary>
            /// Same setup as the first builder, but each call still yields its own TextBlock.
            /// </summary>
            public static object BuildSecondCategoryTypeText(IServiceProvider _)
            {
                return new TextBlock()
                {
                    [!TextBlock.TextProperty] = new Binding()
                    {
                        Converter = CategoryTypeDisplayNameConverter.Instance,
                    },
                };
            }
        }
    }
}
