/*
 * Declares the feature modules of the desktop app as data, and lets the screens look each one up
 * by key. Every entry names the local table it reads, the fields searched and filtered on, and the
 * permissions for create, update and delete. It also gives the grid columns, the form fields, and
 * how rows are sorted and titled. Each column renderer receives the row as a JsonObject and a
 * lookups object, and resolves ids to names through Lookups.Name. Some entries carry OnlineAction
 * buttons that post to the server through AppServices.Api, then run a sync through SyncEngine so
 * the local tables pick up the result. Entries with no Fields or permissions set a WebPath
 * instead.
 */
using System.Text.Json.Nodes;

namespace PelvoTo.Desktop.Services;

/// <summary>Content of the functional modules.</summary>
public static class Modules
{
    /// <summary>
    /// Currency choices for the currency select fields on projects, workers, transactions,
    /// materials and tools. Both constructor arguments are the same code, so the stored value and
    /// the shown text match. Every one of those fields defaults to "USD", and the petty-cash Amount
    /// column also falls back to "USD" when a wallet's currency is unknown. A currency added here
    /// appears on all five forms at once. It does not reach the Currency text in the grids, which
    /// comes from each row's stored value.
    /// </summary>
    private static readonly Option[] Currencies = new[] { new Option("USD", "USD"), new Option("ZWG", "ZWG") };
    /// <summary>
    /// Priority choices shared by the project and task forms, from most to least urgent. Both forms
    /// default to "medium", so that value must stay in this list. The grids show a row's priority
    /// through Fmt.Title of the stored value, not through this array. Rows saved with a value not
    /// listed here still show in the grid, but the select has no matching option for them.
    /// </summary>
    private static readonly Option[] Priorities = Fmt.Opts("critical", "high", "medium", "low");

    /// <summary>
    /// Runs a server call, then a sync, so that a change made online shows in the locally stored
    /// rows. The approve, reject and send actions in the module table go through this helper. The
    /// "Open file" action does not, so opening a document starts no sync. If the call throws, the
    /// exception leaves here before the sync starts. The caller of the action then sees the
    /// failure, and the local data stays as it was.
    /// </summary>
    private static async Task Api(Func<Task> call)
    {
        // The call must finish before the sync starts. Otherwise the sync could pull the row back
        // with its old status, for example a pay run still showing "draft" after it was approved.
        await call();
        // The sync is awaited, so the task returned by an action completes only after both the
        // server call and the refresh of local data. Any screen that awaits the action can redraw
        // straight away and show the new status.
        await SyncEngine.Instance.SyncNowAsync();
    }

