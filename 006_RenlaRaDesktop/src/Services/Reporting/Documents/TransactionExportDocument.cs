/*
 * Renders a transaction list as a landscape PDF table with QuestPDF. ComposeContent defines the
 * columns, then a header row, then one banded row per transaction, then a total row. Every section
 * is gated by the same TransactionExportData flags: ShowAccountColumn, ShowMemoColumn,
 * UseDebitCreditMode and ShowBalanceColumn. The static helpers style individual cells, and money
 * cells pass a sign hint to ReportStyles. QuestPDF fills table cells left to right, row after row,
 * so each section must add its cells in the same order and count as the column definitions.
 */
using System;
using System.Linq;
using RenlaRa.Desktop.Services.Export;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Report document for exporting transaction lists to PDF.
/// </summary>
public class TransactionExportDocument : BaseReportDocument
{
    /// <summary>
    /// Source of the title, subtitle, column flags and rows; every part of the document reads from
    /// it.
    /// </summary>
    private readonly TransactionExportData _data;

    public override string Title => _data.Title;
    public override string Subtitle => _data.Subtitle;

    // Default to landscape for transactions as they need more horizontal space
    public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

    /// <summary>
    /// companyName is handed to the base document unchanged; the data object is stored without
    /// checks.
    /// </summary>
    public TransactionExportDocument(TransactionExportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Table(table =>
        {
            // Build column definitions based on what columns we need
            table.ColumnsDefinition(columns =>
            {
                // Constant columns keep a fixed width, and relative columns share what remains by
                // weight. For example, with account and memo shown, the weights are 1.5+3+2+2=8.5,
                // so Payee gets 3/8.5 of the remaining width.
                columns.ConstantColumn(75); // Date
                columns.ConstantColumn(55); // Check #

                if (_data.ShowAccountColumn)
                    columns.RelativeColumn(1.5f); // Account

                columns.RelativeColumn(3f); // Payee
                columns.RelativeColumn(2f); // Category

                if (_data.ShowMemoColumn)
                    columns.RelativeColumn(2f); // Memo

                if (_data.UseDebitCreditMode)
                {
                    columns.ConstantColumn(85); // Charge
                    columns.ConstantColumn(85); // Credit
                }
                else
                {
                    columns.ConstantColumn(85); // Amount
                }

                if (_data.ShowBalanceColumn)
                    columns.ConstantColumn(85); // Balance
            });

            // Header row
            table.Header(header =>
            {
                // The header cells mirror the column definitions one for one; adding a column in
                // one place but not the other shifts every later cell.
                AddHeaderCell(header.Cell(), "Date");
                AddHeaderCell(header.Cell(), "Check #");

                if (_data.ShowAccountColumn)
                    AddHeaderCell(header.Cell(), "Account");

                AddHeaderCell(header.Cell(), "Payee");
                AddHeaderCell(header.Cell(), "Category");

                if (_data.ShowMemoColumn)
                    AddHeaderCell(header.Cell(), "Memo");

                if (_data.UseDebitCreditMode)
                {
                    AddHeaderCell(header.Cell(), "Charge", true);
                    AddHeaderCell(header.Cell(), "Credit", true);
                }
                else
                {
                    AddHeaderCell(header.Cell(), "Amount", true);
                }

                if (_data.ShowBalanceColumn)
                    AddHeaderCell(header.Cell(), "Balance", true);
            });

            // Data rows with alternating row banding
            bool isAlternate = false;
            // Each row must emit exactly one cell per defined column. With every optional column
            // on and debit/credit mode, that is 9 cells.
            foreach (var row in _data.Rows)
            {
                // The first row is transparent and the second is banded, because the flag flips at
                // the end of each row.
                var bgColor = isAlternate
                    ? Color.FromHex(ReportStyles.AlternateRowBg)
                    : Colors.Transparent;

                // Date
                AddDataCell(table.Cell(), ReportStyles.FormatDate(row.Date), bgColor);

                // Check Number
                AddDataCell(table.Cell(), row.CheckNumber ?? "", bgColor);

                // Account (optional)
                if (_data.ShowAccountColumn)
                    AddDataCell(table.Cell(), row.AccountName ?? "", bgColor);

                // Payee (takes more space)
                AddDataCell(table.Cell(), row.Payee, bgColor);

                // Category
                AddDataCell(table.Cell(), row.Category ?? "", bgColor);

                // Memo (optional)
                if (_data.ShowMemoColumn)
                {
                    AddDataCell(table.Cell(), row.Memo ?? "", bgColor);
                }

                // Amount/Debit/Credit
                if (_data.UseDebitCreditMode)
                {
                    // In debit/credit mode: amounts shown as positive but positioned in correct column
                    if (row.Amount < 0)
                    {
                        // A negative amount goes into Charge as its absolute value, with
                        // isNegativeContext forcing negative styling. For example, -42.50 shows
                        // 42.50 under Charge and leaves Credit blank.
                        AddMoneyCell(table.Cell(), Math.Abs(row.Amount), bgColor, isNegativeContext: true);
                        AddDataCell(table.Cell(), "", bgColor, alignRight: true); // Empty credit cell
                    }
                    else
                    {
                        // Zero and positive amounts land in Credit, so a zero amount counts as a
                        // credit.
                        AddDataCell(table.Cell(), "", bgColor, alignRight: true); // Empty debit cell
                        AddMoneyCell(table.Cell(), row.Amount, bgColor, isNegativeContext: false);
                    }
                }
                else
                {
                    // In single-amount mode the signed value is shown, and negativity is inferred
                    // from its sign.
                    AddMoneyCell(table.Cell(), row.Amount, bgColor);
                }

                // Balance
                if (_data.ShowBalanceColumn)
                {
                    // A null running balance still adds a blank cell, so the row keeps its cell
                    // count and later rows stay aligned.
                    if (row.RunningBalance.HasValue)
                    {
                        AddMoneyCell(table.Cell(), row.RunningBalance.Value, bgColor);
                    }
                    else
                    {
                        AddDataCell(table.Cell(), "", bgColor, alignRight: true);
                    }
                }

                isAlternate = !isAlternate;
            }

            // Total row
            var total = _data.Rows.Sum(r => r.Amount);

            // Calculate column span for total label
            uint totalLabelSpan = 2; // Date + Check #
            // The label spans every text column left of the money columns: 2, plus 1 for account,
            // plus 2, plus 1 for memo, giving 4 to 6. With account on and memo off it spans 5.
            if (_data.ShowAccountColumn) totalLabelSpan++;
            totalLabelSpan += 2; // Payee + Category (base columns)
            if (_data.ShowMemoColumn) totalLabelSpan++;

            // The total row reuses the header background so it reads as a footer band.
            var totalBgColor = Color.FromHex(ReportStyles.HeaderBackground);

            // The label counts all rows, including zero-amount ones.
            table.Cell()
                .ColumnSpan(totalLabelSpan)
                .Background(totalBgColor)
                .BorderTop(1)
                .BorderColor(Color.FromHex(ReportStyles.PrimaryColor))
                .Padding(6)
                .AlignRight()
                .Text($"Total ({_data.Rows.Count} transactions)")
                .Bold()
                .FontSize(9)
                .FontColor(ReportStyles.PrimaryColor);

            if (_data.UseDebitCreditMode)
            {
                // Show debit and credit totals
                var debitTotal = _data.Rows.Where(r => r.Amount < 0).Sum(r => Math.Abs(r.Amount));
                // Totals follow the same split as the rows: zero goes to credit, and debits are
                // summed as positives. Amounts -10, -5 and 20 give debit 15 and credit 20.
                var creditTotal = _data.Rows.Where(r => r.Amount >= 0).Sum(r => r.Amount);

                AddTotalCell(table.Cell(), debitTotal, totalBgColor, isNegativeContext: true);
                AddTotalCell(table.Cell(), creditTotal, totalBgColor, isNegativeContext: false);
            }
            else
            {
                // The signed net of all amounts; negatives reduce it.
                AddTotalCell(table.Cell(), total, totalBgColor);
            }

            // A filler cell completes the total row under Balance, since no balance total is
            // computed.
            if (_data.ShowBalanceColumn)
            {
                // Empty cell under balance column
                table.Cell()
                    .Background(totalBgColor)
                    .BorderTop(1)
                    .BorderColor(Color.FromHex(ReportStyles.PrimaryColor))
                    .Padding(6)
                    .Text("");
            }
        });
    }

