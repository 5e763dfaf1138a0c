/*
 * Drives the 1099 vendor summary screen: it asks the mediator for one tax year's vendor report,
 * splits the returned vendors into those at or above the editable threshold and those below it,
 * and tracks which qualifying vendors lack a tax ID. The three observable collections are the
 * shared state that every count, flag, status message, sort, CSV export and PDF payload reads, so
 * they must be refilled before any of those are used. Changing TaxYear or Threshold starts a
 * refresh, and navigating to the view starts initialization. After each load the derived
 * properties are re-announced by hand, because they do not observe the collections themselves.
 */
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Vendors.DTOs;
using RenlaRa.Application.Vendors.Queries.GetVendor1099Report;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.ViewModels.Reports;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports
{
    public partial class Report1099SummaryViewModel : ReportViewModelBase, INavigationAware
    {
        /// <summary>
        /// The initializer assigns the backing field directly, so this starting year does not run
        /// OnTaxYearChanged or start a refresh.
        /// </summary>
        [ObservableProperty]
        private int _taxYear = DateTime.Now.Year;

        /// <summary>
        /// Changing this reloads the report; the query only takes TaxYear, so the split into
        /// requiring and under-threshold vendors is redone here against this value.
        /// </summary>
        [ObservableProperty]
        private decimal _threshold = 600.00m;

        /// <summary>
        /// Raw query result; during load its vendor lists are only read, and the on-screen split
        /// lives in the collections below.
        /// </summary>
        [ObservableProperty]
        private Vendor1099ReportDto? _report;

        /// <summary>
        /// These visibility flags are only flipped by the toggle commands; loading, CSV export and
        /// PDF output ignore them and read the full collections.
        /// </summary>
        [ObservableProperty]
        private bool _showVendorsBelowThreshold = false;

        [ObservableProperty]
        private bool _showVendorsMissingTaxId = true;

        public ObservableCollection<int> AvailableYears { get; } = new();
        public ObservableCollection<Vendor1099ReportItemDto> VendorsRequiring1099 { get; } = new();
        public ObservableCollection<Vendor1099ReportItemDto> VendorsBelowThreshold { get; } = new();
        /// <summary>
        /// Filled only from vendors that reach the threshold, so a below-threshold vendor without a
        /// tax ID never appears here.
        /// </summary>
        public ObservableCollection<Vendor1099ReportItemDto> VendorsMissingTaxId { get; } = new();

        public bool HasReport => Report != null;
        public bool HasVendorsRequiring1099 => VendorsRequiring1099.Count > 0;
        public bool HasVendorsBelowThreshold => VendorsBelowThreshold.Count > 0;
        public bool HasVendorsMissingTaxId => VendorsMissingTaxId.Count > 0;
        /// <summary>
        /// Sums only vendors at or above the threshold; below-threshold amounts are left out of
        /// this on-screen figure.
        /// </summary>
        public string FormattedTotalPayments => FormatProvider.FormatCurrency(VendorsRequiring1099.Sum(v => v.TotalPayments));
        /// <summary>
        /// Uses the current culture's currency pattern, whereas the CSV export writes the threshold
        /// as invariant two-decimal text.
        /// </summary>
        public string FormattedThreshold => Threshold.ToString("C");
        public int TotalVendors1099Eligible => VendorsRequiring1099.Count;
        public int TotalVendorsRequiring1099 => VendorsRequiring1099.Count;
        public int TotalVendorsMissingTaxId => VendorsMissingTaxId.Count;

        /// <summary>
        /// Both conditions are needed: with no qualifying vendors the missing count is 0 but there
        /// is nothing to file, so the flag stays false.
        /// </summary>
        public bool IsReady1099Filing => TotalVendorsMissingTaxId == 0 && HasVendorsRequiring1099;
        public bool HasMissingTaxIdWarning => TotalVendorsMissingTaxId > 0;

        public string StatusMessage => GetStatusMessage();

        public Report1099SummaryViewModel(
            IMediator mediator,
            INavigationService navigationService,
            IDesktopSettingsService? settingsService = null,
            ICacheInvalidationService? cacheInvalidationService = null)
            : base(mediator, navigationService, settingsService, cacheInvalidationService)
        {
            ReportTitle = "1099 Vendor Summary";
            InitializeAvailableYears();

            // If no filter has FilterValue "Business", FirstOrDefault leaves the selection null;
            // the lock flag is set either way.
            SelectedBusinessTypeFilter = BusinessTypeFilters.FirstOrDefault(f => f.FilterValue == "Business");
            IsBusinessTypeFilterLocked = true;
        }

        partial void OnTaxYearChanged(int value)
        {
            // The refresh task is discarded so the setter returns at once; the new year is already
            // stored, so the load queries with it.
            _ = RefreshDataAsync();
        }

        partial void OnThresholdChanged(decimal value)
        {
            // A full refresh is started even though only the local split depends on the threshold,
            // because that split is done only inside the load.
            _ = RefreshDataAsync();
        }

        private void InitializeAvailableYears()
        {
            AvailableYears.Clear();
            var currentYear = DateTime.Now.Year;
            // With current year Y this adds Y, Y-1, down to Y-5: six years, newest first. The
            // Clear above keeps a second call from duplicating them.
            for (int i = currentYear; i >= currentYear - 5; i--)
            {
                AvailableYears.Add(i);
            }
        }

        /// <summary>
        /// Checks run in priority order: no report, then nothing to file, then missing tax IDs,
        /// then ready. For example, 4 requiring vendors with 1 lacking an ID give the missing-ID
        /// message, not the ready one.
        /// </summary>
        private string GetStatusMessage()
        {
            if (!HasReport)
                return "Loading report...";

            if (TotalVendorsRequiring1099 == 0)
                return "No vendors require 1099 forms this year.";

            if (TotalVendorsMissingTaxId > 0)
                return $"{TotalVendorsMissingTaxId} vendor(s) require Tax ID before 1099 forms can be filed.";

            return $"Ready to file {TotalVendorsRequiring1099} 1099 form(s).";
        }

        public void OnNavigatedTo(object? parameter)
        {
            // Discarded so navigation is not held up while the report loads.
            _ = InitializeAsync();
        }

        public void OnNavigatedFrom() { }

        protected override async Task LoadReportDataAsync()
        {
            var query = new GetVendor1099ReportQuery(TaxYear);
            var report = await Mediator.Send(query);

            Report = report;

            // Cleared before refilling so repeated loads after year or threshold changes do not
            // pile up duplicate rows.
            VendorsRequiring1099.Clear();
            VendorsBelowThreshold.Clear();
            VendorsMissingTaxId.Clear();

            // Both query lists are merged and re-split by the local Threshold, so the list a
            // vendor arrived in does not matter. With Threshold 600, a vendor at exactly 600.00 is
            // requiring (>=), one at 599.99 is below, and one at 650 without a tax ID lands in
            // both requiring and missing.
            foreach (var vendor in Report.RequiringVendors.Concat(Report.UnderThresholdVendors))
            {
                if (vendor.TotalPayments >= Threshold)
                {
                    VendorsRequiring1099.Add(vendor);
                    if (!vendor.HasTaxId)
                    {
                        VendorsMissingTaxId.Add(vendor);
                    }
                }
                else
                {
                    VendorsBelowThreshold.Add(vendor);
                }
            }

            // Changes to the collections raise no notifications for these derived names, so
            // without this call bindings would keep showing the previous counts and messages.
            NotifyComputedPropertiesChanged();
        }

        protected override void UpdateReportSubtitle()
        {
            // For example, with threshold 600 under a US English culture this reads "Tax Year Y -
            // Threshold: $600.00".
            ReportSubtitle = $"Tax Year {TaxYear} - Threshold: {Threshold:C}";
        }

        private void NotifyComputedPropertiesChanged()
        {
            OnPropertyChanged(nameof(HasReport));
            OnPropertyChanged(nameof(HasVendorsRequiring1099));
            OnPropertyChanged(nameof(HasVendorsBelowThreshold));
            OnPropertyChanged(nameof(HasVendorsMissingTaxId));
            OnPropertyChanged(nameof(FormattedTotalPayments));
            OnPropertyChanged(nameof(FormattedThreshold));
            OnPropertyChanged(nameof(TotalVendors1099Eligible));
            OnPropertyChanged(nameof(TotalVendorsRequiring1099));
            OnPropertyChanged(nameof(TotalVendorsMissingTaxId));
            OnPropertyChanged(nameof(IsReady1099Filing));
            OnPropertyChanged(nameof(HasMissingTaxIdWarning));
            OnPropertyChanged(nameof(StatusMessage));
        }

        protected override void ApplyCurrentSort()
        {
            // The key selector maps the bound column name to a value. Unknown names fall back to
            // Name, and a null MaskedTaxId becomes empty text. The final delegate supplies a
            // TotalPayments-descending ordering.
            SortCollection(VendorsRequiring1099, SortColumn, SortAscending,
                (item, col) => col switch
                {
                    "Name" => item.Name,
                    "MaskedTaxId" => item.MaskedTaxId ?? string.Empty,
                    "TotalPayments" => item.TotalPayments,
                    _ => item.Name
                },
                items => items.OrderByDescending(x => x.TotalPayments));

            // This table has no MaskedTaxId mapping, so that column name sorts these rows by Name
            // while the requiring table sorts them by ID.
            SortCollection(VendorsBelowThreshold, SortColumn, SortAscending,
                (item, col) => col switch
                {
                    "Name" => item.Name,
                    "TotalPayments" => item.TotalPayments,
                    _ => item.Name
                },
                items => items.OrderByDescending(x => x.TotalPayments));
        }

        protected override void RestoreDefaultSort()
        {
            // Restore the query-time default ordering for both collections:
            // requiring vendors → highest totalPayments first;
            // below-threshold vendors → highest totalPayments first.
            SortCollection(VendorsRequiring1099, null, true,
                (_, _) => null,
                items => items.OrderByDescending(x => x.TotalPayments));

            SortCollection(VendorsBelowThreshold, null, true,
                (_, _) => null,
                items => items.OrderByDescending(x => x.TotalPayments));
        }

        [RelayCommand]
        private void ToggleVendorsBelowThreshold()
        {
            ShowVendorsBelowThreshold = !ShowVendorsBelowThreshold;
        }

        [RelayCommand]
        private void ToggleVendorsMissingTaxId()
        {
            ShowVendorsMissingTaxId = !ShowVendorsMissingTaxId;
        }

        [RelayCommand]
        private void NavigateToVendors()
        {
            NavigationService?.NavigateTo("Vendors", null);
        }

        [RelayCommand]
        private void EditVendor(Vendor1099ReportItemDto vendor)
        {
            // Same target as NavigateToVendors, but passes the vendor's Id as the navigation
            // parameter.
            NavigationService?.NavigateTo("Vendors", vendor.Id);
        }

        /// <summary>
        /// Only CSV is handled here; every other format, or a null Report, goes to the base export.
        /// </summary>
        protected override async Task PerformExportAsync(ExportFormat format)
        {
            if (format == ExportFormat.Csv && Report != null)
            {
                var sb = new StringBuilder();
                sb.AppendLine($"1099 Vendor Summary - Tax Year {TaxYear}");
                // Invariant F2 writes a period decimal separator and no currency symbol, so 600
                // becomes 600.00 in any culture and does not add stray commas to the columns.
                sb.AppendLine(FormattableString.Invariant($"Threshold: {Threshold:F2}"));
                sb.AppendLine();
                sb.AppendLine("Vendors Requiring 1099");
                sb.AppendLine("Vendor Name,Tax ID,Total Payments,Has Tax ID,Ready");

                foreach (var v in VendorsRequiring1099)
                {
                    // Name and masked ID are quoted, with embedded quotes doubled (Ab"c becomes
                    // "Ab""c"), so commas inside them stay in one field. A null value writes an
                    // empty quoted field, and the booleans print as True or False.
                    sb.AppendLine(FormattableString.Invariant($"\"{v.Name?.Replace("\"", "\"\"")}\",\"{v.MaskedTaxId?.Replace("\"", "\"\"")}\",{v.TotalPayments:F2},{v.HasTaxId},{v.IsReady}"));
                }

                sb.AppendLine();
                // The below-threshold section is left out entirely when empty, while the requiring
                // header is always written even with no rows.
                if (VendorsBelowThreshold.Count > 0)
                {
                    sb.AppendLine("Vendors Below Threshold");
                    sb.AppendLine("Vendor Name,Total Payments");
                    foreach (var v in VendorsBelowThreshold)
                    {
                        sb.AppendLine(FormattableString.Invariant($"\"{v.Name?.Replace("\"", "\"\"")}\",{v.TotalPayments:F2}"));
                    }
                }

                var desktopPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RenlaRa", "Reports");
                Directory.CreateDirectory(desktopPath);
                // There is one file name per tax year, so exporting the same year again overwrites
                // the earlier file.
                var fileName = $"1099_Summary_{TaxYear}.csv";
                var filePath = Path.Combine(desktopPath, fileName);

                await File.WriteAllTextAsync(filePath, sb.ToString());

                // UseShellExecute hands the path to the operating system shell, which opens it
                // with whatever application is associated with .csv files.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            }
            else
            {
                await base.PerformExportAsync(format);
            }
        }

        [RelayCommand]
        private async Task Generate1099FormsAsync()
        {
            // Refuses unless at least one vendor requires a form and none of those vendors lacks a
            // tax ID; the problem is reported through SetError, not thrown.
            if (!IsReady1099Filing)
            {
                SetError("Cannot generate 1099 forms. Please ensure all vendors have Tax IDs on file.");
                return;
            }

            try
            {
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                SetError($"Failed to generate 1099 forms: {ex.Message}");
            }
        }

        protected override byte[]? GeneratePdfBytes()
        {
            // Without a loaded report there is nothing to print, so null is returned instead of an
            // empty document.
            if (Report == null)
                return null;

            // This sum is added to the requiring sum, so the PDF total covers every listed vendor,
            // unlike FormattedTotalPayments on screen.
            var belowThresholdTotal = VendorsBelowThreshold.Sum(v => v.TotalPayments);

            // Requiring vendors are listed first, then below-threshold ones. Each row's
            // Requires1099 compares against the same Threshold used at load, so it matches the
            // collection the row came from.
            var documentData = new Vendor1099ReportData
            {
                Title = "1099 Vendor Summary",
                TaxYear = TaxYear,
                Threshold = Threshold,
                Vendors = VendorsRequiring1099.Concat(VendorsBelowThreshold).Select(v => new Vendor1099Data
                {
                    VendorName = v.Name,
                    TaxId = v.MaskedTaxId,
                    TotalPayments = v.TotalPayments,
                    Requires1099 = v.TotalPayments >= Threshold
                }).ToList(),
                TotalPayments = VendorsRequiring1099.Sum(v => v.TotalPayments) + belowThresholdTotal
            };

            // ReportCompanyName comes from the base view model and is handed to the document
            // together with the data.
            var document = new Vendor1099ReportDocument(documentData, ReportCompanyName);
            return document.GeneratePdf();
        }
    }
}
