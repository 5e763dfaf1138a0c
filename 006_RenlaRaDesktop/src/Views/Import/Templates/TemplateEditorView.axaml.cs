using System;
using System.Collections.Specialized;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using RenlaRa.Desktop.ViewModels.Import.Templates;

namespace RenlaRa.Desktop.Views.Import.Templates
{
    /// <summary>
    /// Vue pour l'éditeur de templates d'extraction PDF
    /// </summary>
    public partial class TemplateEditorView : Window
    {
        // Références aux éléments nommés du XAML
        private Image _pdfImage;
        private Panel _pdfPanel;
        private Border _pdfBorder;
        private Canvas _highlightsCanvas;

        // État de dessin
        private bool _isDragging;
        private Point _dragStartPoint;

        public TemplateEditorView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void InitializeComponent()
        {
            BuildLayout();

            // Récupérer les references aux éléments nommés
            _pdfImage = this.FindControl<Image>("PdfImage");
            _pdfPanel = this.FindControl<Panel>("PdfPanel");
            _pdfBorder = this.FindControl<Border>("PdfBorder");
            _highlightsCanvas = this.FindControl<Canvas>("HighlightsCanvas");

            // Attacher l'événement LayoutUpdated pour calculer les dimensions de l'image rendue
            if (_pdfImage != null)
            {
                _pdfImage.LayoutUpdated += OnPdfImageLayoutUpdated;
            }
        }

        private void OnDataContextChanged(object? sender, EventArgs e)
        {
            if (DataContext is TemplateEditorViewModel viewModel)
            {
                // Écouter les changements de FieldHighlights pour redessiner
                viewModel.FieldHighlights.CollectionChanged += OnFieldHighlightsChanged;
                // Highlights that already exist when the view model is assigned are drawn at once,
                // not only after the next collection change.
                RedrawHighlights();
            }
        }

        private void OnFieldHighlightsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            RedrawHighlights();
        }

        /// <summary>
        /// Redessine les highlights sur le Canvas
        /// </summary>
        private void RedrawHighlights()
        {
            // This also runs before the XAML canvas is found or a view model is set, so both are
            // checked.
            if (_highlightsCanvas == null || DataContext is not TemplateEditorViewModel viewModel)
                return;

            // Effacer les anciens enfants
            _highlightsCanvas.Children.Clear();

            // Dessiner les highlights accumulés
            foreach (var highlight in viewModel.FieldHighlights)
            {
                // All rectangles are rebuilt from the collection on every change, so the canvas
                // always mirrors FieldHighlights exactly.
                var rect = new Avalonia.Controls.Shapes.Rectangle
                {
                    Width = highlight.Width,
                    Height = highlight.Height,
                    Fill = highlight.Fill,
                    Stroke = highlight.Stroke,
                    StrokeThickness = 2,
                    IsHitTestVisible = false // Ne pas bloquer les événements de pointeur
                };

                // Position is set through Canvas attached properties, in the same panel-relative
                // coordinates as the selection.
                Canvas.SetLeft(rect, highlight.Left);
                Canvas.SetTop(rect, highlight.Top);
                _highlightsCanvas.Children.Add(rect);
            }
        }

        /// <summary>
        /// Appelé quand l'image layout est complète - on calcule les dimensions exactes
        /// </summary>
        private void OnPdfImageLayoutUpdated(object? sender, EventArgs e)
        {
            // LayoutUpdated fires on every layout pass, so the view model receives the image size
            // repeatedly, not only once.
            if (DataContext is not TemplateEditorViewModel viewModel)
                return;

            // Récupérer les dimensions de l'image avec offset
            var (imageWidth, imageHeight, offsetX, offsetY) = GetImageInfoWithOffset();

            // Notifier le ViewModel des dimensions et offset de l'image
            viewModel.UpdateImageInfo(imageWidth, imageHeight, offsetX, offsetY);
        }

        /// <summary>
        /// Gère le clic de la souris pour commencer la sélection
        /// </summary>
        private void OnPdfPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (DataContext is not TemplateEditorViewModel viewModel)
                return;

            // Presses outside selection mode are ignored and left unhandled.
            if (!viewModel.IsSelectingField)
                return;

            // All selection coordinates are relative to the panel, not to the window or the image.
            var point = e.GetPosition(_pdfPanel);
            
            // Récupérer les dimensions de l'image
            var imageSize = _pdfImage?.Source?.Size ?? new Size(800, 600);

            _isDragging = true;
            _dragStartPoint = point;
            
            // Capturer le pointeur pour les mouvements hors zone
            if (_pdfBorder != null)
            {
                // Capturing on the border keeps move and release events coming to this view after
                // the pointer leaves the image. Without it, releasing outside would leave
                // _isDragging set.
                e.Pointer.Capture(_pdfBorder);
            }

            // Mettre à jour le ViewModel avec le point de départ
            viewModel.SelectionLeft = point.X;
            viewModel.SelectionTop = point.Y;
            // The rectangle stays at zero size until the first move, so a click without a drag
            // gives an empty selection.
            viewModel.SelectionWidth = 0;
            viewModel.SelectionHeight = 0;

            // Appeler StartSelection sur le ViewModel avec les dimensions de l'image
            viewModel.StartSelection(point.X, point.Y, imageSize.Width, imageSize.Height, 0, 0);
            
