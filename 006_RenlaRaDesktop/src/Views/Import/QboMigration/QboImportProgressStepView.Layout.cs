/*
 * Builds the import progress screen in code, with stats, progress bars, AI and log cards and a
 * failure panel, all bound by path to the DataContext.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Threading;
using RenlaRa.Desktop.ViewModels.Import.QboMigration;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using ProgressRing = FluentAvalonia.UI.Controls.FAProgressRing;
using Symbol = FluentIcons.Common.Symbol;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

public partial class QboImportProgressStepView : UserControl
{
    /// <summary>
    /// Each bar's fill width comes from the app's PercentageToWidthConverter, given a percentage
    /// and its container's measured width.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();
        var percentageToWidth = Avalonia.Application.Current?.FindResource("PercentageToWidthConverter") as IMultiValueConverter;

        static void UseResource(AvaloniaObject target, AvaloniaProperty property, string key) =>
            target.Bind(property, new DynamicResourceExtension(key));

        static Run BoundRun(string path, string? format = null)
        {
            var run = new Run();
            var binding = new Binding(path);
            if (format != null)
            {
                binding.StringFormat = format;
            }
            run.Bind(Run.TextProperty, binding);
            return run;
        }

        static TextBlock CreateCaption(string text, HorizontalAlignment alignment)
        {
            var caption = new TextBlock { Text = text, FontSize = 11, HorizontalAlignment = alignment };
            UseResource(caption, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            return caption;
        }

        static Border CreateCard(IBrushKey background)
        {
            var card = new Border();
            UseResource(card, Border.BackgroundProperty, background.Key);
            UseResource(card, Border.CornerRadiusProperty, "RadiusMedium");
            return card;
        }

        static Border CreateDivider(int column)
        {
            var divider = new Border { Width = 1, Margin = new Thickness(16, 0, 16, 0) };
            Grid.SetColumn(divider, column);
            UseResource(divider, Border.BackgroundProperty, "BorderDefaultBrush");
            return divider;
        }

        UseResource(this, BackgroundProperty, "SystemRegionBrush");

        var root = new Grid
        {
            Margin = new Thickness(24, 8, 24, 8),
            RowDefinitions = new RowDefinitions("Auto,*")
        };
        UseResource(root, Panel.BackgroundProperty, "SystemRegionBrush");
        Content = root;

        // Progress area
        var progressPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Spacing = 16, Width = 700 };
        Grid.SetRow(progressPanel, 0);
        progressPanel.Bind(IsVisibleProperty, new Binding("!IsFailed"));
        root.Children.Add(progressPanel);

        var header = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Spacing = 12 };
        progressPanel.Children.Add(header);

        var statusIcon = new Grid { Width = 80, Height = 80, HorizontalAlignment = HorizontalAlignment.Center };
        header.Children.Add(statusIcon);

        var busyRing = new ProgressRing { IsIndeterminate = true, Width = 80, Height = 80 };
        busyRing.Bind(IsVisibleProperty, new Binding("!IsComplete"));
        statusIcon.Children.Add(busyRing);

        var successBadge = new Border
        {
            Width = 64,
            Height = 64,
            CornerRadius = new CornerRadius(32),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        UseResource(successBadge, Border.BackgroundProperty, "SemanticSuccessMutedBrush");
        successBadge.Bind(IsVisibleProperty, new Binding("IsComplete"));
        statusIcon.Children.Add(successBadge);

        var successIcon = new SymbolIcon
        {
            Symbol = Symbol.Checkmark,
            FontSize = 36,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        UseResource(successIcon, FAIconElement.ForegroundProperty, "SemanticSuccessBrush");
        successBadge.Child = successIcon;

        var statusTitle = new TextBlock
        {
            FontSize = 24,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        statusTitle.Bind(TextBlock.TextProperty, new Binding("PhaseText"));
        UseResource(statusTitle, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        header.Children.Add(statusTitle);

        var statusMessage = new TextBlock
        {
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 600,
            TextAlignment = TextAlignment.Center
        };
        statusMessage.Bind(TextBlock.TextProperty, new Binding("CurrentOperation"));
        UseResource(statusMessage, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        header.Children.Add(statusMessage);

        // Statistics
        var statsCard = CreateCard(new IBrushKey("BackgroundSecondaryBrush"));
        statsCard.Padding = new Thickness(20, 12, 20, 12);
        progressPanel.Children.Add(statsCard);

        var statsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,*,Auto,*") };
        statsCard.Child = statsGrid;

        var elapsedPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Spacing = 4 };
        Grid.SetColumn(elapsedPanel, 0);
        statsGrid.Children.Add(elapsedPanel);
        elapsedPanel.Children.Add(CreateCaption("Elapsed", HorizontalAlignment.Center));

        var elapsedValue = new TextBlock { FontSize = 20, FontWeight = FontWeight.SemiBold, HorizontalAlignment = HorizontalAlignment.Center };
        elapsedValue.Bind(TextBlock.TextProperty, new Binding("ElapsedTime"));
        UseResource(elapsedValue, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
        UseResource(elapsedValue, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        elapsedPanel.Children.Add(elapsedValue);

        statsGrid.Children.Add(CreateDivider(1));

        var percentPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Spacing = 4 };
        Grid.SetColumn(percentPanel, 2);
        statsGrid.Children.Add(percentPanel);
        percentPanel.Children.Add(CreateCaption("Progress", HorizontalAlignment.Center));

        var percentValuePanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
        percentPanel.Children.Add(percentValuePanel);

        var percentValue = new TextBlock { FontSize = 20, FontWeight = FontWeight.SemiBold };
        percentValue.Bind(TextBlock.TextProperty, new Binding("OverallProgress"));
        UseResource(percentValue, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
        UseResource(percentValue, TextBlock.ForegroundProperty, "AccentPrimaryBrush");
        percentValuePanel.Children.Add(percentValue);

        var percentSign = new TextBlock
        {
            Text = "%",
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(2, 0, 0, 2)
        };
        UseResource(percentSign, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        percentValuePanel.Children.Add(percentSign);

        statsGrid.Children.Add(CreateDivider(3));

        var ratePanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Spacing = 4 };
        Grid.SetColumn(ratePanel, 4);
        statsGrid.Children.Add(ratePanel);
        ratePanel.Children.Add(CreateCaption("Rate", HorizontalAlignment.Center));

        var rateValue = new TextBlock { FontSize = 20, FontWeight = FontWeight.SemiBold, HorizontalAlignment = HorizontalAlignment.Center };
        rateValue.Bind(TextBlock.TextProperty, new Binding("ProcessingRate") { FallbackValue = "--/sec" });
        UseResource(rateValue, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
        UseResource(rateValue, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        ratePanel.Children.Add(rateValue);

        // Overall progress
        var overallPanel = new StackPanel { Spacing = 8 };
        progressPanel.Children.Add(overallPanel);

        var overallHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        overallPanel.Children.Add(overallHeader);

        var overallLabel = new TextBlock { Text = "Overall Progress", FontSize = 13, FontWeight = FontWeight.Medium };
        Grid.SetColumn(overallLabel, 0);
        UseResource(overallLabel, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        overallHeader.Children.Add(overallLabel);

        var itemCountPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        Grid.SetColumn(itemCountPanel, 1);
        overallHeader.Children.Add(itemCountPanel);

        var itemCount = new TextBlock
        {
            FontSize = 13,
            Inlines = new InlineCollection
            {
                BoundRun("ItemsProcessed", "N0"),
                " ",
                new Run(" / "),
                " ",
                BoundRun("TotalItems", "N0")
            }
        };
        UseResource(itemCount, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
        UseResource(itemCount, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        itemCountPanel.Children.Add(itemCount);

        var itemsLabel = new TextBlock { Text = "items", FontSize = 13 };
        UseResource(itemsLabel, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        itemCountPanel.Children.Add(itemsLabel);

        var progressBarContainer = new Border { Name = "ProgressBarContainer", Height = 10, CornerRadius = new CornerRadius(5) };
        nameScope.Register("ProgressBarContainer", progressBarContainer);
        UseResource(progressBarContainer, Border.BackgroundProperty, "BackgroundTertiaryBrush");
        overallPanel.Children.Add(progressBarContainer);

        var progressFill = new Border { Height = 10, CornerRadius = new CornerRadius(5), HorizontalAlignment = HorizontalAlignment.Left };
        UseResource(progressFill, Border.BackgroundProperty, "AccentPrimaryBrush");
        progressFill.Bind(WidthProperty, new MultiBinding
        {
            Converter = percentageToWidth,
            Bindings =
            {
                new Binding("OverallProgress"),
                new Binding("Bounds.Width") { Source = progressBarContainer }
            }
        });
        progressBarContainer.Child = progressFill;

        // Slow local AI warning
        var slowAiCard = CreateCard(new IBrushKey("SemanticWarningMutedBrush"));
        slowAiCard.Padding = new Thickness(12);
        slowAiCard.Bind(IsVisibleProperty, new Binding("IsUsingLocalLlm"));
        progressPanel.Children.Add(slowAiCard);

        var slowAiPanel = new StackPanel { Spacing = 4 };
        slowAiCard.Child = slowAiPanel;

        var slowAiHeader = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        slowAiPanel.Children.Add(slowAiHeader);

        var warningIcon = new SymbolIcon { Symbol = Symbol.Warning, FontSize = 16 };
        UseResource(warningIcon, FAIconElement.ForegroundProperty, "SemanticWarningBrush");
        slowAiHeader.Children.Add(warningIcon);

        var slowAiTitle = new TextBlock { Text = "Local AI processing is slow", FontWeight = FontWeight.Medium, FontSize = 13 };
        UseResource(slowAiTitle, TextBlock.ForegroundProperty, "SemanticWarningBrush");
        slowAiHeader.Children.Add(slowAiTitle);

        var slowAiHint = new TextBlock
        {
            Text = "Processing speed depends on your hardware. To speed up future imports, configure a Cloud AI provider in Settings → AI Settings and enable 'Prefer Cloud AI Over Local'.",
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(24, 0, 0, 0)
        };
        UseResource(slowAiHint, TextBlock.ForegroundProperty, "SemanticWarningBrush");
        slowAiPanel.Children.Add(slowAiHint);

        // AI categorization
        var aiCard = CreateCard(new IBrushKey("AccentMutedBrush"));
        aiCard.Padding = new Thickness(16);
        aiCard.Bind(IsVisibleProperty, new Binding("IsAiProcessing"));
        progressPanel.Children.Add(aiCard);

        var aiPanel = new StackPanel { Spacing = 12 };
        aiCard.Child = aiPanel;

        var aiHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        aiPanel.Children.Add(aiHeader);

        var aiRing = new ProgressRing { IsIndeterminate = true, Width = 24, Height = 24, Margin = new Thickness(0, 0, 12, 0) };
        Grid.SetColumn(aiRing, 0);
        aiHeader.Children.Add(aiRing);

        var aiTextPanel = new StackPanel { Spacing = 2 };
        Grid.SetColumn(aiTextPanel, 1);
        aiHeader.Children.Add(aiTextPanel);

        var aiTitle = new TextBlock { Text = "AI Categorization in Progress", FontSize = 14, FontWeight = FontWeight.Medium };
        UseResource(aiTitle, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        aiTextPanel.Children.Add(aiTitle);

        var aiStatus = new TextBlock { FontSize = 12 };
        aiStatus.Bind(TextBlock.TextProperty, new Binding("AiProgressText"));
        UseResource(aiStatus, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        aiTextPanel.Children.Add(aiStatus);

        var aiTimePanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(aiTimePanel, 2);
        aiHeader.Children.Add(aiTimePanel);

        var aiTimeRemaining = new TextBlock { FontSize = 13, FontWeight = FontWeight.Medium };
        aiTimeRemaining.Bind(TextBlock.TextProperty, new Binding("AiEstimatedTimeRemaining"));
        UseResource(aiTimeRemaining, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
        UseResource(aiTimeRemaining, TextBlock.ForegroundProperty, "AccentPrimaryBrush");
        aiTimeRemaining.Bind(IsVisibleProperty, new Binding("AiEstimatedTimeRemaining") { Converter = StringConverters.IsNotNullOrEmpty });
        aiTimePanel.Children.Add(aiTimeRemaining);

        var aiCurrentTransaction = new TextBlock { FontSize = 13 };
        aiCurrentTransaction.Bind(TextBlock.TextProperty, new Binding("AiCurrentItem"));
        UseResource(aiCurrentTransaction, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
        UseResource(aiCurrentTransaction, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        aiCurrentTransaction.Bind(IsVisibleProperty, new Binding("AiCurrentItem") { Converter = StringConverters.IsNotNullOrEmpty });
        aiPanel.Children.Add(aiCurrentTransaction);

        var aiProgressBarContainer = new Border { Name = "AiProgressBarContainer", Height = 8, CornerRadius = new CornerRadius(4) };
        nameScope.Register("AiProgressBarContainer", aiProgressBarContainer);
        UseResource(aiProgressBarContainer, Border.BackgroundProperty, "BackgroundTertiaryBrush");
        aiProgressBarContainer.Bind(IsVisibleProperty, new Binding("AiTotalItems"));
        aiPanel.Children.Add(aiProgressBarContainer);

        var aiProgressFill = new Border { Height = 8, CornerRadius = new CornerRadius(4), HorizontalAlignment = HorizontalAlignment.Left };
        UseResource(aiProgressFill, Border.BackgroundProperty, "AccentPrimaryBrush");
        aiProgressFill.Bind(WidthProperty, new MultiBinding
        {
            Converter = percentageToWidth,
            Bindings =
            {
                new Binding("AiProgressPercent"),
                new Binding("Bounds.Width") { Source = aiProgressBarContainer }
            }
        });
        aiProgressBarContainer.Child = aiProgressFill;

        var aiCounts = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        aiCounts.Bind(IsVisibleProperty, new Binding("AiTotalItems"));
        aiPanel.Children.Add(aiCounts);

        var aiCountText = new TextBlock
        {
            FontSize = 11,
            Inlines = new InlineCollection
            {
                BoundRun("AiCurrentItem", "N0"),
                " ",
                new Run(" of "),
                " ",
                BoundRun("AiTotalItems", "N0"),
                " ",
                new Run(" transactions")
            }
        };
        Grid.SetColumn(aiCountText, 0);
        UseResource(aiCountText, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        aiCounts.Children.Add(aiCountText);

        var aiPercentText = new TextBlock
        {
            FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Right,
            Inlines = new InlineCollection
            {
                BoundRun("AiProgressPercent", "F1"),
                " ",
                new Run("% complete")
            }
        };
        Grid.SetColumn(aiPercentText, 1);
        UseResource(aiPercentText, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        aiCounts.Children.Add(aiPercentText);

        // Current operation
        var currentCard = CreateCard(new IBrushKey("BackgroundSecondaryBrush"));
        currentCard.Padding = new Thickness(16);
        currentCard.Bind(IsVisibleProperty, new Binding("CurrentOperation") { Converter = StringConverters.IsNotNullOrEmpty });
        progressPanel.Children.Add(currentCard);

        var currentGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        currentCard.Child = currentGrid;

        var currentIcon = new SymbolIcon { Symbol = Symbol.ArrowSync, FontSize = 20, Margin = new Thickness(0, 0, 12, 0) };
        Grid.SetColumn(currentIcon, 0);
        UseResource(currentIcon, FAIconElement.ForegroundProperty, "AccentPrimaryBrush");
        currentGrid.Children.Add(currentIcon);

        var currentTextPanel = new StackPanel { Spacing = 2 };
        Grid.SetColumn(currentTextPanel, 1);
        currentGrid.Children.Add(currentTextPanel);
        currentTextPanel.Children.Add(CreateCaption("Currently Processing", HorizontalAlignment.Stretch));

        var currentOperation = new TextBlock { FontSize = 14, FontWeight = FontWeight.Medium };
        currentOperation.Bind(TextBlock.TextProperty, new Binding("CurrentOperation"));
        UseResource(currentOperation, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        currentTextPanel.Children.Add(currentOperation);

        var phasePanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right, Spacing = 2 };
        Grid.SetColumn(phasePanel, 2);
        currentGrid.Children.Add(phasePanel);
        phasePanel.Children.Add(CreateCaption("Phase Progress", HorizontalAlignment.Right));

        var phaseProgress = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.Medium,
            HorizontalAlignment = HorizontalAlignment.Right,
            Inlines = new InlineCollection
            {
                BoundRun("PhaseProgress"),
                " ",
                new Run("%")
            }
        };
        UseResource(phaseProgress, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
        UseResource(phaseProgress, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        phasePanel.Children.Add(phaseProgress);

        // Cancel
        var cancelButton = new Button
        {
            Content = "Cancel Import",
            HorizontalAlignment = HorizontalAlignment.Center,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(24, 10, 24, 10)
        };
        cancelButton.Bind(Button.CommandProperty, new Binding("CancelImportCommand"));
        cancelButton.Bind(IsEnabledProperty, new Binding("CanCancel"));
        UseResource(cancelButton, TemplatedControl.BorderBrushProperty, "BorderDefaultBrush");
        cancelButton.Bind(IsVisibleProperty, new Binding("!IsComplete"));
        progressPanel.Children.Add(cancelButton);

        // Log and account progress
        var detailsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,16,*"),
            Margin = new Thickness(0, 16, 0, 0)
        };
        Grid.SetRow(detailsGrid, 1);
        root.Children.Add(detailsGrid);

        var logCard = CreateCard(new IBrushKey("BackgroundSecondaryBrush"));
        logCard.Padding = new Thickness(16);
        Grid.SetColumn(logCard, 0);
        detailsGrid.Children.Add(logCard);

        var logGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        logCard.Child = logGrid;

        var logHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 0, 0, 8) };
        Grid.SetRow(logHeader, 0);
        logGrid.Children.Add(logHeader);

        var logTitle = new TextBlock { Text = "Import Log", FontSize = 12, FontWeight = FontWeight.SemiBold };
        UseResource(logTitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        logHeader.Children.Add(logTitle);

        var logCount = new TextBlock
        {
            FontSize = 11,
            Inlines = new InlineCollection
            {
                BoundRun("LogEntries.Count"),
                " ",
                new Run(" entries")
            }
        };
        Grid.SetColumn(logCount, 1);
        UseResource(logCount, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        logHeader.Children.Add(logCount);

        var logScroller = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        Grid.SetRow(logScroller, 1);
        logGrid.Children.Add(logScroller);

        var logItems = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ProgressLogEntry>((_, _) => CreateLogEntryItem())
        };
        logItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("LogEntries"));
        logScroller.Content = logItems;

        var accountCard = CreateCard(new IBrushKey("BackgroundSecondaryBrush"));
        accountCard.Padding = new Thickness(16);
        Grid.SetColumn(accountCard, 2);
        detailsGrid.Children.Add(accountCard);

        var accountGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        accountCard.Child = accountGrid;

        var accountTitle = new TextBlock
        {
            Text = "Account Progress",
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0, 0, 0, 12)
        };
        Grid.SetRow(accountTitle, 0);
        UseResource(accountTitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        accountGrid.Children.Add(accountTitle);

        var accountScroller = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        Grid.SetRow(accountScroller, 1);
        accountGrid.Children.Add(accountScroller);

        var accountItems = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<AccountProgressViewModel>((_, _) => CreateAccountProgressItem())
        };
        accountItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("AccountProgress"));
        accountScroller.Content = accountItems;

        // Failure
        var errorPanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 24,
            Width = 500
        };
        Grid.SetRowSpan(errorPanel, 1);
        errorPanel.Bind(IsVisibleProperty, new Binding("IsFailed"));
        root.Children.Add(errorPanel);

        var errorBadge = new Border
        {
            Width = 64,
            Height = 64,
            CornerRadius = new CornerRadius(32),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        UseResource(errorBadge, Border.BackgroundProperty, "SemanticErrorMutedBrush");
        errorPanel.Children.Add(errorBadge);

        var errorIcon = new SymbolIcon
        {
            Symbol = Symbol.Dismiss,
            FontSize = 36,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        UseResource(errorIcon, FAIconElement.ForegroundProperty, "SemanticErrorBrush");
        errorBadge.Child = errorIcon;

        var errorTitle = new TextBlock
        {
            Text = "Import Failed",
            FontSize = 24,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        UseResource(errorTitle, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        errorPanel.Children.Add(errorTitle);

        var errorMessage = new TextBlock
        {
            Text = "An error occurred during the import process. Please check the log below for details.",
            FontSize = 14,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        UseResource(errorMessage, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        errorPanel.Children.Add(errorMessage);

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Wraps a resource key that CreateCard resolves as a dynamic background brush.
    /// </summary>
    private readonly record struct IBrushKey(string Key);
}
