/*
 * Code-behind for an Avalonia user control that gathers files, linked files, URLs and phone
 * captures and hands each one to the AttachmentPanelViewModel set as its DataContext. The
 * constructor wires drag-and-drop handlers and fills the bindable command properties with private
 * relay commands. Those commands call picker and dialog methods that collect a path or URL and
 * pass it to the view model. The add button builds a flyout on every click whose items reach the
 * same methods. Each action simply returns when the DataContext is not that view model type.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using RenlaRa.Desktop.ViewModels.Attachments;
using System.Collections.Generic;
using System.Windows.Input;
using Avalonia;

namespace RenlaRa.Desktop.Controls;

public partial class AttachmentPanel : UserControl
{
    /// <summary>
    /// Shared with the domain Attachment type, so picker filters, drag feedback and drop and browse
    /// filtering use one list. Entries are compared with lowercased Path.GetExtension output such
    /// as ".pdf", so only lowercase entries with a leading dot can match.
    /// </summary>
    private static readonly string[] AllowedExtensions = RenlaRa.Domain.Attachments.Attachment.AllowedExtensions;

    /// <summary>
    /// Each command is a styled property so hosting XAML can bind or replace it; the constructor
    /// supplies local default values for every command except the view and drop commands.
    /// </summary>
    public static readonly StyledProperty<ICommand?> BrowseCommandProperty = 
        AvaloniaProperty.Register<AttachmentPanel, ICommand?>(nameof(BrowseCommand));

    public static readonly StyledProperty<ICommand?> RemoveAttachmentCommandProperty = 
        AvaloniaProperty.Register<AttachmentPanel, ICommand?>(nameof(RemoveAttachmentCommand));

    public static readonly StyledProperty<ICommand?> ViewAttachmentCommandProperty = 
        AvaloniaProperty.Register<AttachmentPanel, ICommand?>(nameof(ViewAttachmentCommand));

    /// <summary>
    /// No default is assigned, so when this is null or refuses a path, OnDrop falls back to the
    /// view model's upload.
    /// </summary>
    public static readonly StyledProperty<ICommand?> FileDroppedCommandProperty = 
        AvaloniaProperty.Register<AttachmentPanel, ICommand?>(nameof(FileDroppedCommand));

    public static readonly StyledProperty<ICommand?> LinkFileCommandProperty = 
        AvaloniaProperty.Register<AttachmentPanel, ICommand?>(nameof(LinkFileCommand));
    
    public static readonly StyledProperty<ICommand?> AddUrlCommandProperty = 
        AvaloniaProperty.Register<AttachmentPanel, ICommand?>(nameof(AddUrlCommand));
    
    public static readonly StyledProperty<ICommand?> PhoneCaptureCommandProperty = 
        AvaloniaProperty.Register<AttachmentPanel, ICommand?>(nameof(PhoneCaptureCommand));

    public ICommand? BrowseCommand
    {
        get => GetValue(BrowseCommandProperty);
        set => SetValue(BrowseCommandProperty, value);
    }

    public ICommand? RemoveAttachmentCommand
    {
        get => GetValue(RemoveAttachmentCommandProperty);
        set => SetValue(RemoveAttachmentCommandProperty, value);
    }

    public ICommand? ViewAttachmentCommand
    {
        get => GetValue(ViewAttachmentCommandProperty);
        set => SetValue(ViewAttachmentCommandProperty, value);
    }

    public ICommand? FileDroppedCommand
    {
        get => GetValue(FileDroppedCommandProperty);
        set => SetValue(FileDroppedCommandProperty, value);
    }

    public ICommand? LinkFileCommand
    {
        get => GetValue(LinkFileCommandProperty);
        set => SetValue(LinkFileCommandProperty, value);
    }
    
    public ICommand? AddUrlCommand
    {
        get => GetValue(AddUrlCommandProperty);
        set => SetValue(AddUrlCommandProperty, value);
    }
    
    public ICommand? PhoneCaptureCommand
    {
        get => GetValue(PhoneCaptureCommandProperty);
        set => SetValue(PhoneCaptureCommandProperty, value);
    }

    public AttachmentPanel()
    {
        InitializeComponent();

        // Add drag-drop handling
        AddHandler(DragDrop.DragOverEvent, OnDragOver);
        // Both handlers are registered on the control itself, so drag events raised over child
        // elements bubble up to them.
        AddHandler(DragDrop.DropEvent, OnDrop);

        BrowseCommand = new RelayCommandWrapper(async () => await BrowseFilesAsync());
        // Typed on the item view model: a null parameter reaches this lambda and is ignored, while
        // a parameter of another type is dropped by the wrapper before the lambda runs.
        RemoveAttachmentCommand = new RelayCommandWrapper<AttachmentItemViewModel>(async attachment =>
        {
            if (DataContext is AttachmentPanelViewModel vm && attachment != null)
            {
                await vm.RemoveAttachmentAsync(attachment);
            }
        });
        LinkFileCommand = new RelayCommandWrapper(async () => await LinkFileAsync());
        AddUrlCommand = new RelayCommandWrapper(async () => await AddUrlAsync());
        PhoneCaptureCommand = new RelayCommandWrapper(async () => await PhoneCaptureAsync());
    }
    
    // Add menu handlers
    private void OnAddButtonClicked(object? sender, RoutedEventArgs e)
    {
        // A new flyout is built on each click and anchored to the clicked button; a sender that is
        // not a Button shows nothing.
        if (sender is not Button button) return;
        var menu = new MenuFlyout();

        var browseItem = new MenuItem { Header = "Embed File..." };
        // Embedding goes through BrowseCommand, so a bound replacement is honoured here, while the
        // link and URL items call the private methods directly and bypass LinkFileCommand and
        // AddUrlCommand.
        browseItem.Click += (_, _) => BrowseCommand?.Execute(null);

        var linkItem = new MenuItem { Header = "Link Existing File..." };
        // Posting to the UI thread inside try/catch means an exception from the picker or the view
        // model is written to the console instead of escaping the click handler.
        linkItem.Click += (_, _) => Dispatcher.UIThread.Post(async () =>
        {
            try {  await LinkFileAsync(); }
            catch (Exception ex) { Console.WriteLine($"[LinkFile] ERROR: {ex}"); }
        });

        var urlItem = new MenuItem { Header = "Add URL..." };
        urlItem.Click += (_, _) => Dispatcher.UIThread.Post(async () =>
        {
            try { await AddUrlAsync(); }
            catch (Exception ex) { Console.WriteLine($"[AddUrl] ERROR: {ex}"); }
        });
        
        var captureItem = new MenuItem { Header = "Capture from Phone..." };
        captureItem.Click += OnCaptureMenuItemClick;

        menu.Items.Add(browseItem);
        menu.Items.Add(linkItem);
        menu.Items.Add(urlItem);
        menu.Items.Add(new Avalonia.Controls.Separator());
        menu.Items.Add(captureItem);
        menu.ShowAt(button);
    }

    /// <summary>
    /// An async void event handler, so it must catch on its own; PhoneCaptureAsync also catches
    /// internally.
    /// </summary>
    private async void OnCaptureMenuItemClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            await PhoneCaptureAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[PhoneCapture] ERROR: {ex}");
        }
    }

    private async Task LinkFileAsync()
    {
        var topLevel = TopLevel.GetTopLevel(this);
        // The StorageProvider comes from the TopLevel, so a panel not yet attached to a visual
        // tree does nothing.
        if (topLevel == null) return;

        // Only one file can be chosen, and no extension check follows, so a file picked under the
        // All filter is passed on whatever its type.
        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select File to Link (not copied)",
            AllowMultiple = false,
            FileTypeFilter = new List<FilePickerFileType>
            {
                new("All Supported Files") { Patterns = AllowedExtensions.Select(ext => $"*{ext}").ToList() },
                FilePickerFileTypes.All
            }
        });

        if (files.Count > 0 && DataContext is AttachmentPanelViewModel vm)
        {
            // Only the first file's local path is handed to the view model.
            await vm.AddLinkedFileAsync(files[0].Path.LocalPath);
        }
    }

    private async Task AddUrlAsync()
    {
        // The DataContext is checked before the dialog opens, so no dialog appears when there is
        // nowhere to store the result.
        if (DataContext is not AttachmentPanelViewModel vm) return;
        var window = GetOwnerWindow();
        if (window == null) return;
        
        var dialog = new UrlInputDialog();
        var url = await dialog.ShowDialog<string?>(window);
        
        // A cancelled dialog returns null, and blank text is also discarded; the second argument
        // to AddUrlAsync is always null here.
        if (!string.IsNullOrWhiteSpace(url))
        {
            await vm.AddUrlAsync(url, null);
        }
    }
    
    private async Task PhoneCaptureAsync()
    {
        // Each step is logged to the console, and all exceptions are caught so command and menu
        // callers never see them.
        try
        {
            Console.WriteLine("[PhoneCapture] Command fired");
            
            if (DataContext is not AttachmentPanelViewModel vm)
            {
                Console.WriteLine("[PhoneCapture] DataContext is not AttachmentPanelViewModel: " + DataContext?.GetType().Name);
                return;
            }
            
            var window = GetOwnerWindow();
            Console.WriteLine($"[PhoneCapture] Window: {window?.Title ?? "NULL"}");
            
            if (window == null) return;
            await vm.CaptureFromPhoneAsync(window);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[PhoneCapture] ERROR: {ex}");
        }
    }
    
    private Window? GetOwnerWindow()
    {
        // Walks visual parents looking for a Window and, failing that, tries the top level itself;
        // the result is null for a detached panel or a non-window top level, and callers then
        // return.
        var visual = this.FindAncestorOfType<Window>();
        return visual ?? TopLevel.GetTopLevel(this) as Window;
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // The drag is accepted with Copy as soon as any one file has an allowed extension. For
        // example, dragging a.exe and b.pdf together shows Copy. Otherwise the effect is None, and
        // Handled is set in both cases.
        if (e.DataTransfer.Contains(DataFormat.File))
        {
            var items = e.DataTransfer.TryGetFiles();
            if (items != null)
            {
                foreach (var item in items)
                {
                    var file = item.Path.LocalPath;
                    var ext = Path.GetExtension(file).ToLowerInvariant();
                    if (AllowedExtensions.Contains(ext))
                    {
                        e.DragEffects = DragDropEffects.Copy;
                        e.Handled = true;
                        return;
                    }
                }
            }
        }
        e.DragEffects = DragDropEffects.None;
        e.Handled = true;
    }

    private async void OnDrop(object? sender, DragEventArgs e)
    {
        // Files are handled in order, and each upload is awaited before the next starts; files
        // with other extensions are skipped silently.
        if (!e.DataTransfer.Contains(DataFormat.File))
            return;

        var files = e.DataTransfer.TryGetFiles();
        if (files == null)
            return;

        foreach (var item in files)
        {
            var filePath = item.Path.LocalPath;
            var ext = Path.GetExtension(filePath).ToLowerInvariant();
            
            if (AllowedExtensions.Contains(ext))
            {
                // A bound FileDroppedCommand takes priority and runs without being awaited; the
                // view model upload is used only when that command is missing or refuses the path.
                if (FileDroppedCommand?.CanExecute(filePath) == true)
                {
                    FileDroppedCommand.Execute(filePath);
                }
                else if (DataContext is AttachmentPanelViewModel vm)
                {
                    await vm.UploadFileAsync(filePath);
                }
                // Set for every allowed file, even when neither the command nor a matching
                // DataContext exists to take it.
                e.Handled = true;
            }
        }
    }

    private void OnDropZonePressed(object? sender, PointerPressedEventArgs e)
    {
        // Pressing the drop zone opens the same multi-file embed picker as the menu's first item.
        BrowseCommand?.Execute(null);
    }

    private async void OnAttachmentDoubleTapped(object? sender, TappedEventArgs e)
    {
        // The attachment is read from the tapped Border's Tag; any other sender or Tag value does
        // nothing.
        if (sender is Border border && 
            border.Tag is AttachmentItemViewModel attachment &&
            DataContext is AttachmentPanelViewModel vm)
        {
            await vm.OpenExternallyAsync(attachment);
        }
    }

    private async Task BrowseFilesAsync()
    {
        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel == null) return;

        var filePickerTypes = new List<FilePickerFileType>
        {
            new("All Supported Files")
            {
                Patterns = AllowedExtensions.Select(e => $"*{e}").ToList()
            },
            new("Documents") { Patterns = new[] { "*.pdf", "*.doc", "*.docx", "*.xls", "*.xlsx", "*.txt", "*.csv" } },
            new("Images") { Patterns = new[] { "*.jpg", "*.jpeg", "*.png", "*.gif", "*.webp", "*.bmp", "*.tiff" } },
            FilePickerFileTypes.All
        };

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select Files to Attach",
            AllowMultiple = true,
            FileTypeFilter = filePickerTypes
        });

        if (files.Count > 0 && DataContext is AttachmentPanelViewModel vm)
        {
            foreach (var file in files)
            {
                var filePath = file.Path.LocalPath;
                var ext = Path.GetExtension(filePath).ToLowerInvariant();
                
                // The re-check applies the allowed list whichever filter was used, and uploads run
                // one after another.
                if (AllowedExtensions.Contains(ext))
                {
                    await vm.UploadFileAsync(filePath);
                }
            }
        }
    }

    // Simple relay command implementations
    private class RelayCommandWrapper : ICommand
    {
        /// <summary>
        /// Minimal ICommand over an async delegate: CanExecute is always true and CanExecuteChanged
        /// is never raised, so bound controls stay enabled.
        /// </summary>
        private readonly Func<System.Threading.Tasks.Task> _execute;

        public RelayCommandWrapper(Func<System.Threading.Tasks.Task> execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object? parameter) => true;

        /// <summary>
        /// Because Execute is async void, callers get control back at the first await and do not
        /// see completion or exceptions.
        /// </summary>
        public async void Execute(object? parameter)
        {
            await _execute();
        }

        public event EventHandler? CanExecuteChanged;
    }

    private class RelayCommandWrapper<T> : ICommand
    {
        private readonly Func<T?, System.Threading.Tasks.Task> _execute;

        public RelayCommandWrapper(Func<T?, System.Threading.Tasks.Task> execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object? parameter) => true;

        public async void Execute(object? parameter)
        {
            // A parameter of type T runs the delegate, and null runs it with default; any other
            // type is ignored, so passing a string to the remove command does nothing.
            if (parameter is T typed)
                await _execute(typed);
            else if (parameter == null)
                await _execute(default);
        }

        public event EventHandler? CanExecuteChanged;
    }
}