            // Marking the press handled keeps parent controls from also reacting to the click that
            // starts a selection.
            e.Handled = true;
        }

        /// <summary>
        /// Gère le mouvement de la souris pour la sélection
        /// </summary>
        private void OnPdfPointerMoved(object? sender, PointerEventArgs e)
        {
            if (DataContext is not TemplateEditorViewModel viewModel)
                return;

            // Changer le curseur si en mode sélection
            if (_pdfBorder != null)
            {
                // The cursor is reset on every move, so it follows the selection mode without a
                // separate notification.
                _pdfBorder.Cursor = viewModel.IsSelectingField 
                    ? new Cursor(StandardCursorType.Cross)
                    : new Cursor(StandardCursorType.Arrow);
            }

            // Both flags are checked, so turning selection mode off mid-drag freezes the rectangle
            // where it is.
            if (_isDragging && viewModel.IsSelectingField)
            {
                var point = e.GetPosition(_pdfPanel);

                // Calculer le rectangle de sélection en coordonnées d'écran
                double currentX = point.X;
                double currentY = point.Y;

                // Normaliser les coordonnées (gauche/haut à droite/bas)
                double minX = Math.Min(_dragStartPoint.X, currentX);
                double minY = Math.Min(_dragStartPoint.Y, currentY);
                // For a start of (100,50) and a current point of (40,80), the result is left 40,
                // top 50, width 60, height 30. A drag in any direction gives a non-negative size.
                double width = Math.Abs(currentX - _dragStartPoint.X);
                double height = Math.Abs(currentY - _dragStartPoint.Y);

                // Mettre à jour les valeurs du rectangle de sélection en coordonnées d'écran
                viewModel.SelectionLeft = minX;
                viewModel.SelectionTop = minY;
                viewModel.SelectionWidth = width;
                viewModel.SelectionHeight = height;
            }
        }

        /// <summary>
        /// Gère le relâchement de la souris pour terminer la sélection
        /// </summary>
        private async void OnPdfPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            if (DataContext is not TemplateEditorViewModel viewModel)
                return;

            // Relâcher la capture du pointeur
            e.Pointer.Capture(null);

            // Only a press that started a drag leads to EndSelectionAsync. The panel's bounds are
            // passed here, falling back to 800×600 when there is no panel, with offsets always 0.
            if (_isDragging)
            {
                // The flag is cleared before the await, so a release that arrives while
                // EndSelectionAsync is still running does not end the same selection twice.
                _isDragging = false;

                // Récupérer les dimensions du conteneur pour le calcul des coordonnées PDF
                var panelBounds = _pdfPanel?.Bounds ?? new Rect(0, 0, 800, 600);

                // Appeler EndSelectionAsync avec les paramètres requis
                await viewModel.EndSelectionAsync(
                    panelBounds.Width,
                    panelBounds.Height,
                    0,
                    0
                );
            }
        }

        /// <summary>
        /// Gère la sortie du pointeur de la zone
        /// </summary>
        private void OnPdfPointerExited(object? sender, PointerEventArgs e)
        {
        }
        
        /// <summary>
        /// Gère les événements de zoom via Ctrl+Molette
        /// </summary>
        private async void OnPdfPointerWheelChanged(object sender, PointerWheelEventArgs e)
        {
            if (DataContext is not TemplateEditorViewModel viewModel)
                return;
                
            // Vérifier le modificateur Ctrl (KeyModifiers.Control)
            if (!e.KeyModifiers.HasFlag(KeyModifiers.Control))
                return;

            // The event is only handled when Ctrl is held, so a plain wheel still reaches
            // scrolling.
            e.Handled = true;

            // Stratégie de zoom :
            // Mouvement vers le haut (Delta.Y > 0) -> Zoom In
            // Mouvement vers le bas (Delta.Y < 0) -> Zoom Out
            if (e.Delta.Y > 0 && viewModel.CanZoomIn)
            {
                // Awaiting the command means each Ctrl+wheel notch finishes its zoom before the
                // handler returns. A zero Delta.Y does nothing.
                await viewModel.ZoomInCommand.ExecuteAsync(null);
            }
            else if (e.Delta.Y < 0 && viewModel.CanZoomOut)
            {
                await viewModel.ZoomOutCommand.ExecuteAsync(null);
            }
        }
        
        /// <summary>
        /// Récupère les informations de l'image avec son offset dans le panel
        /// </summary>
        /// <returns>(imageWidth, imageHeight, offsetX, offsetY)</returns>
        private (double Width, double Height, double OffsetX, double OffsetY) GetImageInfoWithOffset()
        {
            // Image source disponible - utiliser ses dimensions réelles
            if (_pdfImage?.Source != null)
            {
                // The source's own size is reported, and the offset is always 0.
                var imageSize = _pdfImage.Source.Size;
                return (imageSize.Width, imageSize.Height, 0, 0);
            }

            // Fallback : utiliser les dimensions du panel
            var panelSize = _pdfPanel?.Bounds.Size ?? new Avalonia.Size(800, 600);
            // Without a source, the panel's size stands in for the image, or 800×600 when there is
            // no panel.
            return (panelSize.Width, panelSize.Height, 0, 0);
        }
    }
}
