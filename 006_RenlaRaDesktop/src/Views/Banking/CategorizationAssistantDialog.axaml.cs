/*
 * Hosts the categorization assistant view model in a window that caps its own height at 70% of the
 * screen when opened. It follows whichever view model is its data context, scrolls to the bottom
 * when certain view model properties change, and closes when the view model asks. On closing it
 * drops its subscriptions and runs the view model's StopCommand.
 */
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.Threading;
using RenlaRa.Desktop.ViewModels.Banking;
using System;
using System.ComponentModel;

namespace RenlaRa.Desktop.Views.Banking
{
    public partial class CategorizationAssistantDialog : Window
    {
        private CategorizationAssistantViewModel? _viewModel;

        public CategorizationAssistantDialog()
        {
            InitializeComponent();
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            var screen = this.Screens.ScreenFromWindow(this) ?? this.Screens.Primary;
            if (screen != null)
            {
                // The working area is in physical pixels, so dividing by Scaling gives the same
                // units as Height; for example, 1440 px at 1.5 scaling gives 960, capped to 672.
                var maxHeight = (int)(screen.WorkingArea.Height / screen.Scaling * 0.7);
                if (Height > maxHeight)
                {
                    Height = maxHeight;
                }
            }
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            // Unhook the previous view model first, so a replaced data context can no longer close
            // or scroll this window.
            if (_viewModel != null)
            {
                _viewModel.CloseRequested -= OnCloseRequested;
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }

            if (DataContext is CategorizationAssistantViewModel viewModel)
            {
                _viewModel = viewModel;
                _viewModel.CloseRequested += OnCloseRequested;
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
            else
            {
                _viewModel = null;
            }
        }

        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is "CurrentAISuggestion"
                or "CurrentTransaction" or "IsCategoringSplits" or "CurrentPhase"
                or "IsPausedForSimilarMatch" or "ShowAmazonMatchUI" or "AiErrorMessage")
            {
                ScrollToBottom();
            }
        }

        private void ScrollToBottom()
        {
            // Posting at Background priority lets layout update Extent for newly shown content
            // before the offset is computed.
            Dispatcher.UIThread.Post(() =>
            {
                if (MainScrollViewer != null)
                {
                    var offset = MainScrollViewer.Extent.Height - MainScrollViewer.Viewport.Height;
                    // A non-positive offset means the content fits in the viewport, so nothing is
                    // scrolled.
                    if (offset > 0)
                    {
                        MainScrollViewer.Offset = new Avalonia.Vector(0, offset);
                    }
                }
            }, DispatcherPriority.Background);
        }

        private void CategoryAutoComplete_SelectionChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            if (sender is AutoCompleteBox box && e.AddedItems.Count > 0)
            {
                // Copies the picked string into the box text; empty or non-string items are
                // ignored.
                if (e.AddedItems[0] is string selectedItem && !string.IsNullOrEmpty(selectedItem))
                {
                    box.Text = selectedItem;
                }
            }
        }

        private void OnCloseRequested(object? sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosing(WindowClosingEventArgs e)
        {
            // Unsubscribing before StopCommand runs keeps property changes raised while stopping
            // from scheduling scrolls on a closing window.
            if (_viewModel != null)
            {
                _viewModel.CloseRequested -= OnCloseRequested;
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.StopCommand.Execute(null);
            }
            base.OnClosing(e);
        }
    }
}