    private static void AddTotalCell(QuestPDF.Infrastructure.IContainer cell, decimal amount, Color bgColor, bool? isNegativeContext = null)
    {
        // An explicit context overrides sign detection; when it is null, negativity comes from
        // amount < 0.
        bool isNegative = isNegativeContext ?? (amount < 0);

        cell
            .Background(bgColor)
            .BorderTop(1)
            .BorderColor(Color.FromHex(ReportStyles.PrimaryColor))
            .Padding(6)
            .AlignRight()
            .Text(text =>
            {
                var span = text.Span(ReportStyles.FormatCurrency(amount, showSign: true));
                // MoneyValue receives -1 or 1 as a sign hint for styling the span, and the result
                // is bolded to set totals apart from data rows.
                ReportStyles.MoneyValue(span, isNegative ? -1 : 1).Bold();
            });
    }

    private static void AddHeaderCell(QuestPDF.Infrastructure.IContainer cell, string text, bool alignRight = false)
    {
        var container = cell
            .Background(Color.FromHex(ReportStyles.HeaderBackground))
            .BorderBottom(1)
            .BorderColor(Color.FromHex(ReportStyles.PrimaryColor))
            .Padding(6);

        // Money headers are right-aligned to line up with the right-aligned values below them.
        if (alignRight)
            container = container.AlignRight();

        container
            .Text(text)
            .Bold()
            .FontSize(9)
            .FontColor(ReportStyles.PrimaryColor);
    }

    private static void AddDataCell(QuestPDF.Infrastructure.IContainer cell, string text, Color bgColor, bool alignRight = false)
    {
        var container = cell
            .Background(bgColor)
            .Padding(6);

        // Blank placeholder cells in money columns pass alignRight to match their column, although
        // they show no text.
        if (alignRight)
            container = container.AlignRight();

        container
            .Text(text)
            .FontSize(10);
    }

    private static void AddMoneyCell(QuestPDF.Infrastructure.IContainer cell, decimal amount, Color bgColor, bool? isNegativeContext = null)
    {
        // Same sign rule as AddTotalCell, but without the top border or bold weight used in the
        // total row.
        bool isNegative = isNegativeContext ?? (amount < 0);

        cell
            .Background(bgColor)
            .Padding(6)
            .AlignRight()
            .Text(text =>
            {
                ReportStyles.MoneyValue(text.Span(ReportStyles.FormatCurrency(amount, showSign: true)), isNegative ? -1 : 1);
            });
    }
}
