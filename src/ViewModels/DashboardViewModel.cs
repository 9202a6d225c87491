/*
 * Fetches a dashboard snapshot from the API, stores it as JSON, and turns it into display strings
 * and row collections for the view. LoadAsync runs once from the constructor and again through its
 * generated command. It sets the summary properties, then rebuilds Bars, Projects and Activity by
 * clearing and refilling them. When the request fails and a stored snapshot exists, that snapshot
 * is shown with a note; otherwise an error message is set.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.Json;
using PelvoTo.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PelvoTo.Desktop.ViewModels;

/// <summary>
/// Deserialized response body; the non-null defaults keep the mapping code working when a field is
/// absent from the JSON, while Finance stays null and skips the money figures.
/// </summary>
public sealed class DashboardData
{
    public string Today { get; set; } = "";
    public ProjectStats Projects { get; set; } = new();
    public WorkforceStats Workforce { get; set; } = new();
    public AttendanceStats Attendance { get; set; } = new();
    public FinanceStats? Finance { get; set; }
    public PendingStats Pending { get; set; } = new();
    public RecentProject[] RecentProjects { get; set; } = Array.Empty<RecentProject>();
    public ActivityItem[] Activity { get; set; } = Array.Empty<ActivityItem>();
}

public sealed class ProjectStats { public int Active { get; set; } public int Total { get; set; } }
public sealed class WorkforceStats { public int Active { get; set; } public int Total { get; set; } public int PresentToday { get; set; } }
public sealed class AttendanceStats { public AttendanceDay[] Days { get; set; } = Array.Empty<AttendanceDay>(); }
public sealed class AttendanceDay { public string Date { get; set; } = ""; public int Present { get; set; } }
public sealed class FinanceStats
{
    public double ExpensesThisMonth { get; set; }
    public double ExpensesLastMonth { get; set; }
    public double BudgetTotal { get; set; }
    public double BudgetSpent { get; set; }
    public double BudgetUtilization { get; set; }
    public string Currency { get; set; } = "USD";
}
public sealed class PendingStats { public int Attendance { get; set; } public int PettyCash { get; set; } }
public sealed class RecentProject { public string Id { get; set; } = ""; public string Name { get; set; } = ""; public string Status { get; set; } = ""; public int Progress { get; set; } }
public sealed class ActivityItem { public string Id { get; set; } = ""; public string Action { get; set; } = ""; public string Entity { get; set; } = ""; public string? UserName { get; set; } public DateTime CreatedAt { get; set; } }

/// <summary>
/// One attendance column; Height is computed in LoadAsync, and IsMax and IsEmpty let the view style
/// the tallest and zero-count days.
/// </summary>
public sealed class BarItem
{
    public string Label { get; init; } = "";
    public double Height { get; init; }
    public string Value { get; init; } = "";
    public bool IsMax { get; init; }
    public bool IsEmpty { get; init; }
}

public sealed class ProjectRowItem
{
    public string Name { get; init; } = "";
    public string Status { get; init; } = "";
    /// <summary>
    /// Progress is clamped to 0–100 and scaled by 1.6, so full progress gives a width of 160.
    /// </summary>
    public double ProgressWidth { get; init; }
}

public sealed class ActivityRowItem
{
    public string Text { get; init; } = "";
    public string When { get; init; } = "";
}

public partial class DashboardViewModel : ViewModelBase
{
    /// <summary>
    /// Starts true because the constructor begins loading immediately.
    /// </summary>
    [ObservableProperty] private bool isLoading = true;
    [ObservableProperty] private string? error;
    /// <summary>
    /// The dash placeholders stay visible until a load succeeds or a stored snapshot is used.
    /// </summary>
    [ObservableProperty] private string activeProjects = "–";
    [ObservableProperty] private string activeProjectsNote = "";
    [ObservableProperty] private string present = "–";
    [ObservableProperty] private string presentNote = "";
    [ObservableProperty] private string expenses = "–";
    [ObservableProperty] private string expensesNote = "";
    [ObservableProperty] private string budget = "–";
    [ObservableProperty] private string budgetNote = "";
    [ObservableProperty] private string pendingAttendance = "0";
    [ObservableProperty] private string pendingPettyCash = "0";

    public string Greeting
    {
        get
        {
            // Before 12 gives morning and before 17 gives afternoon, so 16:30 reads afternoon and
            // 17:00 reads evening.
            var part = DateTime.Now.Hour < 12 ? "morning" : DateTime.Now.Hour < 17 ? "afternoon" : "evening";
            return $"Good {part}, {AppServices.Me?.User.FirstName}. Here's what's happening across your sites.";
        }
    }

    public ObservableCollection<BarItem> Bars { get; } = new();
    public ObservableCollection<ProjectRowItem> Projects { get; } = new();
    public ObservableCollection<ActivityRowItem> Activity { get; } = new();
    [ObservableProperty] private bool noProjects;
    [ObservableProperty] private string? cachedNote;

    /// <summary>
    /// The discard drops the task, so construction returns while the request is still running.
    /// </summary>
    public DashboardViewModel() => _ = LoadAsync();

    /// <summary>
    /// The toolkit generates a LoadCommand from this method, which lets the view trigger a reload.
    /// </summary>
    [RelayCommand]
    private async Task LoadAsync()
    {
        IsLoading = true;
        Error = null;
        // The outer finally clears IsLoading on success, on fallback and on error alike.
        try
        {
            try
            {
                DashboardData d;
                string? cached = null;
                try
                {
                    d = await AppServices.Api.GetAsync<DashboardData>("/dashboard");
                    // Stored with the same serializer options used to read it back, plus a
                    // round-trip timestamp.
                    LocalStore.Current?.SetMeta("cache.dashboard", JsonSerializer.Serialize(d, ApiClient.Json));
                    LocalStore.Current?.SetMeta("cache.dashboardAt", DateTime.Now.ToString("o"));
                    CachedNote = null;
                }
                // Offline → fall back to the last snapshot we saw.
                catch (Exception) when ((cached = LocalStore.Current?.GetMeta("cache.dashboard")) != null)
                {
                    // The filter reads the stored snapshot before this branch is chosen; with none
                    // stored, the exception goes to the outer catch and sets Error instead.
                    d = JsonSerializer.Deserialize<DashboardData>(cached!, ApiClient.Json)!;
                    // A missing or unparsable timestamp reads "earlier".
                    var ago = DateTime.TryParse(LocalStore.Current!.GetMeta("cache.dashboardAt"), out var t) ? t.ToString("d MMM HH:mm") : "earlier";
                    CachedNote = $"You're offline – showing figures from {ago}.";
                }
                ActiveProjects = d.Projects.Active.ToString();
                ActiveProjectsNote = $"{d.Projects.Total} projects in total";
                Present = $"{d.Workforce.PresentToday} / {d.Workforce.Active}";
                // For example, 18 present of 24 active gives 75% attendance today; zero active
                // shows the prompt and avoids dividing by zero.
                PresentNote = d.Workforce.Active > 0 ? $"{Math.Round(100.0 * d.Workforce.PresentToday / d.Workforce.Active)}% attendance today" : "Add workers to track attendance";
                // With no Finance block the four money fields keep their previous values.
                if (d.Finance != null)
                {
                    Expenses = Money(d.Finance.ExpensesThisMonth, d.Finance.Currency);
                    var delta = d.Finance.ExpensesThisMonth - d.Finance.ExpensesLastMonth;
                    // For example, 12,500 this month against 10,000 last month reads "Up $2,500 vs
                    // last month"; an unchanged total also reads Up.
                    ExpensesNote = $"{(delta >= 0 ? "Up" : "Down")} {Money(Math.Abs(delta), d.Finance.Currency)} vs last month";
                    // At most one decimal is shown, so 82.46 becomes 82.5%.
                    Budget = $"{d.Finance.BudgetUtilization:0.#}%";
                    BudgetNote = $"{Money(d.Finance.BudgetSpent, d.Finance.Currency)} of {Money(d.Finance.BudgetTotal, d.Finance.Currency)}";
                }
                PendingAttendance = d.Pending.Attendance.ToString();
                PendingPettyCash = d.Pending.PettyCash.ToString();

                Bars.Clear();
                // DefaultIfEmpty stops Max throwing on an empty list, and the floor of 1 avoids
                // dividing by zero when every day is zero.
                var max = Math.Max(1, d.Attendance.Days.Select(x => x.Present).DefaultIfEmpty(0).Max());
                foreach (var day in d.Attendance.Days)
                {
                    // Unparsable dates are shown as the raw string.
                    var label = DateTime.TryParse(day.Date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)
                        ? dt.ToString("ddd", CultureInfo.InvariantCulture) : day.Date;
                    // With max 20, a day of 10 gets height 75 and a day of 2 is raised to the
                    // minimum 18; zero days get a fixed 90, and every day tied at max is flagged.
                    Bars.Add(new BarItem
                    {
                        Label = label,
                        IsEmpty = day.Present == 0,
                        IsMax = day.Present == max && day.Present > 0,
                        Height = day.Present == 0 ? 90 : Math.Max(18, 150.0 * day.Present / max),
                        Value = day.Present.ToString()
                    });
                }

                Projects.Clear();
                foreach (var p in d.RecentProjects)
                    Projects.Add(new ProjectRowItem { Name = p.Name, Status = p.Status.Replace('_', ' '), ProgressWidth = Math.Clamp(p.Progress, 0, 100) * 1.6 });
                NoProjects = Projects.Count == 0;

                Activity.Clear();
                foreach (var a in d.Activity)
                    Activity.Add(new ActivityRowItem { Text = $"{a.UserName ?? "System"} · {a.Action.Replace('_', ' ')} {a.Entity.Replace('-', ' ')}", When = Ago(a.CreatedAt) });
            }
            catch (Exception ex)
            {
                // Server errors keep their own message; anything else, including a stored snapshot
                // that fails to deserialize, gets the generic text.
                Error = ex is ApiException ? ex.Message : "Couldn't load the dashboard. Check your connection.";
            }
        }
        finally { IsLoading = false; }
    }

    /// <summary>
    /// USD gets a dollar sign and other codes a prefix and space, with no decimals, so 1234.6 in
    /// EUR reads "EUR 1,235".
    /// </summary>
    private static string Money(double v, string c) => (c == "USD" ? "$" : c + " ") + v.ToString("N0", CultureInfo.InvariantCulture);

    private static string Ago(DateTime t)
    {
        // Both sides are compared in UTC; an unspecified time kind is treated as local.
        var d = DateTime.UtcNow - t.ToUniversalTime();
        // Values truncate, so 30 seconds reads "just now" and 90 minutes reads "1h ago".
        return d.TotalMinutes < 1 ? "just now" : d.TotalHours < 1 ? $"{(int)d.TotalMinutes}m ago" : d.TotalDays < 1 ? $"{(int)d.TotalHours}h ago" : $"{(int)d.TotalDays}d ago";
    }
}
