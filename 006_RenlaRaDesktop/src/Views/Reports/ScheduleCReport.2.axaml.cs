/*
 * Builds the pieces of the Schedule C report view as static factory methods, each taking an
 * IServiceProvider and returning a new control. The subtitle, summary and row factories create
 * TextBlocks or Borders whose text binds by property name to the current data context. Build_5 is
 * the only method that uses the provider: it resolves a brush converter through
 * FindStaticResource, which in turn relies on GetRoot.
 */
#pragma warning disable 1721
#pragma warning disable 8618
#pragma warning disable 8669
#pragma warning disable 8300

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace RenlaRa.Desktop.Views.Reports {
	public partial class ScheduleCReport : UserControl {
		private partial class XamlClosure_212 {
			/// <summary>
			/// Returns a TextBlock whose text follows the Subtitle property of the data context.
			/// </summary>
			public static object Build_1(IServiceProvider services) {
				var subtitle = new TextBlock();
				subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
				return subtitle;
			}

			/// <summary>
			/// Joins fixed text and bound runs into one line, with an extra " " inline added after
			/// every run but the last. With ShowAll "A", EntityName "B" and Footer "F", the shown
			/// text is " -  A  in ' B ' -  F".
			/// </summary>
			public static object Build_2(IServiceProvider services) {
				var summary = new TextBlock();
				summary.FontSize = 12D;
				summary.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));

				var separator = new Run();
				separator.Text = " - ";
				summary.Inlines.Add(separator);
				summary.Inlines.Add(" ");

				var showAll = new Run();
				showAll.Bind(Run.TextProperty, new Binding("ShowAll"));
				summary.Inlines.Add(showAll);
				summary.Inlines.Add(" ");

				var inText = new Run();
				inText.Text = " in '";
				summary.Inlines.Add(inText);
				summary.Inlines.Add(" ");

				var entityName = new Run();
				entityName.Bind(Run.TextProperty, new Binding("EntityName"));
				summary.Inlines.Add(entityName);
				summary.Inlines.Add(" ");

				var closing = new Run();
				closing.Text = "' - ";
				summary.Inlines.Add(closing);
				summary.Inlines.Add(" ");

				var footer = new Run();
				footer.Bind(Run.TextProperty, new Binding("Footer"));
				summary.Inlines.Add(footer);

				return summary;
			}

			/// <summary>
			/// Each call returns a new line item control, so no instance is shared between places
			/// that use this factory.
			/// </summary>
			public static object Build_3(IServiceProvider services) {
				return new global::RenlaRa.Desktop.Views.Reports.Components.ScheduleCLineItemControl();
			}

			/// <summary>
			/// Same result as Build_3: a fresh ScheduleCLineItemControl per call.
			/// </summary>
			public static object Build_4(IServiceProvider services) {
				return new global::RenlaRa.Desktop.Views.Reports.Components.ScheduleCLineItemControl();
			}

			public static object Build_5(IServiceProvider services) {
				var border = new Border();
				border.Classes.Add("report-line-item");
				border.Padding = new Thickness(12D, 6D, 12D, 6D);

				// The star column takes the remaining width for the line text, and the amount sits
				// in the fixed 150 pixel column.
				var grid = new Grid();
				border.Child = grid;
				grid.ColumnDefinitions = new ColumnDefinitions {
					new ColumnDefinition(1D, GridUnitType.Star),
					new ColumnDefinition(150D, GridUnitType.Pixel)
				};

				var lineText = new TextBlock();
				grid.Children.Add(lineText);
				lineText.Bind(TextBlock.TextProperty, new Binding("LineText"));
				lineText.FontSize = 13D;
				lineText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

				var amount = new TextBlock();
				grid.Children.Add(amount);
				Grid.SetColumn(amount, 1);
				// The "C" format renders Amount as currency in the current culture.
				amount.Bind(TextBlock.TextProperty, new Binding("Amount") {
					StringFormat = "C"
				});
				amount.Classes.Add("report-amount");
				// The brush comes from running Amount through the converter resolved by key. If no
				// resource is found, the binding is built with no converter.
				amount.Bind(TextBlock.ForegroundProperty, new Binding("Amount") {
					Converter = FindStaticResource(services, "AmountToBrushConverter") as IValueConverter
				});

				return border;
			}

			/// <summary>
			/// Returns null when services is null, when no root provider is registered, or when the
			/// root is not a ScheduleCReport.
			/// </summary>
			private static ScheduleCReport GetRoot(IServiceProvider services) {
				if (services == null) {
					return null;
				}
				var provider = services.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider;
				return provider != null ? provider.RootObject as ScheduleCReport : null;
			}

			/// <summary>
			/// Searches the report's own resources first, then the application's, and returns null
			/// when neither has the key.
			/// </summary>
			private static object FindStaticResource(IServiceProvider services, string key) {
				object value;
				var root = GetRoot(services);
				if (root != null && root.TryFindResource(key, out value)) {
					return value;
				}
				if (Avalonia.Application.Current != null && Avalonia.Application.Current.TryFindResource(key, out value)) {
					return value;
				}
				return null;
			}
		}
	}
}
