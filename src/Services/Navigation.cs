/*
 * Holds the desktop sidebar as fixed data: six groups, each with a title, an icon key and an
 * ordered array of entries. Groups is built once as a static read-only list, and nothing here
 * filters, sorts or renders it, so permission checks happen wherever it is read.
 */
using System.Collections.Generic;

namespace PelvoTo.Desktop.Services;

/// <summary>One sidebar item: the area it opens, its label, icon key, and the permissions that gate it.</summary>
public sealed record NavEntry(string Key, string Label, string Icon, string[] Perms);

/// <summary>
/// A sidebar section: Title and Icon describe its header, and Items holds its entries in the order
/// they are written below.
/// </summary>
public sealed record NavGroup(string Title, string Icon, NavEntry[] Items);

/// <summary>
/// Entry keys are unique across all groups, and permission names are not derived from them:
/// requests needs intent_requests.view, workforce needs workers.view and team needs users.view, so
/// renaming a key leaves its gate unchanged. Dashboard, Settings and Sync list no permissions.
/// </summary>
public static class Navigation
{
    /// <summary>The desktop sidebar: its sections and their items, each item scoped by the permissions it
    /// lists (none means always shown).</summary>
    public static readonly IReadOnlyList<NavGroup> Groups =
    [
        new("Menu", "grid", [
            new("dashboard", "Dashboard", "dashboard", []),
            new("projects", "Projects", "folder", ["projects.view"]),
            new("tasks", "Tasks", "tasks", ["tasks.view"]),
            new("calendar", "Calendar", "calendar", ["calendar.view"]),
        ]),
        new("People", "users", [
            new("workforce", "Workforce", "hardhat", ["workers.view"]),
            new("attendance", "Attendance", "attendance", ["attendance.view"]),
            new("recruitment", "Recruitment", "userplus", ["recruitment.view"]),
            new("payroll", "Payroll", "banknote", ["payroll.view"]),
        ]),
        new("Finance", "landmark", [
            new("finance", "Transactions", "wallet", ["finance.view"]),
            new("invoices", "Invoices & Quotes", "receipt", ["invoices.view"]),
            new("petty-cash", "Petty Cash", "wallet", ["petty_cash.view"]),
        ]),
        new("Supply", "package", [
            new("vendors", "Vendors", "truck", ["vendors.view"]),
            new("requests", "Material Requests", "clipboard", ["intent_requests.view"]),
            new("purchase-orders", "Purchase Orders", "cart", ["purchase_orders.view"]),
            new("materials", "Materials", "boxes", ["materials.view"]),
            new("tools", "Tools & Equipment", "wrench", ["tools.view"]),
        ]),
        new("Insights", "pie", [
            new("documents", "Documents", "folderopen", ["documents.view"]),
            new("reports", "Reports", "chart", ["reports.view"]),
        ]),
        new("General", "sliders", [
            new("team", "Team", "users", ["users.view"]),
            new("settings", "Settings", "settings", []),
            new("sync", "Sync & offline", "refresh", []),
        ]),
    ];
}
