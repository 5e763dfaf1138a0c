/*
 * Holds a fixed, in-memory catalog of help topics for the app's feature guide, built once when the
 * class is first used and never changed afterwards. AllTopics maps a string ID to a GuideTopic
 * with its text, related IDs, icon and category. ViewModelToTopicMap turns a screen's view model
 * type into one of those IDs, and TopicToGuideFiles turns an ID into the bundled markdown guide
 * names. The three tables are joined only by matching ID strings, so a new topic needs the same
 * key in each table that should reach it. GetAllTopicsOrdered and GetTopicsByCategory read
 * AllTopics and build fresh lists on every call, so callers need no set-up and no call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenlaRa.Desktop.ViewModels.Accounts;
using RenlaRa.Desktop.ViewModels.Banking;
using RenlaRa.Desktop.ViewModels.Bills;
using RenlaRa.Desktop.ViewModels.Budgets;
using RenlaRa.Desktop.ViewModels.Chat;
using RenlaRa.Desktop.ViewModels.Categories;
using RenlaRa.Desktop.ViewModels.Customers;
using RenlaRa.Desktop.ViewModels.Dashboard;
using RenlaRa.Desktop.ViewModels.Investments;
using RenlaRa.Desktop.ViewModels.Invoices;
using RenlaRa.Desktop.ViewModels.Loans;
using RenlaRa.Desktop.ViewModels.Mileage;
using RenlaRa.Desktop.ViewModels.Payees;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Desktop.ViewModels.Scheduled;
using RenlaRa.Desktop.ViewModels.Services;
using RenlaRa.Desktop.ViewModels.Settings;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Desktop.ViewModels.Vendors;
using RenlaRa.Desktop.ViewModels.Subscriptions;
using RenlaRa.Desktop.ViewModels.Marketplace;
using RenlaRa.Desktop.ViewModels.Reconciliation;
using FluentIcons.Common;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.Content;

/// <summary>
/// Static topic definitions for the searchable feature guide.
/// Each topic provides in-app content for a feature, referencing the bundled
/// user guides when available.
/// </summary>
public static class GuideContent
{
    /// <summary>All topics keyed by ID.</summary>
    public static readonly IReadOnlyDictionary<string, GuideTopic> AllTopics = new Dictionary<string, GuideTopic>
    {
        // ===== Main =====
        ["dashboard"] = new()
        {
            Id = "dashboard",
            Title = "Dashboard",
            Tagline = "Your financial snapshot at a glance.",
            WhatItDoes = "The Dashboard gives you an instant overview of your financial health. See your total balance across all accounts, recent transactions, spending trends, and upcoming bills - all in one place.",
            KeyCapabilities = new[]
            {
                "View total net worth and account balances",
                "See recent transactions across all accounts",
                "Monitor spending by category with visual charts",
                "Track upcoming scheduled transactions and bills",
                "Quick access to common actions"
            },
            QuickStartSteps = new[]
            {
                "Add your first bank account from the Accounts page",
                "Import or sync transactions to populate your dashboard",
                "Review your spending breakdown by category",
                "Set up a budget to see progress widgets"
            },
            ProTips = new[]
            {
                "Click any chart to drill down into details",
                "The dashboard automatically refreshes when you open it",
                "Widgets show data based on your selected view mode (Personal/Business/All)"
            },
            RelatedTopicIds = new[] { "accounts", "transactions", "budget", "reports" },
            Icon = Symbol.Home,
            Category = GuideContent.Categories.Main
        },

        ["accounts"] = new()
        {
            Id = "accounts",
            Title = "Accounts",
            Tagline = "Manage all your bank accounts, credit cards, and more.",
            WhatItDoes = "The Accounts page is your central hub for managing every financial account you track. Add checking accounts, savings, credit cards, loans, and investment accounts. See balances at a glance and organize accounts into groups.",
            KeyCapabilities = new[]
            {
                "Add and edit bank accounts, credit cards, loans, and more",
                "View current balances for each account",
                "Organize accounts into custom groups",
                "Track account history and balance trends",
                "Archive unused accounts without losing history"
            },
            QuickStartSteps = new[]
            {
                "Click \"Add Account\" to create your first account",
                "Choose the account type (Checking, Savings, Credit Card, etc.)",
                "Enter the account name and starting balance",
                "Optionally set up bank sync for automatic transaction downloads"
            },
            ProTips = new[]
            {
                "Use account groups to organize by bank or purpose",
                "The sidebar shows pinned accounts for quick balance checks",
                "Click the balance to see a transaction history for that account"
            },
            RelatedTopicIds = new[] { "banking", "transactions", "reconcile" },
            Icon = Symbol.Building,
            Category = GuideContent.Categories.Main
        },

        ["transactions"] = new()
        {
            Id = "transactions",
            Title = "Transactions",
            Tagline = "View and manage all your financial transactions.",
            WhatItDoes = "The Transaction Register shows every transaction across all your accounts. Search, filter, sort, and edit transactions. Add splits to divide a single transaction across multiple categories. This is where you do detailed transaction management.",
            KeyCapabilities = new[]
            {
                "View all transactions in a sortable, filterable list",
                "Search by payee, amount, memo, or category",
                "Edit transaction details inline or in a dialog",
                "Split transactions across multiple categories",
                "Bulk edit or delete multiple transactions",
                "Filter by date range, account, category, or status"
            },
            QuickStartSteps = new[]
            {
                "Select an account from the dropdown or view \"All Accounts\"",
                "Use the search bar to find specific transactions",
                "Click a transaction to expand details or double-click to edit",
                "Use the \"Split\" button to divide across categories"
            },
            ProTips = new[]
            {
                "Press Ctrl+F to jump to search",
                "Right-click for quick actions (categorize, exclude, void)",
                "Use \"Uncategorized\" filter to find transactions needing attention",
                "Splits are great for Amazon orders with multiple items"
            },
            RelatedTopicIds = new[] { "categories", "banking", "reconcile" },
            Icon = Symbol.List,
            Category = GuideContent.Categories.Main
        },

        ["banking"] = new()
        {
            Id = "banking",
            Title = "Banking",
            Tagline = "Import and categorize bank transactions effortlessly.",
            WhatItDoes = "The Banking Center is your workflow hub for processing imported transactions. Connect to your bank via SimpleFIN for automatic downloads, or import files (QIF, OFX, CSV). The Categorization Assistant uses AI and rules to categorize transactions automatically.",
            KeyCapabilities = new[]
            {
                "Connect to 10,000+ banks via SimpleFIN",
                "Import transaction files (QIF, OFX, CSV)",
                "Automatic categorization using AI and rules",
                "Match Amazon orders to bank charges",
                "Review and approve pending transactions",
                "Create categorization rules for future transactions"
            },
            QuickStartSteps = new[]
            {
                "Connect your bank via SimpleFIN or import a file",
                "Click \"Run Assistant\" to auto-categorize transactions",
                "Review AI suggestions and approve or adjust",
                "Create rules for recurring transactions",
                "Accept transactions to add them to your register"
            },
            ProTips = new[]
            {
                "Amazon Business transactions are automatically matched to your order history",
                "The \"Uncategorized\" filter shows transactions needing attention",
                "Rules you create apply to future imports automatically",
                "High-confidence AI suggestions can be auto-applied in settings"
            },
            RelatedTopicIds = new[] { "amazon", "categories", "transactions", "settings" },
            Icon = Symbol.ShoppingBag,
            Category = GuideContent.Categories.Main
        },

        ["amazon"] = new()
        {
            Id = "amazon",
            Title = "Amazon Business",
            Tagline = "Match Amazon Business orders to your bank transactions.",
            WhatItDoes = "The Amazon Business feature matches your Amazon Business order history with bank transactions. When you import order data, OtterLedger can automatically identify Amazon Business charges on your credit card and create itemized splits for each product purchased.",
            KeyCapabilities = new[]
            {
                "Import Amazon Business order history from CSV exports",
                "Automatically match orders to bank transactions",
                "Create splits for multi-item orders",
                "Categorize each item individually",
                "Track business vs personal purchases"
            },
            QuickStartSteps = new[]
            {
                "Export your order history from Amazon Business (Order Reports)",
                "Click \"Import\" and select your Orders CSV file",
                "Optionally import the Reconciliation Report for charge matching",
                "Go to Banking and run the Categorization Assistant",
                "Amazon Business transactions will show matched orders"
            },
            ProTips = new[]
            {
                "Export both the Orders Report and Reconciliation Report for best matching",
                "The Reconciliation Report maps charges to orders (handles multi-order shipments)",
                "AWS and Prime charges can be excluded from matching in settings",
                "Multi-item orders become splits so you can categorize each item"
            },
            RelatedTopicIds = new[] { "banking", "categories", "settings" },
            Icon = Symbol.Box,
            Category = GuideContent.Categories.Main
        },

        ["reconcile"] = new()
        {
            Id = "reconcile",
            Title = "Reconcile",
            Tagline = "Balance your accounts against bank statements.",
            WhatItDoes = "Reconciliation ensures your records match your bank's records. Enter your statement ending balance and date, then mark transactions as cleared. When your totals match, you've successfully reconciled. This catches errors and ensures accuracy.",
            KeyCapabilities = new[]
            {
                "Compare your records to bank statements",
                "Mark transactions as cleared",
                "Track reconciliation history",
                "Handle adjustments when needed",
                "Lock reconciled transactions to prevent changes"
            },
            QuickStartSteps = new[]
            {
                "Select an account to reconcile",
                "Enter the statement ending date and balance",
                "Check off transactions that appear on your statement",
                "Watch the difference decrease to zero",
                "Click \"Finish\" when balanced"
            },
            ProTips = new[]
            {
                "Reconcile monthly when your statement arrives",
                "The difference amount helps you find discrepancies",
                "Reconciled transactions are protected from accidental edits",
                "Use \"Last reconciled\" date to know your starting point"
            },
            RelatedTopicIds = new[] { "accounts", "transactions", "banking" },
            Icon = Symbol.Receipt,
            Category = GuideContent.Categories.Main
        },

        ["categories"] = new()
        {
            Id = "categories",
            Title = "Categories",
            Tagline = "Organize spending with a flexible category system.",
            WhatItDoes = "Categories help you understand where your money goes. OtterLedger comes with a complete category hierarchy for personal and business expenses. Customize categories to match your needs. Categories power budgets, reports, and tax tracking.",
            KeyCapabilities = new[]
            {
                "View and manage all categories",
                "Create custom categories and subcategories",
                "Set categories as business or personal",
                "Map categories to tax lines (Schedule C)",
                "Merge duplicate categories",
                "Set default categories for common payees"
            },
            QuickStartSteps = new[]
            {
                "Browse the pre-built category hierarchy",
                "Add custom categories for your specific needs",
                "Mark business categories for tax tracking",
                "Set up category rules for automatic assignment"
            },
            ProTips = new[]
            {
                "Use the parent category if unsure - you can always subcategorize later",
                "Business categories automatically appear on Schedule C reports",
                "The AI learns from your categorization choices over time",
                "Categories with \":\" are subcategories (e.g., \"Food & Dining:Restaurants\")"
            },
            RelatedTopicIds = new[] { "banking", "reports", "budget", "settings" },
            Icon = Symbol.Folder,
            Category = GuideContent.Categories.Main
        },

        // ===== Planning =====
        ["budget"] = new()
        {
            Id = "budget",
            Title = "Budget",
            Tagline = "Plan your spending and track your progress.",
            WhatItDoes = "The Budget feature helps you plan and control spending. Set monthly limits for each category and track actual spending against your plan. See at a glance which categories are on track, over budget, or have room to spare.",
            KeyCapabilities = new[]
            {
                "Create annual or monthly budgets",
                "Set limits per category",
                "Track actual vs budgeted spending",
                "Visual progress bars show status",
                "Roll over unused amounts to next month",
                "Compare budget vs actual in reports"
            },
            QuickStartSteps = new[]
            {
                "Click \"Create Budget\" and select the year",
                "Enter monthly amounts for each category",
                "Copy amounts across months or set individually",
                "View progress on the Budget page or Dashboard",
                "Adjust as needed based on actual spending"
            },
            ProTips = new[]
            {
                "Start with your actual spending averages from Reports",
                "Use the \"Copy\" feature to quickly fill all months",
                "Rollover lets you carry unused budget to next month",
                "Budget vs Actual report gives detailed analysis"
            },
            RelatedTopicIds = new[] { "categories", "reports", "dashboard" },
            Icon = Symbol.Money,
            Category = GuideContent.Categories.Planning
        },

        ["scheduled"] = new()
        {
            Id = "scheduled",
            Title = "Scheduled",
            Tagline = "Automate recurring transactions.",
            WhatItDoes = "Scheduled Transactions automatically create transactions on a repeating schedule. Set up your rent, subscriptions, paychecks, and other recurring items once, and OtterLedger will create them automatically. Never forget a regular bill or income.",
            KeyCapabilities = new[]
            {
                "Create one-time or recurring transactions",
                "Set daily, weekly, monthly, or custom schedules",
                "Auto-enter transactions or remind you",
                "Skip or modify individual occurrences",
                "Track upcoming scheduled items"
            },
            QuickStartSteps = new[]
            {
                "Click \"Add Scheduled Transaction\"",
                "Enter the transaction details (payee, amount, category)",
                "Set the schedule (frequency, start date, end date)",
                "Choose auto-enter or reminder mode",
                "Scheduled transactions appear on the Dashboard"
            },
            ProTips = new[]
            {
                "Use \"Auto-enter\" for predictable amounts like rent",
                "Use \"Reminder\" for variable amounts like credit card payments",
                "Skip vacations or one-time exceptions without deleting",
                "Scheduled transactions sync to the Dashboard calendar"
            },
            RelatedTopicIds = new[] { "bills", "transactions", "dashboard" },
            Icon = Symbol.Calendar,
            Category = GuideContent.Categories.Planning
        },

        ["subscriptions"] = new()
        {
            Id = "subscriptions",
            Title = "Subscriptions",
            Tagline = "Automatically detect and track your recurring charges.",
            WhatItDoes = "OtterLedger scans your transaction history and detects recurring payments like streaming services, gym memberships, insurance, and utilities. Detected subscriptions appear on the Dashboard widget and a dedicated Subscriptions page with cost summaries and lifecycle tracking.",
            KeyCapabilities = new[]
            {
                "Automatic detection of recurring payment patterns",
                "Dashboard widget showing top subscriptions and monthly total",
                "Dedicated page with filtering by status, frequency, and type",
                "Lifecycle tracking: Active, Paused, Cancelled statuses",
                "Monthly and annual cost summaries",
                "Dismiss false positives permanently"
            },
            QuickStartSteps = new[]
            {
                "Import at least 3 months of bank transactions",
                "Open the Subscriptions page under Planning",
                "Detection runs automatically and shows your recurring charges",
                "Review detected subscriptions and dismiss any that aren't real",
                "Check the Dashboard widget for a quick summary"
            },
            ProTips = new[]
            {
                "The more transaction history you have, the better detection works",
                "Red indicators mean a charge is overdue - the service may have been cancelled",
                "Use the annual total to audit your subscription spend",
                "Click \"Detect Now\" after importing new transactions for immediate results"
            },
            RelatedTopicIds = new[] { "scheduled", "bills", "budget", "banking" },
            Icon = Symbol.ArrowRepeatAll,
            Category = GuideContent.Categories.Planning
        },

        ["bills"] = new()
        {
            Id = "bills",
            Title = "Bills",
            Tagline = "Never miss a bill payment.",
            WhatItDoes = "Bills & Reminders helps you track upcoming bills and payment due dates. Get reminded before bills are due. Mark bills as paid and track payment history. Great for utilities, subscriptions, and recurring obligations.",
            KeyCapabilities = new[]
            {
                "Track all your recurring bills",
                "Set due dates and reminder schedules",
                "Mark bills as paid",
                "View payment history",
                "See upcoming bills on Dashboard"
            },
            QuickStartSteps = new[]
            {
                "Click \"Add Bill Reminder\"",
                "Enter the payee, typical amount, and due date",
                "Set how early you want to be reminded",
                "When you pay, mark it as paid",
                "Check Dashboard for upcoming bills"
            },
            ProTips = new[]
            {
                "Bills can auto-create scheduled transactions",
                "Past due bills show in red",
                "Payment history helps track spending on bills over time",
                "Link bills to vendors for better reporting"
            },
            RelatedTopicIds = new[] { "scheduled", "vendors", "dashboard" },
            Icon = Symbol.Alert,
            Category = GuideContent.Categories.Planning
        },

        ["mileage"] = new()
        {
            Id = "mileage",
            Title = "Mileage",
            Tagline = "Track business miles for tax deductions.",
            WhatItDoes = "The Mileage Log helps you track business driving for tax purposes. Log trips with starting/ending odometer readings or distance. OtterLedger calculates your deduction using the IRS standard mileage rate.",
            KeyCapabilities = new[]
            {
                "Log trips with date, purpose, and distance",
                "Track odometer readings",
                "Calculate deductions at IRS rates",
                "Filter by vehicle or purpose",
                "Export for tax filing",
                "Categorize by business purpose"
            },
            QuickStartSteps = new[]
            {
                "Click \"Add Trip\" to log a business trip",
                "Enter the date, starting point, and destination",
                "Enter miles driven or odometer readings",
                "Select the business purpose",
                "View your total deduction on the summary"
            },
            ProTips = new[]
            {
                "Log trips immediately - it's easy to forget",
                "Keep a vehicle log with starting odometer each year",
                "Round trips count as two legs",
                "Export the log for your tax preparer"
            },
            RelatedTopicIds = new[] { "reports", "categories" },
            Icon = Symbol.VehicleCar,
            Category = GuideContent.Categories.Tools
        },

        // ===== Contacts =====
        ["payees"] = new()
        {
            Id = "payees",
            Title = "Payees",
            Tagline = "Manage who you pay and get paid by.",
            WhatItDoes = "Payees are the people and businesses you transact with. When you import transactions, payees are automatically created. You can rename, merge, and set default categories for payees to speed up categorization.",
            KeyCapabilities = new[]
            {
                "View all payees in one list",
                "Merge duplicate payees",
                "Set default category per payee",
                "Add notes and contact info",
                "View transaction history by payee"
            },
            QuickStartSteps = new[]
            {
                "Browse your payee list (auto-created from imports)",
                "Click a payee to see their transactions",
                "Set a default category to auto-categorize future transactions",
                "Merge duplicates (e.g., \"AMAZON\" and \"Amazon.com\")"
            },
            ProTips = new[]
            {
                "Default categories save time on recurring payees",
                "Merging cleans up messy imported names",
                "Use the search to find specific payees quickly",
                "Payee rules affect future imports automatically"
            },
            RelatedTopicIds = new[] { "transactions", "banking", "categories" },
            Icon = Symbol.People,
            Category = GuideContent.Categories.Contacts
        },

        ["customers"] = new()
        {
            Id = "customers",
            Title = "Customers",
            Tagline = "Track who you invoice and get paid by.",
            WhatItDoes = "Customers are the people and businesses you invoice. Add customer details like address and email to include on invoices. Track outstanding balances and payment history per customer.",
            KeyCapabilities = new[]
            {
                "Create and manage customer profiles",
                "Store contact information for invoices",
                "Track outstanding balances",
                "View invoice and payment history",
                "Add notes about customers"
            },
            QuickStartSteps = new[]
            {
                "Click \"Add Customer\"",
                "Enter customer name and contact details",
                "Add address for invoice formatting",
                "Create invoices for this customer from Sales > Invoices"
            },
            ProTips = new[]
            {
                "Customer info appears automatically on invoices",
                "Track outstanding amounts in the AR Aging report",
                "Add notes for customer-specific billing preferences",
                "Email invoices directly from OtterLedger"
            },
            RelatedTopicIds = new[] { "invoices", "reports" },
            Icon = Symbol.Person,
            Category = GuideContent.Categories.Contacts
        },

        ["vendors"] = new()
        {
            Id = "vendors",
            Title = "Vendors",
            Tagline = "Manage your business suppliers and contractors.",
            WhatItDoes = "Vendors are businesses you purchase from or pay for services. Track vendor details, tax IDs (for 1099 reporting), and payment history. Essential for business expense tracking and year-end tax forms.",
            KeyCapabilities = new[]
            {
                "Create and manage vendor profiles",
                "Store W-9/tax ID information",
                "Track payments for 1099 reporting",
                "View purchase history by vendor",
                "Add notes and contact info"
            },
            QuickStartSteps = new[]
            {
                "Click \"Add Vendor\"",
                "Enter vendor name and contact details",
                "Add tax ID if they're a contractor (for 1099s)",
                "Mark as 1099 eligible if applicable",
                "View 1099 Summary in Reports at year end"
            },
            ProTips = new[]
            {
                "Add tax IDs early - you'll need them for 1099s",
                "Mark vendors as \"1099 Eligible\" to track payments",
                "The 1099 Summary report totals payments per vendor",
                "Link vendors to categories for better reporting"
            },
            RelatedTopicIds = new[] { "reports", "categories", "payees" },
            Icon = Symbol.Briefcase,
            Category = GuideContent.Categories.Contacts
        },

        // ===== Sales =====
        ["services"] = new()
        {
            Id = "services",
            Title = "Services",
            Tagline = "Define what you sell to customers.",
            WhatItDoes = "Services are the products or services you sell and include on invoices. Define services once with descriptions and rates, then quickly add them to invoices. Great for freelancers and service businesses.",
            KeyCapabilities = new[]
            {
                "Create reusable service items",
                "Set default prices and descriptions",
                "Categorize services for reporting",
                "Add to invoices with one click",
                "Track sales by service type"
            },
            QuickStartSteps = new[]
            {
                "Click \"Add Service\"",
                "Enter a name, description, and default rate",
                "Set the income category for this service",
                "Use this service when creating invoices"
            },
            ProTips = new[]
            {
                "Create services for your common offerings",
                "Use detailed descriptions for professional invoices",
                "Default rates speed up invoice creation",
                "Services can have hourly or fixed rates"
            },
            RelatedTopicIds = new[] { "invoices", "categories" },
            Icon = Symbol.Toolbox,
            Category = GuideContent.Categories.Sales
        },

        ["invoices"] = new()
        {
            Id = "invoices",
            Title = "Invoices",
            Tagline = "Bill your customers professionally.",
            WhatItDoes = "Create, send, and track invoices for your customers. OtterLedger generates professional invoices with your business info. Track invoice status (Draft, Sent, Paid, Overdue) and record payments when received.",
            KeyCapabilities = new[]
            {
                "Create professional invoices",
                "Add line items from Services or custom",
                "Email invoices directly",
                "Track invoice status",
                "Record full or partial payments",
                "Set up recurring invoices"
            },
            QuickStartSteps = new[]
            {
                "Click \"Create Invoice\"",
                "Select a customer (or create one)",
                "Add line items (services or custom)",
                "Review and send via email or print",
                "Record payment when received"
            },
            ProTips = new[]
            {
                "Set up recurring invoices for monthly retainers",
                "The AR Aging report shows outstanding invoices",
                "Partial payments are supported",
                "Invoice numbers auto-increment (customizable in settings)"
            },
            RelatedTopicIds = new[] { "customers", "services", "reports" },
            Icon = Symbol.Document,
            Category = GuideContent.Categories.Sales
        },

        ["investments"] = new()
        {
            Id = "investments",
            Title = "Investments",
            Tagline = "Track your investment accounts and holdings.",
            WhatItDoes = "The Investments module tracks brokerage accounts, IRAs, and 401(k)s. See holdings, current values, and performance. Connect via SnapTrade for automatic updates or enter holdings manually.",
            KeyCapabilities = new[]
            {
                "Track investment account balances",
                "View current holdings and values",
                "Connect brokerages via SnapTrade",
                "Track cost basis and gains",
                "View investment transactions",
                "Include in net worth calculations"
            },
            QuickStartSteps = new[]
            {
                "Add an investment account from Accounts",
                "Connect via SnapTrade or enter holdings manually",
                "View holdings and current values",
                "See investment performance over time"
            },
            ProTips = new[]
            {
                "SnapTrade syncs holdings automatically",
                "Investment accounts show on Dashboard net worth",
                "Use the Holdings tab for current positions",
                "The Transactions tab shows buy/sell activity"
            },
            RelatedTopicIds = new[] { "accounts", "dashboard", "settings" },
            Icon = Symbol.DataTrending,
            Category = GuideContent.Categories.Tools
        },

        ["loans"] = new()
        {
            Id = "loans",
            Title = "Loans",
            Tagline = "Track mortgages, car loans, and other debt.",
            WhatItDoes = "The Loan Center gives you a complete picture of your loans and mortgages. View amortization schedules, track principal vs interest over time, see recent payments, and monitor your payoff progress. Set up loans with a guided wizard that handles the math for you.",
            KeyCapabilities = new[]
            {
                "Visual loan carousel showing all active loans",
                "Full amortization schedule with principal and interest breakdown",
                "Recent payment history tracking",
                "Payoff progress and remaining balance",
                "Mortgage setup wizard with escrow support",
                "Support for fixed-rate, adjustable-rate, and custom schedules"
            },
            QuickStartSteps = new[]
            {
                "Click \"Add Loan\" or use the Mortgage Setup Wizard",
                "Enter loan details: amount, rate, term, and start date",
                "View the amortization schedule to see payment breakdowns",
                "Record payments as they occur",
                "Monitor payoff progress on the Loan Center dashboard"
            },
            ProTips = new[]
            {
                "Use the Mortgage Wizard for guided setup with escrow calculations",
                "The amortization schedule shows exactly how much goes to principal vs interest",
                "Extra payments reduce total interest - the schedule updates automatically",
                "Import loan statements via PDF to reconcile against your schedule"
            },
            RelatedTopicIds = new[] { "accounts", "reconcile", "reports" },
            Icon = Symbol.BuildingBank,
            Category = GuideContent.Categories.Tools
        },

        ["reports"] = new()
        {
            Id = "reports",
            Title = "Reports",
            Tagline = "Understand your finances with powerful reports.",
            WhatItDoes = "Reports turn your transaction data into actionable insights. See where your money goes, track income vs expenses, monitor net worth, and generate tax reports. Filter by date range, account, or category.",
            KeyCapabilities = new[]
            {
                "Spending by Category - See where money goes",
                "Income vs Expense - Track monthly cash flow",
                "Net Worth - Watch your wealth grow",
                "Cash Flow - Detailed money movement",
                "Schedule C - Business tax summary",
                "P&L and Balance Sheet - Business accounting",
                "1099 Summary - Contractor payments",
                "Budget vs Actual - Compare to your plan",
                "AR Aging - Outstanding invoices"
            },
            QuickStartSteps = new[]
            {
                "Select a report from the gallery",
                "Set the date range",
                "Filter by account or category if needed",
                "View charts and details",
                "Export to PDF or Excel"
            },
            ProTips = new[]
            {
                "Schedule C report maps to tax form lines",
                "Use date presets for common ranges",
                "Export reports for your accountant",
                "Compare periods to see trends"
            },
            RelatedTopicIds = new[] { "categories", "budget", "invoices" },
            Icon = Symbol.ChartMultiple,
            Category = GuideContent.Categories.Tools
        },

        ["ai-assistant"] = new()
        {
            Id = "ai-assistant",
            Title = "AI Assistant",
            Tagline = "Get help from your personal finance AI.",
            WhatItDoes = "The AI Assistant answers questions about your finances and helps with tasks. Ask about spending patterns, get categorization help, or learn how to use features. It understands your data and provides personalized answers.",
            KeyCapabilities = new[]
            {
                "Ask questions in natural language",
                "Get insights about your spending",
                "Help with categorization decisions",
                "Learn how to use features",
                "Analyze transactions and patterns"
            },
            QuickStartSteps = new[]
            {
                "Click the AI Assistant in the sidebar",
                "Type your question or choose a prompt",
                "Review the AI's response",
                "Ask follow-up questions as needed"
            },
            ProTips = new[]
            {
                "Ask specific questions for better answers",
                "\"Why did my spending increase?\" works well",
                "Use for categorization suggestions",
                "Ask \"How do I...\" for feature help"
            },
            RelatedTopicIds = new[] { "banking", "categories", "reports" },
            Icon = Symbol.Add,
            Category = GuideContent.Categories.Tools
        },

        ["recategorize"] = new()
        {
            Id = "recategorize",
            Title = "Re-Categorize",
            Tagline = "Bulk re-categorize transactions with AI assistance.",
            WhatItDoes = "The Re-Categorization Tool lets you run AI categorization across existing transactions in bulk. Useful when you've improved your categories, added new rules, or want to clean up historical data. The tool processes transactions and suggests better categories using the same AI pipeline as the Banking Center.",
            KeyCapabilities = new[]
            {
                "Run AI categorization on historical transactions",
                "Filter by account, date range, or category",
                "Preview suggestions before applying",
                "Apply changes in bulk or one at a time",
                "Uses the same AI pipeline as Banking Center"
            },
            QuickStartSteps = new[]
            {
                "Open Re-Categorize from the sidebar",
                "Select which transactions to process (account, date range)",
                "Click \"Run\" to generate AI suggestions",
                "Review the suggested category changes",
                "Apply the ones you agree with"
            },
            ProTips = new[]
            {
                "Run after setting up new categories or rules",
                "Filter to uncategorized transactions first for the biggest impact",
                "Review suggestions carefully - AI isn't perfect on every transaction",
                "This is a beta feature - results improve as the AI learns your patterns"
            },
            RelatedTopicIds = new[] { "categories", "banking", "ai-assistant" },
            Icon = Symbol.Edit,
            Category = GuideContent.Categories.Tools
        },

        ["statement-extractor"] = new()
        {
            Id = "statement-extractor",
            Title = "Statement Extractor",
            Tagline = "Build custom PDF parsers for your bank statements.",
            WhatItDoes = "The Statement Extractor Wizard helps you create bank-specific PDF parser templates. When OtterLedger encounters a new bank statement format, this tool guides you through teaching it how to read that format. Once created, the parser template is reused automatically for future statements from the same bank.",
            KeyCapabilities = new[]
            {
                "Upload a sample PDF statement to analyze",
                "Guided wizard identifies statement structure",
                "Generate custom parser templates per bank",
                "Test parser accuracy against the sample",
                "Templates are saved and reused automatically"
            },
            QuickStartSteps = new[]
            {
                "Open Statement Extractor from the sidebar",
                "Upload a PDF statement from the bank you want to set up",
                "Follow the wizard to identify fields and structure",
                "Review the extracted data for accuracy",
                "Save the parser template for future use"
            },
            ProTips = new[]
            {
                "Use a recent statement with many transactions for best results",
                "The wizard works best with text-based PDFs, not scanned images",
                "Once a template is created, future statements parse automatically",
                "Templates improve accuracy over the general-purpose AI parser"
            },
            RelatedTopicIds = new[] { "reconcile", "banking", "settings" },
            Icon = Symbol.Code,
            Category = GuideContent.Categories.Tools
        },

        ["settings"] = new()
        {
            Id = "settings",
            Title = "Settings",
            Tagline = "Customize OtterLedger to work your way.",
            WhatItDoes = "Settings let you configure OtterLedger's behavior, appearance, and integrations. Set up bank connections, AI preferences, backup schedules, and display options.",
            KeyCapabilities = new[]
            {
                "General: Currency, date format, fiscal year",
                "Appearance: Theme (light/dark), density, sidebar",
                "Connections: SimpleFIN (banks), SnapTrade (investments)",
                "AI: API keys, categorization settings",
                "Backup: Auto-backup schedule and location",
                "Amazon: Matching preferences"
            },
            QuickStartSteps = new[]
            {
                "Click Settings in the sidebar",
                "Browse tabs for different setting groups",
                "Adjust settings as needed",
                "Changes save automatically"
            },
            ProTips = new[]
            {
                "Set up auto-backup to protect your data",
                "Configure AI for faster categorization",
                "Customize the sidebar to show pinned accounts",
                "View mode (Personal/Business) filters the whole app"
            },
            RelatedTopicIds = new[] { "banking", "ai-assistant", "categories" },
            Icon = Symbol.Settings,
            Category = GuideContent.Categories.Tools
        },

        ["marketplace"] = new()
        {
            Id = "marketplace",
            Title = "Marketplace Integration",
            Tagline = "Import and reconcile marketplace settlements.",
            WhatItDoes = "Breaks down lump-sum marketplace payouts (Amazon, Shopify, Etsy, eBay) into individual line items. Tracks fees, maps categories, reconciles with bank deposits, and generates profitability reports.",
            KeyCapabilities = new[]
            {
                "Import settlement files from Amazon, Shopify, Etsy, and eBay",
                "Auto-categorize marketplace fees with customizable mapping rules",
                "Reconcile settlement payouts with bank deposits",
                "Track profitability per marketplace channel",
                "Review and categorize unmapped fees with learning rules",
                "Schedule C tax line mapping for marketplace fees"
            },
            QuickStartSteps = new[]
            {
                "Click Marketplace in the sidebar",
                "Click Add Marketplace and follow the 4-step wizard",
                "Import your first settlement file",
                "Review any unmapped fees in the Review Queue",
                "Match the settlement to your bank deposit"
            },
            ProTips = new[]
            {
                "Enable 'Remember this rule' when categorizing fees to auto-map them in future imports",
                "Check your clearing account balance — zero means all settlements are reconciled",
                "Use the Profitability report to compare fee rates across marketplaces"
            },
            RelatedTopicIds = new[] { "banking", "reconcile", "reports", "amazon" },
            Icon = Symbol.Wallet,
            Category = GuideContent.Categories.Main
        }
    };

    /// <summary>Maps ViewModel types to their guide topic IDs (for the "Learn More" context button).</summary>
    public static readonly IReadOnlyDictionary<Type, string> ViewModelToTopicMap = new Dictionary<Type, string>
    {
        [typeof(DashboardViewModel)] = "dashboard",
        [typeof(AccountListViewModel)] = "accounts",
        [typeof(TransactionListViewModel)] = "transactions",
        [typeof(BankingCenterViewModel)] = "banking",
        [typeof(RenlaRa.Desktop.ViewModels.Amazon.AmazonSyncViewModel)] = "amazon",
        [typeof(RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationCenterViewModel)] = "reconcile",
        [typeof(RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationViewModel)] = "reconcile",
        [typeof(CategoryManagerViewModel)] = "categories",
        [typeof(AnnualBudgetViewModel)] = "budget",
        [typeof(ScheduledTransactionsViewModel)] = "scheduled",
        [typeof(BillRemindersViewModel)] = "bills",
        [typeof(SubscriptionListViewModel)] = "subscriptions",
        [typeof(PayeesViewModel)] = "payees",
        [typeof(CustomersViewModel)] = "customers",
        [typeof(VendorsViewModel)] = "vendors",
        [typeof(ServicesViewModel)] = "services",
        [typeof(InvoicesViewModel)] = "invoices",
        [typeof(InvoiceEditorViewModel)] = "invoices",
        [typeof(InvoiceDetailViewModel)] = "invoices",
        [typeof(MileageLogViewModel)] = "mileage",
        [typeof(LoanCenterViewModel)] = "loans",
        [typeof(InvestmentShellViewModel)] = "investments",
        [typeof(HoldingsViewModel)] = "investments",
        [typeof(InvestmentTransactionsViewModel)] = "investments",
        [typeof(ReportGalleryViewModel)] = "reports",
        [typeof(AIAssistantViewModel)] = "ai-assistant",
        [typeof(RenlaRa.Desktop.ViewModels.Tools.RecategorizationToolViewModel)] = "recategorize",
        [typeof(RenlaRa.Desktop.ViewModels.StatementExtractor.StatementExtractorWizardViewModel)] = "statement-extractor",
        [typeof(SettingsShellViewModel)] = "settings",
        [typeof(MarketplaceDashboardViewModel)] = "marketplace",
        [typeof(MarketplaceWizardViewModel)] = "marketplace",
        [typeof(SettlementImportViewModel)] = "marketplace",
        [typeof(ReviewQueueViewModel)] = "marketplace",
        [typeof(SettlementDetailViewModel)] = "marketplace",
        [typeof(MarketplaceProfitabilityViewModel)] = "marketplace",
        [typeof(ConnectionManagementViewModel)] = "marketplace"
    };

    /// <summary>Category display name constants for topic grouping.</summary>
    public static class Categories
    {
        /// <summary>
        /// These values are what each topic's Category holds, and GetTopicsByCategory uses them as
        /// its keys. GetAllTopicsOrdered ranks topics by its own literal copies of these five
        /// strings, not by these constants, so renaming a value here without changing that table
        /// drops the affected topics to the end of the ordered list. Main currently groups eight
        /// topics: Accounts, Amazon Business, Banking, Categories, Dashboard, Marketplace
        /// Integration, Reconcile and Transactions.
        /// </summary>
        public const string Main = "Main";
        /// <summary>
        /// Planning currently groups four topics: Budget, Scheduled, Subscriptions and Bills.
        /// Mileage sits next to them in AllTopics but is tagged Tools, and the grouping follows the
        /// tag.
        /// </summary>
        public const string Planning = "Planning";
        /// <summary>
        /// Contacts currently groups three topics: Payees, Customers and Vendors.
        /// </summary>
        public const string Contacts = "Contacts";
        /// <summary>
        /// Sales currently groups two topics: Services and Invoices. Investments, Loans and Reports
        /// follow them in AllTopics but are tagged Tools.
        /// </summary>
        public const string Sales = "Sales";
        /// <summary>
        /// Tools currently groups eight topics, the most of any category alongside Main: Mileage,
        /// Investments, Loans, Reports, AI Assistant, Re-Categorize, Statement Extractor and
        /// Settings.
        /// </summary>
        public const string Tools = "Tools";
    }

    /// <summary>Returns all topics ordered by category (Main → Planning → Contacts → Sales → Tools) then alphabetically.</summary>
    public static IReadOnlyList<GuideTopic> GetAllTopicsOrdered()
    {
        // The rank table is rebuilt on every call and gives the category sequence that a plain
        // dictionary grouping does not have. Its keys must match the Categories constant values
        // exactly, because the lookup is case-sensitive. For example, a topic tagged "Main" gets
        // rank 0, while one tagged "main" or any unlisted string gets no match here.
        var categoryOrder = new Dictionary<string, int>
        {
            ["Main"] = 0, ["Planning"] = 1, ["Contacts"] = 2, ["Sales"] = 3, ["Tools"] = 4
        };

        // Topics whose category is missing from the rank table fall back to 99, so they come after
        // Tools instead of causing an error, and they are still sorted by title among themselves.
        // Inside a category, ThenBy sorts on Title, not on Id. For example, the Main group starts
        // with "Accounts" and then "Amazon Business", because the titles compare equal up to "Ac"
        // against "Am". ToList copies the result, so callers get a snapshot they can enumerate
        // many times without re-sorting.
        return AllTopics.Values
            .OrderBy(t => categoryOrder.GetValueOrDefault(t.Category, 99))
            .ThenBy(t => t.Title)
            .ToList();
    }

    /// <summary>Returns topics grouped by category, each group ordered by title.</summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<GuideTopic>> GetTopicsByCategory() =>
        AllTopics.Values
            .GroupBy(t => t.Category)
            .ToDictionary(
                g => g.Key,
                g => (IReadOnlyList<GuideTopic>)g.OrderBy(t => t.Title).ToList());

    /// <summary>Maps topic IDs to relevant guide .md filenames bundled in the app.</summary>
    public static readonly IReadOnlyDictionary<string, string[]> TopicToGuideFiles =
        new Dictionary<string, string[]>
        {
            ["dashboard"] = ["guide-01-quick-start.md", "guide-03-interface-overview.md"],
            ["accounts"] = ["guide-04-managing-accounts.md"],
            ["transactions"] = ["guide-05-working-with-transactions.md"],
            ["banking"] = ["guide-08-importing-bank-files.md", "guide-09-bank-connections.md"],
            ["amazon"] = ["guide-43-amazon-integration.md"],
            ["reconcile"] = ["guide-10-reconciliation.md"],
            ["categories"] = ["guide-06-categories-and-organization.md", "guide-23-ai-categorization.md"],
            ["budget"] = ["guide-19-budgeting.md"],
            ["scheduled"] = ["guide-20-scheduled-transactions.md"],
            ["subscriptions"] = ["guide-49-subscriptions.md"],
            ["bills"] = ["guide-21-bill-reminders.md"],
            ["mileage"] = ["guide-17-mileage-tracking.md"],
            ["payees"] = ["guide-44-payee-learning.md", "guide-47-payee-management-merge.md"],
            ["customers"] = ["guide-15-customer-management.md"],
            ["vendors"] = ["guide-16-vendor-management.md"],
            ["services"] = ["guide-50-services-products.md", "guide-13-invoicing-basics.md"],
            ["invoices"] = ["guide-13-invoicing-basics.md", "guide-14-advanced-invoicing.md"],
            ["loans"] = ["guide-46-loan-center-mortgage-setup.md"],
            ["investments"] = ["guide-22-investment-tracking.md"],
            ["reports"] = ["guide-26-report-gallery.md"],
            ["ai-assistant"] = ["guide-25-ai-assistant.md"],
            ["recategorize"] = ["guide-23-ai-categorization.md"],
            ["statement-extractor"] = ["guide-48-pdf-statement-import.md"],
            ["settings"] = ["guide-35-general-settings.md", "guide-38-ai-configuration.md"],
            ["marketplace"] = ["guide-51-marketplace-integration.md"]
        };
}