    /// <summary>
    /// Built once, when the class is first used, and keyed by each ModuleDef's Key. A repeated key
    /// makes ToDictionary throw during type initialization, which leaves the whole class unusable.
    /// The key need not match the table: "calendar" reads calendar_events, "finance" reads
    /// transactions and "team" reads users. Missing sort values are replaced so the string
    /// comparison still works. A task with no dueDate sorts as "9999", so it lands after every
    /// dated task in ascending order. Finance rows are editable only when sourceType is absent or
    /// "manual". A row whose sourceType is, for example, "payroll" shows ReadOnlyNote instead.
    /// </summary>
    public static readonly Dictionary<string, ModuleDef> All = new[]
    {
        new ModuleDef
        {
            // The column renderers take the row and the lookups. The optional third argument is a
            // relative width, so 2.4 makes the Project column wider than columns that give no
            // width. The Project column shows "name  ·  code", with "new" in place of a missing
            // code. Progress is read as a whole number, so a stored 45 shows as "45%". The manager
            // id is turned into a name through the users lookup. StatusOptions and the status
            // field's Options are two separate arrays with the same values, so a new status must
            // be added to both. Defaults are strings even for number fields, as with Budget "0".
            Key = "projects", Table = "projects", Title = "Projects", Singular = "project",
            Description = "Budgets, timelines and progress for every site.",
            SearchKeys = new[] { "name", "code", "clientName" },
            StatusKey = "status",
            StatusOptions = Fmt.Opts("planning", "in_progress", "on_hold", "completed", "cancelled"),
            CreatePerm = "projects.create", UpdatePerm = "projects.update", DeletePerm = "projects.delete",
            Columns = new[]
            {
                new ColumnDef("Project", (r, _) => $"{JsonX.Str(r["name"])}  ·  {JsonX.Str(r["code"]) ?? "new"}", 2.4),
                new ColumnDef("Client", (r, _) => Fmt.Text(r["clientName"])),
                new ColumnDef("Status", (r, _) => Fmt.Title(r["status"])),
                new ColumnDef("Priority", (r, _) => Fmt.Title(r["priority"]), 0.8),
                new ColumnDef("Budget", (r, _) => Fmt.Money(r["budget"], r["currency"])),
                new ColumnDef("Progress", (r, _) => $"{JsonX.Long(r["progress"])}%", 0.7),
                new ColumnDef("Manager", (r, l) => Lookups.Name(l.Users, r["managerId"])),
                new ColumnDef("Due", (r, _) => Fmt.Date(r["endDate"])),
            },
            Fields = new[]
            {
                new FieldDef { Key = "name", Label = "Project name", Required = true, Wide = true },
                new FieldDef { Key = "status", Label = "Status", Kind = FieldKind.Select,
                    Options = Fmt.Opts("planning", "in_progress", "on_hold", "completed", "cancelled"), Default = "planning" },
                new FieldDef { Key = "priority", Label = "Priority", Kind = FieldKind.Select,
                    Options = Priorities, Default = "medium" },
                new FieldDef { Key = "managerId", Label = "Project manager", Kind = FieldKind.Select, Source = "users" },
                new FieldDef { Key = "budget", Label = "Budget", Kind = FieldKind.Number, Default = "0" },
                new FieldDef { Key = "currency", Label = "Currency", Kind = FieldKind.Select, Options = Currencies, Default = "USD" },
                new FieldDef { Key = "progress", Label = "Progress %", Kind = FieldKind.Number, Default = "0" },
                new FieldDef { Key = "startDate", Label = "Start date", Kind = FieldKind.Date },
                new FieldDef { Key = "endDate", Label = "Planned end", Kind = FieldKind.Date },
                new FieldDef { Key = "clientName", Label = "Client name" },
                new FieldDef { Key = "clientPhone", Label = "Client phone" },
                new FieldDef { Key = "clientEmail", Label = "Client email" },
                new FieldDef { Key = "siteAddress", Label = "Site address", Wide = true },
                new FieldDef { Key = "latitude", Label = "Latitude", Kind = FieldKind.Number },
                new FieldDef { Key = "longitude", Label = "Longitude", Kind = FieldKind.Number },
                new FieldDef { Key = "description", Label = "Description", Kind = FieldKind.Multiline, Wide = true },
            },
        },
        new ModuleDef
        {
            Key = "tasks", Table = "tasks", Title = "Tasks", Singular = "task",
            Description = "Delegated work across your projects.",
            SearchKeys = new[] { "title", "description" },
            StatusKey = "status",
            StatusOptions = Fmt.Opts("pending", "in_progress", "completed", "cancelled"),
            CreatePerm = "tasks.create", UpdatePerm = "tasks.update", DeletePerm = "tasks.create",
            SortKey = r => JsonX.Str(r["dueDate"]) ?? "9999", SortDescending = false,
            RowTitle = (r, _) => JsonX.Str(r["title"]) ?? "",
            Columns = new[]
            {
                new ColumnDef("Task", (r, _) => Fmt.Text(r["title"]), 2.4),
                new ColumnDef("Project", (r, l) => Lookups.Name(l.Projects, r["projectId"])),
                new ColumnDef("Assignee", (r, l) => Lookups.Name(l.Users, r["assigneeId"])),
                new ColumnDef("Priority", (r, _) => Fmt.Title(r["priority"]), 0.8),
                new ColumnDef("Due", (r, _) => Fmt.Date(r["dueDate"])),
                new ColumnDef("Status", (r, _) => Fmt.Title(r["status"])),
            },
            Fields = new[]
            {
                new FieldDef { Key = "title", Label = "Title", Required = true, Wide = true },
                new FieldDef { Key = "status", Label = "Status", Kind = FieldKind.Select,
                    Options = Fmt.Opts("pending", "in_progress", "completed", "cancelled"), UpdateOnly = true },
                new FieldDef { Key = "assigneeId", Label = "Assign to", Kind = FieldKind.Select, Source = "users" },
                new FieldDef { Key = "projectId", Label = "Project", Kind = FieldKind.Select, Source = "projects" },
                new FieldDef { Key = "priority", Label = "Priority", Kind = FieldKind.Select, Options = Priorities, Default = "medium" },
                new FieldDef { Key = "dueDate", Label = "Due date", Kind = FieldKind.Date },
                new FieldDef { Key = "description", Label = "Description", Kind = FieldKind.Multiline, Wide = true },
            },
        },
        new ModuleDef
        {
            Key = "calendar", Table = "calendar_events", Title = "Calendar", Singular = "event",
            Description = "Meetings, inspections and deliveries.",
            SearchKeys = new[] { "title", "location" },
            StatusKey = "type",
            StatusOptions = Fmt.Opts("meeting", "inspection", "delivery", "deadline", "site_visit", "other"),
            CreatePerm = "calendar.create", UpdatePerm = "calendar.create", DeletePerm = "calendar.create",
            SortKey = r => JsonX.Str(r["startAt"]) ?? "", SortDescending = false,
            RowTitle = (r, _) => JsonX.Str(r["title"]) ?? "",
            Columns = new[]
            {
                new ColumnDef("Event", (r, _) => Fmt.Text(r["title"]), 2.2),
                new ColumnDef("Type", (r, _) => Fmt.Title(r["type"]), 0.9),
                new ColumnDef("Starts", (r, _) => Fmt.Date(r["startAt"]), 1.3),
                new ColumnDef("Ends", (r, _) => Fmt.Date(r["endAt"]), 1.3),
                new ColumnDef("Location", (r, _) => Fmt.Text(r["location"])),
                new ColumnDef("Project", (r, l) => Lookups.Name(l.Projects, r["projectId"])),
            },
            Fields = new[]
            {
                new FieldDef { Key = "title", Label = "Title", Required = true, Wide = true },
                new FieldDef { Key = "type", Label = "Type", Kind = FieldKind.Select,
                    Options = Fmt.Opts("meeting", "inspection", "delivery", "deadline", "site_visit", "other"), Default = "meeting" },
                new FieldDef { Key = "projectId", Label = "Project", Kind = FieldKind.Select, Source = "projects" },
                new FieldDef { Key = "startAt", Label = "Starts (YYYY-MM-DD HH:mm)", Kind = FieldKind.DateTime, Required = true },
                new FieldDef { Key = "endAt", Label = "Ends (YYYY-MM-DD HH:mm)", Kind = FieldKind.DateTime, Required = true },
                new FieldDef { Key = "location", Label = "Location", Wide = true },
                new FieldDef { Key = "description", Label = "Description", Kind = FieldKind.Multiline, Wide = true },
            },
        },
        new ModuleDef
        {
            Key = "workforce", Table = "workers", Title = "Workforce", Singular = "worker",
            Description = "Your people on every site.",
            SearchKeys = new[] { "firstName", "lastName", "employeeNo", "phone", "trade" },
            StatusKey = "status",
            StatusOptions = Fmt.Opts("active", "on_leave", "inactive", "terminated"),
            CreatePerm = "workers.create", UpdatePerm = "workers.update", DeletePerm = "workers.delete",
            SortKey = r => JsonX.Str(r["firstName"]) + " " + JsonX.Str(r["lastName"]), SortDescending = false,
            RowTitle = (r, _) => JsonX.Str(r["firstName"]) + " " + JsonX.Str(r["lastName"]),
            Columns = new[]
            {
                new ColumnDef("Worker", (r, _) => JsonX.Str(r["firstName"]) + " " + JsonX.Str(r["lastName"]), 1.8),
                new ColumnDef("Emp #", (r, _) => JsonX.Str(r["employeeNo"]) ?? "new", 0.7),
                new ColumnDef("Trade", (r, _) => Fmt.Text(r["trade"])),
                new ColumnDef("Phone", (r, _) => Fmt.Text(r["phone"])),
                new ColumnDef("Rate", (r, _) => Fmt.Money(r["rate"], r["currency"]) + " / " + Fmt.Title(r["rateType"]).ToLowerInvariant(), 1.2),
                new ColumnDef("Status", (r, _) => Fmt.Title(r["status"]), 0.8),
            },
            Fields = new[]
            {
                new FieldDef { Key = "firstName", Label = "First name", Required = true },
                new FieldDef { Key = "lastName", Label = "Last name", Required = true },
                new FieldDef { Key = "trade", Label = "Trade / job" },
                new FieldDef { Key = "phone", Label = "Phone" },
                new FieldDef { Key = "email", Label = "Email" },
                new FieldDef { Key = "nationalId", Label = "National ID" },
                new FieldDef { Key = "rateType", Label = "Rate type", Kind = FieldKind.Select, Options = Fmt.Opts("daily", "hourly", "monthly"), Default = "daily" },
                new FieldDef { Key = "rate", Label = "Rate", Kind = FieldKind.Number, Default = "0" },
                new FieldDef { Key = "currency", Label = "Currency", Kind = FieldKind.Select, Options = Currencies, Default = "USD" },
                new FieldDef { Key = "status", Label = "Status", Kind = FieldKind.Select, Options = Fmt.Opts("active", "on_leave", "inactive"), Default = "active" },
                new FieldDef { Key = "hireDate", Label = "Hire date", Kind = FieldKind.Date },
                new FieldDef { Key = "bankName", Label = "Bank" },
                new FieldDef { Key = "bankAccount", Label = "Account / EcoCash #" },
                new FieldDef { Key = "address", Label = "Address", Wide = true },
                new FieldDef { Key = "notes", Label = "Notes", Kind = FieldKind.Multiline, Wide = true },
            },
        },
        new ModuleDef
        {
            Key = "attendance", Table = "attendance", Title = "Attendance", Singular = "attendance record",
            Description = "Check-ins from site and supervisor records. Approvals need a connection.",
            SearchKeys = new[] { "date", "status" },
            StatusKey = "approvalStatus",
            StatusOptions = Fmt.Opts("pending", "approved", "rejected"),
            SortKey = r => JsonX.Str(r["date"]) ?? "", RowTitle = (r, l) => Lookups.Name(l.Workers, r["workerId"]) + " · " + Fmt.Date(r["date"]),
            Columns = new[]
            {
                new ColumnDef("Worker", (r, l) => Lookups.Name(l.Workers, r["workerId"]), 1.6),
                new ColumnDef("Date", (r, _) => Fmt.Date(r["date"])),
                new ColumnDef("Project", (r, l) => Lookups.Name(l.Projects, r["projectId"]), 1.4),
                new ColumnDef("Status", (r, _) => Fmt.Title(r["status"]), 0.8),
                new ColumnDef("Hours", (r, _) => JsonX.Str(r["hoursWorked"]) ?? "—", 0.6),
                new ColumnDef("GPS", (r, _) => r["checkInWithinRadius"] == null ? "—" :
                    (JsonX.Bool(r["checkInWithinRadius"]) ? "On site" : $"{JsonX.Long(r["checkInDistance"])} m away"), 0.9),
                new ColumnDef("Approval", (r, _) => Fmt.Title(r["approvalStatus"]), 0.8),
            },
            Actions = new[]
            {
                new OnlineAction("Approve", r => JsonX.Str(r["approvalStatus"]) == "pending",
                    r => Api(() => AppServices.Api.PostAsync<object>("/attendance/approve",
                        new { ids = new[] { JsonX.Str(r["id"])! }, status = "approved" })), true, "attendance.approve"),
                new OnlineAction("Reject", r => JsonX.Str(r["approvalStatus"]) == "pending",
                    r => Api(() => AppServices.Api.PostAsync<object>("/attendance/approve",
                        new { ids = new[] { JsonX.Str(r["id"])! }, status = "rejected" })), false, "attendance.approve"),
            },
        },
        new ModuleDef
        {
            Key = "recruitment", Table = "candidates", Title = "Recruitment", Singular = "candidate",
            Description = "Candidates from application to hire.",
            SearchKeys = new[] { "firstName", "lastName", "position", "trade", "phone" },
            StatusKey = "stage",
            StatusOptions = Fmt.Opts("applied", "screening", "interview", "offer", "hired", "rejected"),
            CreatePerm = "recruitment.create", UpdatePerm = "recruitment.update", DeletePerm = "recruitment.delete",
            RowTitle = (r, _) => JsonX.Str(r["firstName"]) + " " + JsonX.Str(r["lastName"]),
            Columns = new[]
            {
                new ColumnDef("Candidate", (r, _) => JsonX.Str(r["firstName"]) + " " + JsonX.Str(r["lastName"]), 1.6),
                new ColumnDef("Position", (r, _) => Fmt.Text(r["position"]), 1.4),
                new ColumnDef("Phone", (r, _) => Fmt.Text(r["phone"])),
                new ColumnDef("Source", (r, _) => Fmt.Text(r["source"])),
                new ColumnDef("Stage", (r, _) => Fmt.Title(r["stage"]), 0.8),
            },
            Fields = new[]
            {
                new FieldDef { Key = "firstName", Label = "First name", Required = true },
                new FieldDef { Key = "lastName", Label = "Last name", Required = true },
                new FieldDef { Key = "position", Label = "Position", Required = true },
                new FieldDef { Key = "trade", Label = "Trade" },
                new FieldDef { Key = "phone", Label = "Phone" },
                new FieldDef { Key = "email", Label = "Email" },
                new FieldDef { Key = "source", Label = "Source" },
                new FieldDef { Key = "stage", Label = "Stage", Kind = FieldKind.Select,
                    Options = Fmt.Opts("applied", "screening", "interview", "offer", "rejected"), Default = "applied" },
                new FieldDef { Key = "expectedRate", Label = "Expected rate", Kind = FieldKind.Number },
                new FieldDef { Key = "rateType", Label = "Rate per", Kind = FieldKind.Select, Options = Fmt.Opts("daily", "hourly", "monthly") },
                new FieldDef { Key = "notes", Label = "Notes", Kind = FieldKind.Multiline, Wide = true },
            },
        },
        new ModuleDef
        {
            Key = "payroll", Table = "payroll_runs", Title = "Payroll", Singular = "pay run",
            Description = "Pay runs. Creating and approving runs needs a connection.",
            SearchKeys = new[] { "number" },
            StatusKey = "status",
            StatusOptions = Fmt.Opts("draft", "approved", "paid", "cancelled"),
            RowTitle = (r, _) => JsonX.Str(r["number"]) ?? "", WebPath = "/payroll",
            Columns = new[]
            {
                new ColumnDef("Run", (r, _) => Fmt.Text(r["number"]), 0.8),
                new ColumnDef("Period", (r, _) => Fmt.Date(r["periodStart"]) + " – " + Fmt.Date(r["periodEnd"]), 1.8),
                new ColumnDef("Workers", (r, _) => JsonX.Long(r["workerCount"]).ToString(), 0.6),
                new ColumnDef("Gross", (r, _) => Fmt.Money(r["totalGross"], r["currency"])),
                new ColumnDef("Net", (r, _) => Fmt.Money(r["totalNet"], r["currency"])),
                new ColumnDef("Status", (r, _) => Fmt.Title(r["status"]), 0.8),
            },
            Actions = new[]
            {
                new OnlineAction("Approve run", r => JsonX.Str(r["status"]) == "draft",
                    r => Api(() => AppServices.Api.PostAsync<object>($"/payroll/runs/{JsonX.Str(r["id"])}/approve", new { })), true, "payroll.approve"),
            },
        },
        new ModuleDef
        {
            Key = "finance", Table = "transactions", Title = "Transactions", Singular = "transaction",
            Description = "Income and expenses. Entries from petty cash, invoices and POs are read-only here.",
            SearchKeys = new[] { "description", "reference" },
            StatusKey = "type", StatusOptions = Fmt.Opts("income", "expense"),
            CreatePerm = "finance.create", UpdatePerm = "finance.update", DeletePerm = "finance.delete",
            SortKey = r => JsonX.Str(r["date"]) ?? "",
            RowTitle = (r, _) => JsonX.Str(r["description"]) ?? "",
            RowEditable = r => (JsonX.Str(r["sourceType"]) ?? "manual") == "manual",
            ReadOnlyNote = "This entry was created by another module (petty cash, invoice, PO or payroll) and is changed there.",
            Columns = new[]
            {
                new ColumnDef("Date", (r, _) => Fmt.Date(r["date"]), 0.9),
                new ColumnDef("Description", (r, _) => Fmt.Text(r["description"]), 2.2),
                new ColumnDef("Category", (r, l) => Lookups.Name(l.Categories, r["categoryId"])),
                new ColumnDef("Project", (r, l) => Lookups.Name(l.Projects, r["projectId"])),
                new ColumnDef("Type", (r, _) => Fmt.Title(r["type"]), 0.7),
                new ColumnDef("Amount", (r, _) => Fmt.Money(r["amount"], r["currency"])),
                new ColumnDef("Source", (r, _) => Fmt.Title(r["sourceType"] ?? "manual"), 0.9),
            },
            Fields = new[]
            {
                new FieldDef { Key = "type", Label = "Type", Kind = FieldKind.Select, Options = Fmt.Opts("expense", "income"), Default = "expense", Required = true },
                new FieldDef { Key = "date", Label = "Date", Kind = FieldKind.Date, Required = true },
                new FieldDef { Key = "amount", Label = "Amount", Kind = FieldKind.Number, Required = true },
                new FieldDef { Key = "currency", Label = "Currency", Kind = FieldKind.Select, Options = Currencies, Default = "USD", Required = true },
                new FieldDef { Key = "description", Label = "Description", Required = true, Wide = true },
                new FieldDef { Key = "categoryId", Label = "Category", Kind = FieldKind.Select, Source = "categories" },
                new FieldDef { Key = "projectId", Label = "Project", Kind = FieldKind.Select, Source = "projects" },
                new FieldDef { Key = "vendorId", Label = "Vendor", Kind = FieldKind.Select, Source = "vendors" },
                new FieldDef { Key = "paymentMethod", Label = "Payment method", Kind = FieldKind.Select,
                    Options = Fmt.Opts("cash", "bank_transfer", "ecocash", "card", "cheque", "other"), Default = "cash" },
                new FieldDef { Key = "reference", Label = "Reference" },
            },
        },
        new ModuleDef
        {
            Key = "invoices", Table = "invoices", Title = "Invoices & Quotes", Singular = "invoice",
            Description = "Client invoices and quotations. Creating and sending them is done online for now.",
            SearchKeys = new[] { "number", "clientName" },
            StatusKey = "status",
            StatusOptions = Fmt.Opts("draft", "sent", "partially_paid", "paid", "overdue", "cancelled", "accepted", "rejected", "expired"),
            RowTitle = (r, _) => JsonX.Str(r["number"]) + " · " + JsonX.Str(r["clientName"]),
            SortKey = r => JsonX.Str(r["issueDate"]) ?? "", WebPath = "/invoices",
            Columns = new[]
            {
                new ColumnDef("Number", (r, _) => Fmt.Text(r["number"]), 0.9),
                new ColumnDef("Kind", (r, _) => Fmt.Title(r["kind"]), 0.7),
                new ColumnDef("Client", (r, _) => Fmt.Text(r["clientName"]), 1.6),
                new ColumnDef("Issued", (r, _) => Fmt.Date(r["issueDate"])),
                new ColumnDef("Due", (r, _) => Fmt.Date(r["dueDate"])),
                new ColumnDef("Total", (r, _) => Fmt.Money(r["total"], r["currency"])),
                new ColumnDef("Paid", (r, _) => Fmt.Money(r["amountPaid"], r["currency"])),
                new ColumnDef("Status", (r, _) => Fmt.Title(r["status"]), 0.9),
            },
        },
        new ModuleDef
        {
            Key = "petty-cash", Table = "petty_cash_entries", Title = "Petty Cash", Singular = "entry",
            Description = "Wallet activity and expenses awaiting approval. Reviews need a connection.",
            SearchKeys = new[] { "description", "vendorName" },
            StatusKey = "status",
            StatusOptions = Fmt.Opts("pending", "approved", "rejected"),
            RowTitle = (r, _) => JsonX.Str(r["description"]) ?? "", WebPath = "/petty-cash",
            Columns = new[]
            {
                new ColumnDef("Date", (r, _) => Fmt.Date(r["date"]), 0.9),
                new ColumnDef("Wallet", (r, l) => Lookups.Name(l.Wallets, r["walletId"]), 1.2),
                new ColumnDef("Type", (r, _) => Fmt.Title(r["type"]), 0.8),
                new ColumnDef("Description", (r, _) => Fmt.Text(r["description"]), 2.0),
                new ColumnDef("Amount", (r, l) => Fmt.Money(r["amount"], JsonX.Str(r["walletId"]) is {} a && l.WalletCurrency.TryGetValue(a, out var c) ? c : "USD")),
                new ColumnDef("Status", (r, _) => Fmt.Title(r["status"]), 0.8),
            },
            Actions = new[]
            {
                new OnlineAction("Approve", r => JsonX.Str(r["status"]) == "pending" && JsonX.Str(r["type"]) == "expense",
                    r => Api(() => AppServices.Api.PostAsync<object>($"/petty-cash/entries/{JsonX.Str(r["id"])}/review", new { status = "approved" })), true, "petty_cash.approve"),
                new OnlineAction("Reject", r => JsonX.Str(r["status"]) == "pending" && JsonX.Str(r["type"]) == "expense",
                    r => Api(() => AppServices.Api.PostAsync<object>($"/petty-cash/entries/{JsonX.Str(r["id"])}/review", new { status = "rejected" })), false, "petty_cash.approve"),
            },
        },
        new ModuleDef
        {
            Key = "vendors", Table = "vendors", Title = "Vendors", Singular = "vendor",
            Description = "Suppliers and subcontractors.",
            SearchKeys = new[] { "name", "contactPerson", "phone", "email" },
            StatusKey = "status",
            StatusOptions = Fmt.Opts("active", "inactive"),
            CreatePerm = "vendors.create", UpdatePerm = "vendors.update", DeletePerm = "vendors.delete",
            SortKey = r => JsonX.Str(r["name"]) ?? "", SortDescending = false,
            Columns = new[]
            {
                new ColumnDef("Vendor", (r, _) => Fmt.Text(r["name"]), 2.0),
                new ColumnDef("Category", (r, _) => Fmt.Title(r["category"])),
                new ColumnDef("Contact", (r, _) => Fmt.Text(r["contactPerson"])),
                new ColumnDef("Phone", (r, _) => Fmt.Text(r["phone"])),
                new ColumnDef("Rating", (r, _) => r["rating"] != null ? JsonX.Num(r["rating"]).ToString("0.0") : "—", 0.6),
                new ColumnDef("Status", (r, _) => Fmt.Title(r["status"]), 0.7),
            },
            Fields = new[]
            {
                new FieldDef { Key = "name", Label = "Name", Required = true, Wide = true },
                new FieldDef { Key = "category", Label = "Category", Kind = FieldKind.Select,
                    Options = Fmt.Opts("supplier", "subcontractor", "equipment", "transport", "services", "other"), Default = "supplier" },
                new FieldDef { Key = "status", Label = "Status", Kind = FieldKind.Select, Options = Fmt.Opts("active", "inactive"), Default = "active" },
                new FieldDef { Key = "contactPerson", Label = "Contact person" },
                new FieldDef { Key = "phone", Label = "Phone" },
                new FieldDef { Key = "whatsapp", Label = "WhatsApp" },
                new FieldDef { Key = "email", Label = "Email" },
                new FieldDef { Key = "address", Label = "Address", Wide = true },
                new FieldDef { Key = "taxNumber", Label = "Tax / BP number" },
                new FieldDef { Key = "paymentTerms", Label = "Payment terms" },
                new FieldDef { Key = "bankDetails", Label = "Bank details", Kind = FieldKind.Multiline, Wide = true },
                new FieldDef { Key = "notes", Label = "Notes", Kind = FieldKind.Multiline, Wide = true },
            },
        },
        new ModuleDef
        {
            Key = "requests", Table = "intent_requests", Title = "Material Requests", Singular = "request",
            Description = "Site requests for materials. Reviews need a connection.",
            SearchKeys = new[] { "number", "notes" },
            StatusKey = "status",
            StatusOptions = Fmt.Opts("pending", "approved", "rejected", "ordered", "delivered", "completed", "cancelled"),
            RowTitle = (r, l) => JsonX.Str(r["number"]) + " · " + Lookups.Name(l.Projects, r["projectId"]), WebPath = "/requests",
            Columns = new[]
            {
                new ColumnDef("Request", (r, _) => Fmt.Text(r["number"]), 0.9),
                new ColumnDef("Project", (r, l) => Lookups.Name(l.Projects, r["projectId"]), 1.6),
                new ColumnDef("Requested by", (r, l) => Lookups.Name(l.Users, r["requestedBy"])),
                new ColumnDef("Priority", (r, _) => Fmt.Title(r["priority"]), 0.8),
                new ColumnDef("Needed by", (r, _) => Fmt.Date(r["neededBy"])),
                new ColumnDef("Status", (r, _) => Fmt.Title(r["status"]), 0.8),
            },
            Actions = new[]
            {
                new OnlineAction("Approve", r => JsonX.Str(r["status"]) == "pending",
                    r => Api(() => AppServices.Api.PostAsync<object>($"/requests/{JsonX.Str(r["id"])}/review", new { status = "approved" })), true, "intent_requests.approve"),
                new OnlineAction("Reject", r => JsonX.Str(r["status"]) == "pending",
                    r => Api(() => AppServices.Api.PostAsync<object>($"/requests/{JsonX.Str(r["id"])}/review", new { status = "rejected" })), false, "intent_requests.approve"),
            },
        },
        new ModuleDef
        {
            Key = "purchase-orders", Table = "purchase_orders", Title = "Purchase Orders", Singular = "purchase order",
            Description = "Orders to suppliers. Approval, sending and receiving need a connection.",
            SearchKeys = new[] { "number", "notes" },
            StatusKey = "status",
            StatusOptions = Fmt.Opts("draft", "pending_approval", "approved", "sent", "partially_delivered", "delivered", "closed", "cancelled"),
            RowTitle = (r, l) => JsonX.Str(r["number"]) + " · " + Lookups.Name(l.Vendors, r["vendorId"]),
            SortKey = r => JsonX.Str(r["orderDate"]) ?? "", WebPath = "/purchase-orders",
            Columns = new[]
            {
                new ColumnDef("PO #", (r, _) => Fmt.Text(r["number"]), 0.8),
                new ColumnDef("Vendor", (r, l) => Lookups.Name(l.Vendors, r["vendorId"]), 1.6),
                new ColumnDef("Project", (r, l) => Lookups.Name(l.Projects, r["projectId"]), 1.4),
                new ColumnDef("Ordered", (r, _) => Fmt.Date(r["orderDate"])),
                new ColumnDef("Total", (r, _) => Fmt.Money(r["total"], r["currency"])),
                new ColumnDef("Paid", (r, _) => Fmt.Money(r["amountPaid"], r["currency"])),
                new ColumnDef("Status", (r, _) => Fmt.Title(r["status"]), 1.0),
            },
            Actions = new[]
            {
                new OnlineAction("Approve", r => JsonX.Str(r["status"]) is "pending_approval" or "draft",
                    r => Api(() => AppServices.Api.PostAsync<object>($"/purchase-orders/{JsonX.Str(r["id"])}/approve", new { status = "approved" })), true, "purchase_orders.approve"),
                new OnlineAction("Send to vendor", r => JsonX.Str(r["status"]) == "approved",
                    r => Api(() => AppServices.Api.PostAsync<object>($"/purchase-orders/{JsonX.Str(r["id"])}/send", new { })), false, "purchase_orders.create"),
            },
        },
        new ModuleDef
        {
            Key = "materials", Table = "materials", Title = "Materials", Singular = "material",
            Description = "Inventory and stock levels.",
            SearchKeys = new[] { "name", "sku", "category" },
            StatusKey = "status",
            StatusOptions = Fmt.Opts("active", "inactive"),
            CreatePerm = "materials.create", UpdatePerm = "materials.update", DeletePerm = "materials.delete",
            SortKey = r => JsonX.Str(r["name"]) ?? "", SortDescending = false,
            Columns = new[]
            {
                new ColumnDef("Material", (r, _) => Fmt.Text(r["name"]), 1.8),
                new ColumnDef("SKU", (r, _) => JsonX.Str(r["sku"]) ?? "new", 0.8),
                new ColumnDef("Category", (r, _) => Fmt.Text(r["category"])),
                new ColumnDef("On hand", (r, _) => $"{JsonX.Num(r["quantityOnHand"]):0.###} {JsonX.Str(r["unit"])}"),
                new ColumnDef("Reorder at", (r, _) => $"{JsonX.Num(r["reorderLevel"]):0.###}", 0.8),
                new ColumnDef("Unit cost", (r, _) => Fmt.Money(r["unitCost"], r["currency"])),
                new ColumnDef("Supplier", (r, l) => Lookups.Name(l.Vendors, r["preferredVendorId"])),
            },
            Fields = new[]
            {
                new FieldDef { Key = "name", Label = "Name", Required = true, Wide = true },
                new FieldDef { Key = "category", Label = "Category" },
                new FieldDef { Key = "unit", Label = "Unit", Required = true, Default = "bag" },
                new FieldDef { Key = "unitCost", Label = "Unit cost", Kind = FieldKind.Number, Default = "0" },
                new FieldDef { Key = "currency", Label = "Currency", Kind = FieldKind.Select, Options = Currencies, Default = "USD" },
                new FieldDef { Key = "reorderLevel", Label = "Reorder level", Kind = FieldKind.Number, Default = "0" },
                new FieldDef { Key = "openingStock", Label = "Opening stock", Kind = FieldKind.Number, CreateOnly = true },
                new FieldDef { Key = "preferredVendorId", Label = "Preferred supplier", Kind = FieldKind.Select, Source = "vendors" },
                new FieldDef { Key = "location", Label = "Store location" },
                new FieldDef { Key = "notes", Label = "Notes", Kind = FieldKind.Multiline, Wide = true },
            },
        },
        new ModuleDef
        {
            Key = "tools", Table = "tools", Title = "Tools & Equipment", Singular = "tool",
            Description = "Register, condition and service dates. Check-out and maintenance logs are done online.",
            SearchKeys = new[] { "name", "code", "serialNumber" },
            StatusKey = "status",
            StatusOptions = Fmt.Opts("available", "assigned", "maintenance", "retired"),
            CreatePerm = "tools.create", UpdatePerm = "tools.update", DeletePerm = "tools.delete",
            SortKey = r => JsonX.Str(r["name"]) ?? "", SortDescending = false,
            Columns = new[]
            {
                new ColumnDef("Tool", (r, _) => Fmt.Text(r["name"]), 1.8),
                new ColumnDef("Code", (r, _) => JsonX.Str(r["code"]) ?? "new", 0.7),
                new ColumnDef("Category", (r, _) => Fmt.Text(r["category"])),
                new ColumnDef("Status", (r, _) => Fmt.Title(r["status"]), 0.9),
                new ColumnDef("Condition", (r, _) => Fmt.Title(r["condition"]), 0.8),
                new ColumnDef("Next service", (r, _) => Fmt.Date(r["nextMaintenanceDate"])),
            },
            Fields = new[]
            {
                new FieldDef { Key = "name", Label = "Name", Required = true, Wide = true },
                new FieldDef { Key = "category", Label = "Category" },
                new FieldDef { Key = "serialNumber", Label = "Serial number" },
                new FieldDef { Key = "condition", Label = "Condition", Kind = FieldKind.Select,
                    Options = Fmt.Opts("new", "good", "fair", "poor", "damaged", "lost"), Default = "good" },
                new FieldDef { Key = "purchaseDate", Label = "Purchase date", Kind = FieldKind.Date },
                new FieldDef { Key = "purchaseCost", Label = "Purchase cost", Kind = FieldKind.Number },
                new FieldDef { Key = "currency", Label = "Currency", Kind = FieldKind.Select, Options = Currencies, Default = "USD" },
                new FieldDef { Key = "maintenanceIntervalDays", Label = "Service every (days)", Kind = FieldKind.Number },
                new FieldDef { Key = "nextMaintenanceDate", Label = "Next service date", Kind = FieldKind.Date },
                new FieldDef { Key = "notes", Label = "Notes", Kind = FieldKind.Multiline, Wide = true },
            },
        },
        new ModuleDef
        {
            Key = "documents", Table = "documents", Title = "Documents", Singular = "document",
            Description = "Contracts, drawings and permits. Opening and uploading files needs a connection.",
            SearchKeys = new[] { "title", "description", "category" },
            StatusKey = "category",
            StatusOptions = Fmt.Opts("contract", "drawing", "permit", "report", "invoice", "receipt", "photo", "hr", "other"),
            RowTitle = (r, _) => JsonX.Str(r["title"]) ?? "",
            SortKey = r => JsonX.Str(r["updatedAt"]) ?? "", WebPath = "/documents",
            Columns = new[]
            {
                new ColumnDef("Document", (r, _) => Fmt.Text(r["title"]), 2.2),
                new ColumnDef("Category", (r, _) => Fmt.Title(r["category"])),
                new ColumnDef("Linked to", (r, l) => JsonX.Str(r["entityType"]) == "project" ? Lookups.Name(l.Projects, r["entityId"]) : Fmt.Title(r["entityType"] ?? "general")),
                new ColumnDef("Version", (r, _) => $"v{JsonX.Long(r["currentVersion"])}", 0.6),
                new ColumnDef("Updated", (r, _) => Fmt.Date(r["updatedAt"])),
            },
            Actions = new[]
            {
                new OnlineAction("Open file", r => JsonX.Str(r["currentFileId"]) != null, async r =>
                {
                    // Offered only when the row has a currentFileId, so the id placed in the path
                    // is never null here. The server is asked for a URL to the file. The action is
                    // not wrapped in Api, so no sync follows the request.
                    var res = await AppServices.Api.GetAsync<JsonObject>($"/files/{JsonX.Str(r["currentFileId"])}/url");
                    // The file is opened only when the response has a "url" that JsonX.Str reads
                    // as a string. If the key is missing or null, the action ends without opening
                    // anything and without raising an error.
                    if (JsonX.Str(res["url"]) is { } url) Launcher.Open(url);
                }),
            },
        },
        new ModuleDef
        {
            Key = "team", Table = "users", Title = "Team", Singular = "user",
            Description = "People with access to your workspace. Invites and roles are managed online.",
            SearchKeys = new[] { "firstName", "lastName", "email" },
            StatusKey = "status",
            StatusOptions = Fmt.Opts("active", "invited", "suspended"),
            RowTitle = (r, _) => JsonX.Str(r["firstName"]) + " " + JsonX.Str(r["lastName"]),
            SortKey = r => JsonX.Str(r["firstName"]) + " " + JsonX.Str(r["lastName"]), SortDescending = false,
            WebPath = "/settings/users",
            Columns = new[]
            {
                new ColumnDef("Name", (r, _) => JsonX.Str(r["firstName"]) + " " + JsonX.Str(r["lastName"]), 1.6),
                new ColumnDef("Email", (r, _) => Fmt.Text(r["email"]), 1.8),
                new ColumnDef("Job title", (r, _) => Fmt.Text(r["jobTitle"])),
                new ColumnDef("Status", (r, _) => Fmt.Title(r["status"]), 0.8),
                new ColumnDef("Last login", (r, _) => Fmt.Date(r["lastLoginAt"])),
            },
        },
    }.ToDictionary(m => m.Key);
}
