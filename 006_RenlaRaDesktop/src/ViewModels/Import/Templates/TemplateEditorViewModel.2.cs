using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Abstractions;
using RenlaRa.Application.Import.Templates.Commands;
using RenlaRa.Application.Import.Templates.DTOs;
using RenlaRa.Core.Persistence;
using RenlaRa.Desktop.Navigation;
using System;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Import.Templates
{
    /// <summary>
    /// View model for template editor dialog.
    /// Handles template creation and editing.
    /// </summary>
    public partial class TemplateEditorViewModel : ViewModelBase
    {
        private readonly CreateBankStatementTemplateCommand? _createCommand;
        private readonly UpdateBankStatementTemplateCommand? _updateCommand;
        private readonly TestTemplateCommand _testCommand;
        private readonly IFileDialogService _fileDialogService;
        private string? _filePath;

        /// <summary>
        /// Event raised when save is completed successfully.
        /// </summary>
        public event EventHandler<BankStatementTemplateDto>? SaveCompleted;

        /// <summary>
        /// Event raised when cancel is clicked.
        /// </summary>
        public event EventHandler? CancelRequested;

        /// <summary>
        /// Gets whether this is edit mode (vs. create mode).
        /// </summary>
        [ObservableProperty]
        private bool _isEditMode;

        /// <summary>
        /// Gets or sets the bank name.
        /// </summary>
        [ObservableProperty]
        private string _bankName = string.Empty;

        /// <summary>
        /// Gets or sets the template version.
        /// </summary>
        [ObservableProperty]
        private string _templateVersion = BankStatementTemplate.TemplateVersion2;

        /// <summary>
        /// Gets or sets the JSON mapping text.
        /// </summary>
        [ObservableProperty]
        private string _jsonMapping = string.Empty;

        /// <summary>
        /// Gets or sets the success rate 0-100.
        /// </summary>
        [ObservableProperty]
        private decimal _successRate;

        /// <summary>
        /// Gets or sets whether the template is available for use.
        /// </summary>
        [ObservableProperty]
        private bool _availableForUse;

        /// <summary>
        /// Gets or sets the validation message.
        /// </summary>
        [ObservableProperty]
        private string? _validationMessage;

        /// <summary>
        /// Gets or sets test results.
        /// </summary>
        [ObservableProperty]
        private string? _testResults;

        /// <summary>
        /// Gets or sets whether testing is in progress.
        /// </summary>
        [ObservableProperty]
        private bool _isTesting;

        /// <summary>
        /// Gets or sets whether the unsaved changes confirmation dialog is showing.
        /// </summary>
        [ObservableProperty]
        private bool _showUnsavedChangesDialog;

        /// <summary>
        /// Command to test the template.
        /// </summary>
        public IAsyncRelayCommand TestTemplateCommand { get; }

        /// <summary>
        /// Command to cancel the editor.
        /// </summary>
        public IRelayCommand CancelCommand { get; }

        /// <summary>
        /// Gets the text for the save button (depends on mode).
        /// </summary>
        public string SaveButtonText => IsEditMode ? "Save Changes" : "Create Template";
        /// <summary>
        /// Hides the base SaveCommand, so bindings to this type get the async version while code
        /// holding a ViewModelBase reference still sees the base member.
        /// </summary>
        public new IAsyncRelayCommand SaveCommand { get; }
        /// <summary>
        /// Save needs both a bank name and mapping text; whitespace-only values count as empty.
        /// Cancel also uses this value to decide whether there is work worth confirming before
        /// closing.
        /// </summary>
        public bool CanSave => !string.IsNullOrWhiteSpace(BankName) && !string.IsNullOrWhiteSpace(JsonMapping);
        /// <summary>
        /// Clears the unsaved-changes prompt and keeps the dialog open.
        /// </summary>
        public IRelayCommand ContinueEditingCommand { get; }
        /// <summary>
        /// Clears the unsaved-changes prompt and raises CancelRequested, closing without saving.
        /// </summary>
        public IRelayCommand DiscardChangesCommand { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateEditorViewModel"/> class.
        /// </summary>
        public TemplateEditorViewModel(
            BankStatementTemplateDto template,
            CreateBankStatementTemplateCommand? createCommand,
            UpdateBankStatementTemplateCommand? updateCommand,
            TestTemplateCommand testCommand,
            IFileDialogService fileDialogService)
        {
            _createCommand = createCommand;
            _updateCommand = updateCommand;
            _testCommand = testCommand;
            _fileDialogService = fileDialogService;

            // The commands are created with no can-execute predicate, so the
            // NotifyCanExecuteChanged calls below do not change whether they are enabled.
            TestTemplateCommand = new AsyncRelayCommand(TestTemplateAsync);
            CancelCommand = new RelayCommand(Cancel);
            SaveCommand = new AsyncRelayCommand(SaveAsync);
            ContinueEditingCommand = new RelayCommand(ContinueEditing);
            DiscardChangesCommand = new RelayCommand(DiscardChanges);

            // Runs after the commands exist, because setting JsonMapping and TemplateVersion
            // triggers the change handlers, which call into these commands.
            InitializeFromTemplate(template);
        }

        /// <summary>
        /// Runs on every edit of the mapping text, so the test and save buttons re-query whether
        /// they can run.
        /// </summary>
        partial void OnJsonMappingChanged(string value)
        {
            TestTemplateCommand.NotifyCanExecuteChanged();
            SaveCommand.NotifyCanExecuteChanged();
        }

        partial void OnTemplateVersionChanged(string value)
        {
            TestTemplateCommand.NotifyCanExecuteChanged();
            SaveCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// A template with no Id means create mode: it gets the version 2 default and a sample
        /// mapping, and the bank name stays empty.
        /// </summary>
        private void InitializeFromTemplate(BankStatementTemplateDto template)
        {
            // In edit mode every field is overwritten from the DTO, including the trust flag and
            // success rate.
            if (template.Id != null)
            {
                // Edit mode
                IsEditMode = true;
                BankName = template.BankName;

                // Map Status to AvailableForUse for UI: Trusted = available
                AvailableForUse = template.Status == Domain.Import.TemplateStatus.Trusted;
                // Assigned after IsEditMode is set, so SaveButtonText already reads "Save Changes"
                // when any binding refreshes.
                TemplateVersion = template.TemplateVersion;
                JsonMapping = template.JsonMapping;
                SuccessRate = template.SuccessRate;
            }
            else
            {
                // Create mode
                IsEditMode = false;
                TemplateVersion = BankStatementTemplate.TemplateVersion2;
                // Seeding the sample makes JsonMapping non-empty from the start, so in create mode
                // CanSave depends only on the bank name.
                JsonMapping = GetSampleV2Mapping();
            }
        }

        /// <summary>
        /// Completes at once and does nothing; IsTesting and TestResults are never set here.
        /// </summary>
        private Task TestTemplateAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Completes at once; SaveCompleted is never raised from here.
        /// </summary>
        private Task SaveAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The first cancel with a nonblank name and mapping only shows the prompt. A second cancel
        /// while the prompt is showing closes the dialog. With either field blank, it closes at
        /// once.
        /// </summary>
        private void Cancel()
        {
            // Checks only that both fields are filled, not whether they differ from the loaded
            // template, so an untouched edit still triggers the prompt.
            if (CanSave && !ShowUnsavedChangesDialog)
            {
                ShowUnsavedChangesDialog = true;
                return;
            }
            CancelRequested?.Invoke(this, EventArgs.Empty);
        }
        private void ContinueEditing()
        {
            ShowUnsavedChangesDialog = false;
        }

        private void DiscardChanges()
        {
            ShowUnsavedChangesDialog = false;
            CancelRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
