/*
 * A service picker dropdown that exposes its selection and three item lists as styled properties,
 * and derives section-visibility flags (recent, all, filtered, empty, has-results) from those
 * lists, the search text and the loading flag. The flags are getter-only direct properties
 * computed on every read, so the control raises their change notifications itself, in
 * UpdateSectionVisibility and whenever the filtered list's contents change. Opening the dropdown
 * and editing the search text raise DropdownOpened and SearchTextChanged, while the control itself
 * never fills or filters any list. Choosing an item writes the selection properties, closes the
 * dropdown and then raises ServiceSelected.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Services;

namespace RenlaRa.Desktop.Controls
{
    public partial class ServicePicker : UserControl
    {
        /// <summary>
        /// Two-way by default, so a bound source receives the id written by OnServiceItemSelected,
        /// ClearSelection and SetSelectedService.
        /// </summary>
        public static readonly StyledProperty<Guid?> SelectedServiceIdProperty =
            AvaloniaProperty.Register<ServicePicker, Guid?>(nameof(SelectedServiceId),
                defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

        /// <summary>
        /// This default text is the same literal ClearSelection writes back, so the reset state
        /// matches the initial state.
        /// </summary>
        public static readonly StyledProperty<string> SelectedServiceDisplayProperty =
            AvaloniaProperty.Register<ServicePicker, string>(nameof(SelectedServiceDisplay),
                "Select service...", defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public static readonly StyledProperty<string> SelectedServiceRateProperty =
            AvaloniaProperty.Register<ServicePicker, string>(nameof(SelectedServiceRate), string.Empty,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public static readonly StyledProperty<bool> HasSelectedServiceProperty =
            AvaloniaProperty.Register<ServicePicker, bool>(nameof(HasSelectedService), false,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public static readonly StyledProperty<bool> IsDropdownOpenProperty =
            AvaloniaProperty.Register<ServicePicker, bool>(nameof(IsDropdownOpen), false,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public static readonly StyledProperty<string> SearchTextProperty =
            AvaloniaProperty.Register<ServicePicker, string>(nameof(SearchText), string.Empty,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public static readonly StyledProperty<bool> IsLoadingProperty =
            AvaloniaProperty.Register<ServicePicker, bool>(nameof(IsLoading), false,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// The default collection is created once at registration, so every picker that never
        /// assigns this property reads the same instance.
        /// </summary>
        public static readonly StyledProperty<ObservableCollection<ServicePickerItemViewModel>> RecentServicesProperty =
            AvaloniaProperty.Register<ServicePicker, ObservableCollection<ServicePickerItemViewModel>>(
                nameof(RecentServices), new ObservableCollection<ServicePickerItemViewModel>(),
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public static readonly StyledProperty<ObservableCollection<ServicePickerItemViewModel>> AllServicesProperty =
            AvaloniaProperty.Register<ServicePicker, ObservableCollection<ServicePickerItemViewModel>>(
                nameof(AllServices), new ObservableCollection<ServicePickerItemViewModel>(),
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// CollectionChanged is hooked in OnPropertyChanged only after this property is assigned;
        /// items added to the default instance do not re-raise HasFilteredResults until
        /// UpdateSectionVisibility runs.
        /// </summary>
        public static readonly StyledProperty<ObservableCollection<ServicePickerItemViewModel>> FilteredServicesProperty =
            AvaloniaProperty.Register<ServicePicker, ObservableCollection<ServicePickerItemViewModel>>(
                nameof(FilteredServices), new ObservableCollection<ServicePickerItemViewModel>(),
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// Registered with a getter only and no backing field, so the value is recomputed on read
        /// and bindings learn of changes only through explicit RaisePropertyChanged calls.
        /// </summary>
        private static readonly DirectProperty<ServicePicker, bool> ShowRecentSectionProperty =
            AvaloniaProperty.RegisterDirect<ServicePicker, bool>(nameof(ShowRecentSection), o => o.ShowRecentSection);

        private static readonly DirectProperty<ServicePicker, bool> ShowAllSectionProperty =
            AvaloniaProperty.RegisterDirect<ServicePicker, bool>(nameof(ShowAllSection), o => o.ShowAllSection);

        private static readonly DirectProperty<ServicePicker, bool> ShowFilteredSectionProperty =
            AvaloniaProperty.RegisterDirect<ServicePicker, bool>(nameof(ShowFilteredSection), o => o.ShowFilteredSection);

        private static readonly DirectProperty<ServicePicker, bool> ShowEmptyStateProperty =
            AvaloniaProperty.RegisterDirect<ServicePicker, bool>(nameof(ShowEmptyState), o => o.ShowEmptyState);

        private static readonly DirectProperty<ServicePicker, bool> HasFilteredResultsProperty =
            AvaloniaProperty.RegisterDirect<ServicePicker, bool>(nameof(HasFilteredResults), o => o.HasFilteredResults);

        public event EventHandler<ServiceSelectedEventArgs>? ServiceSelected;
        public event EventHandler? CreateNewRequested;
        public event EventHandler? DropdownOpened;
        /// <summary>
        /// Carries the control's SearchText property value at the time the text box reported a
        /// change.
        /// </summary>
        public event EventHandler<string>? SearchTextChanged;

        public Guid? SelectedServiceId
        {
            get => GetValue(SelectedServiceIdProperty);
            set => SetValue(SelectedServiceIdProperty, value);
        }

        public string SelectedServiceDisplay
        {
            get => GetValue(SelectedServiceDisplayProperty);
            set => SetValue(SelectedServiceDisplayProperty, value);
        }

        public string SelectedServiceRate
        {
            get => GetValue(SelectedServiceRateProperty);
            set => SetValue(SelectedServiceRateProperty, value);
        }

        public bool HasSelectedService
        {
            get => GetValue(HasSelectedServiceProperty);
            set => SetValue(HasSelectedServiceProperty, value);
        }

        public bool IsDropdownOpen
        {
            get => GetValue(IsDropdownOpenProperty);
            set => SetValue(IsDropdownOpenProperty, value);
        }

        public string SearchText
        {
            get => GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        public bool IsLoading
        {
            get => GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public ObservableCollection<ServicePickerItemViewModel> RecentServices
        {
            get => GetValue(RecentServicesProperty);
            set => SetValue(RecentServicesProperty, value);
        }

        public ObservableCollection<ServicePickerItemViewModel> AllServices
        {
            get => GetValue(AllServicesProperty);
            set => SetValue(AllServicesProperty, value);
        }

        public ObservableCollection<ServicePickerItemViewModel> FilteredServices
        {
            get => GetValue(FilteredServicesProperty);
            set => SetValue(FilteredServicesProperty, value);
        }

        /// <summary>
        /// Whitespace-only search text counts as empty, so for SearchText "  " the recent and all
        /// sections show and the filtered section stays hidden.
        /// </summary>
        public bool ShowRecentSection => RecentServices.Count > 0 && string.IsNullOrWhiteSpace(SearchText) && !IsLoading;
        public bool ShowAllSection => AllServices.Count > 0 && string.IsNullOrWhiteSpace(SearchText) && !IsLoading;
        /// <summary>
        /// This flag ignores whether any results exist; HasFilteredResults decides between the
        /// result list and the "No services found" state.
        /// </summary>
        public bool ShowFilteredSection => !string.IsNullOrWhiteSpace(SearchText) && !IsLoading;
        /// <summary>
        /// HasFilteredResults is raised in UpdateSectionVisibility with the section flags and
        /// whenever FilteredServices changes, so its "No services found" binding follows results
        /// that arrive after the search text changed.
        /// </summary>
        public bool HasFilteredResults => FilteredServices.Count > 0;
        /// <summary>
        /// True only when both source lists are empty, the search is blank and nothing is loading,
        /// so an empty FilteredServices alone never shows this state.
        /// </summary>
        public bool ShowEmptyState => RecentServices.Count == 0 && AllServices.Count == 0 && string.IsNullOrWhiteSpace(SearchText) && !IsLoading;

        public ServicePicker()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // Moves the handler from the replaced collection to the new one, so a discarded
            // collection stops raising notifications for this control.
            if (change.Property == FilteredServicesProperty)
            {
                if (change.OldValue is ObservableCollection<ServicePickerItemViewModel> oldItems)
                    oldItems.CollectionChanged -= FilteredServices_CollectionChanged;
                if (change.NewValue is ObservableCollection<ServicePickerItemViewModel> newItems)
                    newItems.CollectionChanged += FilteredServices_CollectionChanged;
            }
        }

        private void FilteredServices_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Passes false as the old value on every change, since the flag has no stored previous
            // value to compare.
            RaisePropertyChanged(HasFilteredResultsProperty, false, HasFilteredResults);
        }

        private void PickerButton_Click(object? sender, RoutedEventArgs e)
        {
            // Toggles the dropdown; closing it through the button raises no event.
            IsDropdownOpen = !IsDropdownOpen;
            if (IsDropdownOpen)
            {
                DropdownOpened?.Invoke(this, EventArgs.Empty);
                // Runs after DropdownOpened handlers return, so the flags reflect any lists or
                // IsLoading they changed synchronously.
                UpdateSectionVisibility();
            }
        }

        private void OnServiceItemSelected(ServicePickerItemViewModel item)
        {
            // The selection properties are all written before ServiceSelected fires, so handlers
            // reading them see the new values.
            SelectedServiceId = item.Id;
            SelectedServiceDisplay = item.Name;
            SelectedServiceRate = item.FormattedRate;
            HasSelectedService = true;
            IsDropdownOpen = false;

            ServiceSelected?.Invoke(this, new ServiceSelectedEventArgs(
                item.Id,
                item.Name,
                item.DefaultRate,
                item.RateType,
                item.FormattedRate));
        }

        private void SearchTextBox_TextChanged(object? sender, TextChangedEventArgs e)
        {
            // Recomputes the flags first, then passes the SearchText property value rather than
            // reading the TextBox directly.
            UpdateSectionVisibility();
            SearchTextChanged?.Invoke(this, SearchText);
        }

        private void SearchTextBox_KeyDown(object? sender, KeyEventArgs e)
        {
            // Only Escape is handled; the event is not marked handled, so it keeps routing to
            // other handlers.
            if (e.Key == Key.Escape)
            {
                IsDropdownOpen = false;
            }
        }

        private void ServiceItem_Click(object? sender, RoutedEventArgs e)
        {
            // A click counts only when the sender is a Button whose Tag holds the item view model;
            // any other sender is ignored silently.
            if (sender is Button button && button.Tag is ServicePickerItemViewModel item)
            {
                OnServiceItemSelected(item);
            }
        }

        private void CreateNew_Click(object? sender, RoutedEventArgs e)
        {
            // The dropdown is closed before the event fires, so a handler that opens a create
            // dialog does so with the list already hidden.
            IsDropdownOpen = false;
            CreateNewRequested?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateSectionVisibility()
        {
            // Each call re-reads its getter at that moment, so the notifications reflect the
            // current lists, search text and loading flag.
            RaisePropertyChanged(ShowRecentSectionProperty, false, ShowRecentSection);
            RaisePropertyChanged(ShowAllSectionProperty, false, ShowAllSection);
            RaisePropertyChanged(ShowFilteredSectionProperty, false, ShowFilteredSection);
            RaisePropertyChanged(ShowEmptyStateProperty, false, ShowEmptyState);
            RaisePropertyChanged(HasFilteredResultsProperty, false, HasFilteredResults);
        }

        public void ClearSelection()
        {
            // Restores the initial display text and empty rate without raising ServiceSelected and
            // without changing IsDropdownOpen.
            SelectedServiceId = null;
            SelectedServiceDisplay = "Select service...";
            SelectedServiceRate = string.Empty;
            HasSelectedService = false;
        }

        public void SetSelectedService(Guid id, string name, string formattedRate)
        {
            // Sets the shown selection from outside without raising ServiceSelected or closing the
            // dropdown; default rate and rate type are not kept, unlike an item picked from the
            // list.
            SelectedServiceId = id;
            SelectedServiceDisplay = name;
            SelectedServiceRate = formattedRate;
            HasSelectedService = true;
        }
    }
}
