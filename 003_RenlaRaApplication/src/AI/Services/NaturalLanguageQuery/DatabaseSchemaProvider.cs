/*
 * Supplies a fixed, hand-written description of the data tables as one block of SQL-style text.
 * The text includes column notes, numeric enum codes and sample queries written with SQLite date
 * functions such as date('now') and strftime. All of it lives in a single compile-time constant,
 * and the one public method returns it unchanged, so there is no database access, caching or
 * per-call state. Guidance lines inside the text, such as which table to use for which kind of
 * user question, are aimed at whoever turns a question into SQL. Keeping the text accurate is
 * manual: a change to tables, columns or stored enum numbers has to be mirrored here by editing
 * the string and rebuilding.
 */
namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Holds no instance state beyond the shared constant, so every instance returns identical text and
/// construction needs no arguments or setup.
/// </summary>
public class DatabaseSchemaProvider : IDatabaseSchemaProvider
{
    /// <summary>
    /// Raw string literal: the indentation of the closing triple quote is stripped from every line,
    /// and a content line indented less than it fails to compile, so added lines need at least
    /// eight leading spaces; quotes need no escaping and, with no $ prefix, braces stay literal.
    /// The budget sample depends on expenses being negative: a 500 allocation with -320 spent gives
    /// Remaining 500 + (-320) = 180, and a category with no matching rows keeps 500 because the
    /// LEFT JOIN keeps it and COALESCE turns the empty sum into 0.
    /// </summary>
    private const string SimplifiedSchema = """
        -- Transactions: Financial transactions (expenses, income, transfers)
        -- This is the main table for transaction queries
        CREATE TABLE Transactions (
            Id TEXT PRIMARY KEY,
            AccountId TEXT NOT NULL,          -- Foreign key to Accounts
            Date TEXT NOT NULL,               -- Format: YYYY-MM-DD
            Amount REAL NOT NULL,             -- Negative = expense, Positive = income
            CurrencyCode TEXT DEFAULT 'USD',  -- Currency code (USD, EUR, etc.)
            PayeeDisplayName TEXT,            -- Merchant/payee name (cleaned up)
            PayeeOriginalName TEXT,           -- Original raw payee from bank
            Memo TEXT,                        -- Transaction notes
            CheckNumber TEXT,
            Status TEXT,                      -- Pending, Downloaded, Cleared, Reconciled, Void, Excluded
            CategoryId TEXT,                  -- Foreign key to Categories (NULL if uncategorized)
            BusinessType TEXT,                -- Personal, Business, Mixed
            TransactionCode TEXT              -- Debit, Credit, Check, Transfer, etc.
        );

        -- Accounts: Bank accounts, credit cards, investment accounts, etc.
        CREATE TABLE Accounts (
            Id TEXT PRIMARY KEY,
            Name TEXT NOT NULL,               -- Account name (e.g., "Chase Checking")
            AccountType TEXT NOT NULL,        -- Checking, Savings, CreditCard, Investment, etc.
            FinancialClass TEXT,              -- Asset or Liability
            CurrentBalance REAL,              -- Current balance
            CurrencyCode TEXT DEFAULT 'USD',  -- Currency code
            Status TEXT,                      -- Active, Closed, Archived
            UsageType TEXT                    -- Personal, Business, Both
        );

        -- Categories: Expense and income categories
        CREATE TABLE Categories (
            Id TEXT PRIMARY KEY,
            Name TEXT NOT NULL,               -- Category name (e.g., "Groceries")
            ParentId TEXT,                    -- Parent category ID for subcategories
            Type TEXT NOT NULL                -- Expense, Income, or Transfer
        );

        -- TransactionSplits: Split transactions across multiple categories
        CREATE TABLE TransactionSplits (
            Id TEXT PRIMARY KEY,
            TransactionId TEXT NOT NULL,      -- Parent transaction
            Amount REAL NOT NULL,             -- Split amount
            CurrencyCode TEXT DEFAULT 'USD',  -- Currency code
            CategoryId TEXT,
            Memo TEXT
        );

        -- AmazonOrders: Imported Amazon order data for matching with bank transactions
        -- Use this table when user asks about Amazon purchases, spending, or orders
        CREATE TABLE AmazonOrders (
            Id TEXT PRIMARY KEY,
            OrderId TEXT NOT NULL,            -- Amazon Order ID (e.g., "114-1234567-8901234")
            OrderDate TEXT NOT NULL,          -- Date order was placed (YYYY-MM-DD)
            ShipDate TEXT NOT NULL,           -- Date shipped (YYYY-MM-DD)
            SubTotal REAL NOT NULL,           -- Item subtotal before tax/shipping
            ShippingTotal REAL NOT NULL,      -- Shipping cost
            TaxTotal REAL NOT NULL,           -- Tax amount
            GrandTotal REAL NOT NULL,         -- Total amount paid
            PaymentMethod TEXT,               -- Payment method used
            CardLast4 TEXT,                   -- Last 4 digits of card
            ShipTo TEXT,                      -- Recipient name
            Status INTEGER,                   -- Order status
            MatchStatus INTEGER,              -- Whether matched to bank transaction
            MatchedTransactionId TEXT         -- Foreign key to matched Transaction
        );

        -- AmazonOrderItems: Individual items within an Amazon order
        CREATE TABLE AmazonOrderItems (
            Id TEXT PRIMARY KEY,
            OrderId TEXT NOT NULL,            -- Foreign key to AmazonOrders
            Title TEXT NOT NULL,              -- Product title/name
            Quantity INTEGER NOT NULL,        -- Quantity ordered
            UnitPrice REAL NOT NULL,          -- Price per unit
            TotalPrice REAL NOT NULL,         -- Quantity * UnitPrice
            Category TEXT,                    -- Amazon product category
            ASIN TEXT                         -- Amazon product identifier
        );

        -- Budgets: Budget plans for tracking spending goals
        -- Use this table for questions about budgets, spending limits, or financial goals
        CREATE TABLE Budgets (
            Id TEXT PRIMARY KEY,
            Name TEXT NOT NULL,               -- Budget name (e.g., "2026 Monthly Budget")
            Year INTEGER NOT NULL,            -- Budget year (e.g., 2026)
            Description TEXT,                 -- Optional notes
            IsActive INTEGER NOT NULL,        -- 1 = active, 0 = inactive
            CurrencyCode TEXT DEFAULT 'USD'   -- Currency code
        );

        -- BudgetCategories: Budget allocations per category
        -- Each row is a monthly budget amount for a specific spending category
        -- To compare budget vs actual: JOIN with Transactions grouped by CategoryId
        CREATE TABLE BudgetCategories (
            Id TEXT PRIMARY KEY,
            BudgetId TEXT NOT NULL,           -- Foreign key to Budgets
            CategoryId TEXT NOT NULL,         -- Foreign key to Categories
            CategoryName TEXT NOT NULL,       -- Category name (denormalized for display)
            Amount REAL NOT NULL,             -- Monthly budgeted amount
            AllowRollover INTEGER DEFAULT 0,  -- 1 = unused budget rolls to next month
            RolloverAmount REAL DEFAULT 0,    -- Accumulated rollover from previous months
            AlertThreshold REAL,              -- Alert when spending reaches this % (e.g., 0.80 = 80%)
            AlertOnExceed INTEGER DEFAULT 0   -- 1 = alert when budget exceeded
        );

        -- BUDGET QUERY EXAMPLES:
        -- To get budget vs actual for current month:
        --   SELECT bc.CategoryName, bc.Amount as Budgeted,
        --          COALESCE(SUM(t.Amount), 0) as Spent,
        --          bc.Amount + COALESCE(SUM(t.Amount), 0) as Remaining
        --   FROM BudgetCategories bc
        --   JOIN Budgets b ON bc.BudgetId = b.Id
        --   LEFT JOIN Transactions t ON t.CategoryId = bc.CategoryId
        --        AND t.Date >= date('now', 'start of month')
        --        AND t.Amount < 0
        --   WHERE b.Year = strftime('%Y', 'now') AND b.IsActive = 1
        --   GROUP BY bc.Id
        -- Note: Transactions.Amount is negative for expenses, so add to get remaining

        -- Invoices: Customer invoices for tracking receivables
        -- Use this table for questions about unpaid invoices, client payments, revenue
        CREATE TABLE Invoices (
            Id TEXT PRIMARY KEY,
            InvoiceNumber TEXT NOT NULL,      -- e.g., "INV-001"
            CustomerId TEXT,                   -- Foreign key to Customers
            Status TEXT NOT NULL,              -- Draft, Sent, Viewed, PartiallyPaid, Paid, Overdue, Cancelled
            IssueDate TEXT NOT NULL,           -- Date invoice created (YYYY-MM-DD)
            DueDate TEXT NOT NULL,             -- Payment due date
            SentDate TEXT,                     -- When sent to customer
            PaidDate TEXT,                     -- When fully paid
            Subtotal REAL NOT NULL,            -- Before tax
            TaxAmount REAL,                    -- Tax total
            Total REAL NOT NULL,               -- Grand total
            AmountPaid REAL DEFAULT 0,         -- Amount received so far
            Notes TEXT,
            CustomerReference TEXT             -- PO number, etc.
        );

        -- InvoiceLineItems: Individual items on an invoice
        CREATE TABLE InvoiceLineItems (
            Id TEXT PRIMARY KEY,
            InvoiceId TEXT NOT NULL,           -- Foreign key to Invoices
            LineNumber INTEGER NOT NULL,
            Description TEXT NOT NULL,         -- Service/product description
            Quantity REAL NOT NULL,
            Rate REAL NOT NULL,                -- Price per unit
            Amount REAL NOT NULL,              -- Quantity * Rate
            CategoryId TEXT,                   -- Foreign key to Categories
            InstallmentRunId TEXT,             -- Set when the line bills one installment of a prepaid amount
                                               -- (matches RecurringInvoiceLineItems.InstallmentRunId)
            InstallmentNumber INTEGER          -- Which installment of that run (1-based), e.g. 3 of 12
        );

        -- RecurringInvoiceLineItems: Template lines copied onto each invoice a recurring schedule generates
        CREATE TABLE RecurringInvoiceLineItems (
            Id TEXT PRIMARY KEY,
            RecurringInvoiceId TEXT NOT NULL,  -- Foreign key to RecurringInvoices
            LineNumber INTEGER NOT NULL,
            Description TEXT NOT NULL,
            Quantity REAL NOT NULL,
            Rate REAL NOT NULL,                -- For installment lines, the regular monthly installment amount
            CategoryId TEXT,                   -- Foreign key to Categories
            InstallmentRunId TEXT,             -- Non-null when the line bills a prepaid amount in installments
            InstallmentTotal REAL,             -- Full prepaid amount spread across the run
            InstallmentCount INTEGER,          -- Number of installments in the run
            InstallmentAppendCounter INTEGER,  -- 1 = invoice text ends with "(n of N)"
            InstallmentWarningDismissed INTEGER NOT NULL -- 1 = user dismissed the "run finished, renew?" warning
        );
        -- Installments billed so far for a run (cancelled/voided invoices don't count):
        --   SELECT COUNT(*) FROM InvoiceLineItems li JOIN Invoices i ON li.InvoiceId = i.Id
        --   WHERE li.InstallmentRunId = '<run id>' AND i.Status <> 'Cancelled'

        -- InvoicePayments: Individual payments received against an invoice
        -- Use this table for questions about payment history, partial payments, or payment methods
        CREATE TABLE InvoicePayments (
            Id TEXT PRIMARY KEY,
            InvoiceId TEXT NOT NULL,           -- Foreign key to Invoices
            PaymentDate TEXT NOT NULL,         -- Date payment was received (YYYY-MM-DD)
            Amount REAL NOT NULL,              -- Amount paid
            Method INTEGER NOT NULL,           -- Payment method enum (Cash, Check, CreditCard, BankTransfer, etc.)
            ReferenceNumber TEXT,              -- Check number, transaction ID, etc.
            LinkedTransactionId TEXT,          -- Foreign key to Transactions (if matched)
            LinkedSplitId TEXT,                -- Foreign key to TransactionSplits (if matched to a split)
            Notes TEXT,                        -- Payment notes
            RecordedAt TEXT NOT NULL           -- When this payment record was created
        );

        -- RecurringInvoices: Schedules that generate invoices automatically on a cadence
        -- Use this table for questions about recurring billing, retainers, or what will be billed next
        CREATE TABLE RecurringInvoices (
            Id TEXT PRIMARY KEY,
            CustomerId TEXT NOT NULL,          -- Foreign key to Customers
            Name TEXT NOT NULL,                -- Schedule name, e.g. "Monthly Retainer"
            Frequency INTEGER NOT NULL,        -- 0=Daily, 1=Weekly, 2=BiWeekly, 3=Monthly, 4=Quarterly, 5=Annually, 6=OneTime
            Interval INTEGER NOT NULL,         -- Repeat every N periods
            Status INTEGER NOT NULL,           -- 0=Active, 1=Paused, 2=Completed, 3=Cancelled
            StartDate TEXT NOT NULL,           -- YYYY-MM-DD
            EndDate TEXT,                      -- Optional end date
            EndAfterOccurrences INTEGER,       -- Optional occurrence limit
            DayOfMonth INTEGER,                -- 1-31, or -1 for last day of month
            NextGenerationDate TEXT NOT NULL,  -- Date the next invoice will be created
            LastGeneratedDate TEXT,            -- Date the last invoice was created
            GeneratedCount INTEGER NOT NULL,   -- How many invoices this schedule has produced
            SendMode INTEGER NOT NULL,         -- 0=Manual, 1=OnGeneration, 2=DaysAfterGeneration
            SendOffsetDays INTEGER NOT NULL,   -- Days after generation to send (only when SendMode=2)
            PaymentTermsDays INTEGER NOT NULL  -- Days until the generated invoice is due
        );

        -- ScheduledInvoiceSends: Queue of invoice deliveries produced by recurring schedules
        -- Use this table for questions about invoices waiting to be emailed or deliveries that failed
        CREATE TABLE ScheduledInvoiceSends (
            Id TEXT PRIMARY KEY,
            InvoiceId TEXT NOT NULL,           -- Foreign key to Invoices
            RecurringInvoiceId TEXT NOT NULL,  -- Foreign key to RecurringInvoices
            RecipientEmail TEXT NOT NULL,      -- Where the invoice will be emailed
            DueDate TEXT NOT NULL,             -- Date the delivery is queued for (YYYY-MM-DD)
            Status INTEGER NOT NULL,           -- 0=Pending, 1=Sent, 2=Failed, 3=Cancelled
            AttemptCount INTEGER NOT NULL,     -- Send attempts made (max 3)
            LastAttemptAt TEXT,                -- When the last attempt ran
            LastError TEXT,                    -- Failure detail from the last attempt
            SentAt TEXT                        -- When delivery succeeded
        );

        -- INVOICE QUERY EXAMPLES:
        -- Unpaid invoices: SELECT * FROM Invoices WHERE Status NOT IN ('Paid', 'Cancelled')
        -- Overdue: SELECT * FROM Invoices WHERE Status = 'Overdue' OR (DueDate < date('now') AND Status NOT IN ('Paid', 'Cancelled'))
        -- Total outstanding: SELECT SUM(Total - AmountPaid) FROM Invoices WHERE Status NOT IN ('Paid', 'Cancelled')
        -- Payments for an invoice: SELECT * FROM InvoicePayments WHERE InvoiceId = '<id>' ORDER BY PaymentDate
        -- Active recurring schedules: SELECT * FROM RecurringInvoices WHERE Status = 0 ORDER BY NextGenerationDate
        -- Overdue generation: SELECT * FROM RecurringInvoices WHERE Status = 0 AND NextGenerationDate < date('now')
        -- Invoices waiting to be emailed: SELECT * FROM ScheduledInvoiceSends WHERE Status = 0 ORDER BY DueDate
        -- Failed deliveries: SELECT * FROM ScheduledInvoiceSends WHERE Status = 2

        -- BillReminders: Recurring bills and payment reminders
        -- Use this table for questions about upcoming bills, due dates, recurring payments
        CREATE TABLE BillReminders (
            Id TEXT PRIMARY KEY,
            Payee TEXT NOT NULL,               -- Who to pay (e.g., "Electric Company")
            EstimatedAmount REAL,              -- Expected bill amount
            AmountVaries INTEGER DEFAULT 0,    -- 1 if amount varies each period
            Frequency TEXT NOT NULL,           -- Daily, Weekly, BiWeekly, Monthly, Quarterly, Annually, OneTime
            NextDueDate TEXT NOT NULL,         -- Next payment due (YYYY-MM-DD)
            DayOfMonth INTEGER,                -- Day of month bill is due (1-31)
            ReminderDaysBefore INTEGER,        -- Days before due to remind
            IsActive INTEGER DEFAULT 1,        -- 1 = active, 0 = paused
            LastPaidDate TEXT,                 -- Last time this bill was paid
            IsAutoPay INTEGER DEFAULT 0,       -- 1 = auto-paid
            Notes TEXT,                        -- Account numbers, etc.
            IsBusiness INTEGER DEFAULT 0,      -- 1 = business expense
            SuggestedCategoryId TEXT           -- Default category
        );

        -- BillPayments: History of bill payments
        CREATE TABLE BillPayments (
            Id TEXT PRIMARY KEY,
            BillReminderId TEXT NOT NULL,      -- Foreign key to BillReminders
            DueDate TEXT NOT NULL,             -- When it was due
            PaidDate TEXT NOT NULL,            -- When it was paid
            Amount REAL NOT NULL,              -- Amount paid
            LinkedTransactionId TEXT,          -- Link to bank transaction
            Notes TEXT
        );

        -- BILL QUERY EXAMPLES:
        -- Bills due this week: SELECT * FROM BillReminders WHERE NextDueDate BETWEEN date('now') AND date('now', '+7 days') AND IsActive = 1
        -- Overdue bills: SELECT * FROM BillReminders WHERE NextDueDate < date('now') AND IsActive = 1
        -- Business bills: SELECT * FROM BillReminders WHERE IsBusiness = 1 AND IsActive = 1

        -- Content-addressed file blob store (server providers / portable snapshots only; empty in normal SQLite use).
        -- Do NOT select the Content column — it is raw binary and not text-queryable.
        CREATE TABLE FileContents (
            Sha256 TEXT PRIMARY KEY,           -- Lowercase SHA-256 hex; referenced by Attachments.ContentHash, Attachments.ThumbnailContentHash, and Statements.ContentHash
            Content BLOB NOT NULL,             -- Raw file bytes (binary; not queryable)
            SizeBytes INTEGER NOT NULL,        -- File size in bytes
            MimeType TEXT NOT NULL,            -- MIME type, e.g. application/pdf, image/png
            CreatedAt TEXT NOT NULL            -- When the blob was first stored
        );
        """;

    /// <summary>
    /// Returns the same constant string on every call without reading the database, so it cannot
    /// fail or return null, and callers see edits to the text only after a rebuild. Numeric codes
    /// written into the text, such as RecurringInvoices.Frequency 3=Monthly or
    /// ScheduledInvoiceSends.Status 2=Failed, reach callers exactly as typed, so any filter built
    /// from them is only correct while they match the stored values.
    /// </summary>
    public string GetSimplifiedSchema() => SimplifiedSchema;
}
