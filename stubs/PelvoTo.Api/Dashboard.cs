// Stand-in for the PelvoTo API server (not part of this product): GET /dashboard, computed from the Store.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PelvoTo.Api;

public static class Dashboard
{
    private static double Num(JsonNode? n) =>
        double.TryParse(n is JsonValue v && v.GetValueKind() == JsonValueKind.String ? (string)n! : n?.ToJsonString(),
            NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0;

    private static string? Str(JsonObject row, string key) => row[key] is JsonValue v && v.GetValueKind() == JsonValueKind.String ? (string)v! : null;

    public static object Build(Store store, Account account)
    {
        var today = DateTime.Today;
        static string Day(DateTime d) => d.ToString("yyyy-MM-dd");
        var projects = store.All("projects");
        var active = projects.Where(p => Str(p, "status") == "in_progress").ToList();
        var workers = store.All("workers");
        var attendance = store.All("attendance");
        var expenses = store.All("transactions").Where(t => Str(t, "type") == "expense").ToList();
        int PresentOn(DateTime day) => attendance.Count(a => Str(a, "date") == Day(day) && Str(a, "status") is "present" or "late");
        double ExpensesIn(DateTime month) => expenses
            .Where(t => DateTime.TryParse(Str(t, "date"), CultureInfo.InvariantCulture, out var d) && d >= month && d < month.AddMonths(1))
            .Sum(t => Num(t["amount"]));
        var thisMonth = new DateTime(today.Year, today.Month, 1);
        var budgetTotal = projects.Sum(p => Num(p["budget"]));
        var budgetSpent = expenses.Where(t => Str(t, "projectId") is not null).Sum(t => Num(t["amount"]));

        return new
        {
            today = Day(today),
            projects = new { active = active.Count, total = projects.Count },
            workforce = new { active = workers.Count(w => Str(w, "status") == "active"), total = workers.Count, presentToday = PresentOn(today) },
            attendance = new { days = Enumerable.Range(-6, 7).Select(i => new { date = Day(today.AddDays(i)), present = PresentOn(today.AddDays(i)) }) },
            finance = account.Permissions.Contains("finance.view")
                ? new
                {
                    expensesThisMonth = ExpensesIn(thisMonth),
                    expensesLastMonth = ExpensesIn(thisMonth.AddMonths(-1)),
                    budgetTotal, budgetSpent,
                    budgetUtilization = budgetTotal > 0 ? Math.Round(100 * budgetSpent / budgetTotal, 1) : 0,
                    currency = "USD",
                }
                : null,
            pending = new
            {
                attendance = attendance.Count(a => Str(a, "approvalStatus") == "pending"),
                pettyCash = store.All("petty_cash_entries").Count(e => Str(e, "status") == "pending"),
            },
            recentProjects = active.OrderByDescending(p => Str(p, "updatedAt")).Take(5)
                .Select(p => new { id = Str(p, "id"), name = Str(p, "name"), status = Str(p, "status"), progress = (int)Num(p["progress"]) }),
            activity = store.Activity(10),
        };
    }
}
