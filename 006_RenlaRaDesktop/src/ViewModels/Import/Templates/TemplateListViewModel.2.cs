using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Abstractions;
using RenlaRa.Application.Import.Templates.Commands;
using RenlaRa.Application.Import.Templates.DTOs;
using RenlaRa.Application.Import.Templates.Queries;
using RenlaRa.Core.Persistence;
using RenlaRa.Desktop.Navigation;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Import.Templates
{
    /// <summary>
    /// View model for template management list view.
    /// </summary>
    [ViewForViewModel(typeof(TemplateEditorViewModel))]
    public partial class TemplateListViewModel : ViewModelBase
    {
        /// <summary>
        /// The query and command dependencies are nullable, so any of them may be absent when this
        /// view model is constructed.
        /// </summary>
        private readonly GetBankStatementTemplatesQuery? _queryTemplates;
        private readonly GetBankStatementTemplateByIdQuery? _queryById;
        private readonly DeleteBankStatementTemplateCommand? _deleteCommand;
        private readonly IFileDialogService _fileDialogService;

        /// <summary>
        /// Gets or sets success message for user feedback.
        /// </summary>
        [ObservableProperty]
        private string? _successMessage;
        /// <summary>
        /// Gets or sets whether the view is currently loading data.
        /// </summary>
        [ObservableProperty]
        private bool _isLoading;

        /// <summary>
        /// Gets or sets the error message if loading fails.
        /// </summary>
        [ObservableProperty]
        private string? _errorMessage;

        /// <summary>
        /// Gets the collection of available templates.
        /// </summary>
        public ObservableCollection<BankStatementTemplateDto> Templates { get; }

        /// <summary>
        /// Gets or sets the selected template.
        /// </summary>
        [ObservableProperty]
        private BankStatementTemplateDto? _selectedTemplate;

        /// <summary>
        /// Command to import a new template from a file.
        /// </summary>
        public IAsyncRelayCommand ImportTemplateCommand { get; }
        /// <summary>
        /// The lifecycle commands take the target template as a parameter, so a row can act on
        /// itself without changing SelectedTemplate.
        /// </summary>
        public IAsyncRelayCommand<BankStatementTemplateDto> MarkForTestingCommand { get; }
        public IAsyncRelayCommand<BankStatementTemplateDto> ApproveTemplateCommand { get; }
        public IAsyncRelayCommand<BankStatementTemplateDto> PublishTemplateCommand { get; }
        public IAsyncRelayCommand<BankStatementTemplateDto> DeprecateTemplateCommand { get; }
        /// <summary>
        /// Edit is synchronous because it only opens the editor; the list actions that touch data
        /// or files are async.
        /// </summary>
        public IRelayCommand<BankStatementTemplateDto> EditTemplateCommand { get; }
        public IAsyncRelayCommand<BankStatementTemplateDto> ExportTemplateCommand { get; }
        public IAsyncRelayCommand<BankStatementTemplateDto> DeleteTemplateCommand { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateListViewModel"/> class.
        /// </summary>
        public TemplateListViewModel(
            GetBankStatementTemplatesQuery? queryTemplates,
            GetBankStatementTemplateByIdQuery? queryById,
            DeleteBankStatementTemplateCommand? deleteCommand,
            IFileDialogService fileDialogService)
        {
            _queryTemplates = queryTemplates;
            _queryById = queryById;
            _deleteCommand = deleteCommand;
            _fileDialogService = fileDialogService;
            // Starts empty; loading fills this same instance so existing bindings stay attached.
            Templates = [];
            // These handler methods are declared in another part of this partial class.
            ImportTemplateCommand = new AsyncRelayCommand(ImportTemplateAsync);
            MarkForTestingCommand = new AsyncRelayCommand<BankStatementTemplateDto>(MarkForTestingAsync);
            ApproveTemplateCommand = new AsyncRelayCommand<BankStatementTemplateDto>(ApproveTemplateAsync);
            PublishTemplateCommand = new AsyncRelayCommand<BankStatementTemplateDto>(PublishTemplateAsync);
            DeprecateTemplateCommand = new AsyncRelayCommand<BankStatementTemplateDto>(DeprecateTemplateAsync);
            EditTemplateCommand = new RelayCommand<BankStatementTemplateDto>(OpenEditor);
            ExportTemplateCommand = new AsyncRelayCommand<BankStatementTemplateDto>(ExportTemplateAsync);
            DeleteTemplateCommand = new AsyncRelayCommand<BankStatementTemplateDto>(DeleteTemplateAsync);
        }
    }
}
