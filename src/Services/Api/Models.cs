/*
 * Immutable records that carry data for the desktop client's API layer: login and token refresh,
 * users, projects, workers, expenses, attendance, petty-cash funds, dashboard summaries, reports,
 * owners and a report queue. Request records pair with create, update or action calls, and
 * response records hold what comes back. Dates and timestamps are kept as strings throughout, so
 * any parsing or formatting happens wherever the records are used. ApiResult wraps any payload
 * with success, error, queued and status information, and OutboxEntry holds a method, path and
 * body string.
 */
using System.Text.Json;

namespace PelvoTo.Desktop.Services.Api;

public sealed record LoginRequest(string Email, string Password);
/// <summary>
/// Login returns both an access token and a refresh token, and RefreshResponse replaces all three
/// token fields, including a new refresh token.
/// </summary>
public sealed record LoginResponse(string Token, string RefreshToken, string ExpiresAt, User User);
public sealed record RefreshRequest(string RefreshToken);
public sealed record RefreshResponse(string Token, string RefreshToken, string ExpiresAt);
public sealed record ChangePasswordRequest(string CurrentPassword, string NewPassword);

public sealed record User(long Id, string Name, string Email, string Role, decimal WageRate, string? LastLoginAt);

public sealed record Project(long Id, string Name, string ProjectNo, string Client, string BillingType, decimal BudgetTotal, string Status);
public sealed record CreateProjectRequest(string Name, string Client, string BillingType, decimal BudgetTotal, string? StartDate = null, string? EndDate = null, string? Notes = null);
/// <summary>
/// Every member is nullable with a null default, so a caller can name only the fields it sets, for
/// example new UpdateProjectRequest(Status: "closed").
/// </summary>
public sealed record UpdateProjectRequest(string? Name = null, string? Client = null, string? BillingType = null, decimal? BudgetTotal = null, string? Status = null, string? StartDate = null, string? EndDate = null, string? Notes = null);

public sealed record Worker(long Id, string Name, decimal DailyRate, decimal OtMultiplier, string? Phone, string Status);
/// <summary>
/// OtMultiplier is optional on create, while Worker always carries a non-null value.
/// </summary>
public sealed record CreateWorkerRequest(string Name, decimal DailyRate, decimal? OtMultiplier = null, string? Phone = null, string? JoinedDate = null, string? Notes = null);
public sealed record UpdateWorkerRequest(string? Name = null, decimal? DailyRate = null, decimal? OtMultiplier = null, string? Phone = null, string? Status = null, string? JoinedDate = null, string? Notes = null);

public sealed record Expense(long Id, long ProjectId, string Category, decimal Amount, string Date, string? Notes);
/// <summary>
/// AllocationPercents and IdempotencyKey are optional and default to null, so a plain expense needs
/// only the first five values.
/// </summary>
public sealed record AddExpenseRequest(long ProjectId, string Category, decimal Amount, string Date, string Reason, string? Notes = null, IReadOnlyList<decimal>? AllocationPercents = null, string? IdempotencyKey = null);

/// <summary>
/// OtHours defaults to 0 and ProjectId to null when a record is built without them.
/// </summary>
public sealed record AttendanceRecord(long Id, long WorkerId, string Date, string Status, decimal OtHours = 0, long? ProjectId = null);
public sealed record DayAttendance(string Date, IReadOnlyList<AttendanceRecord> Records);
/// <summary>
/// One date, one OtHours value and one project go with two arrays of worker ids, and Force is a
/// string rather than a flag.
/// </summary>
public sealed record SaveAttendanceRequest(string Date, long[] PresentWorkerIds, long[] OtWorkerIds, decimal OtHours, long ProjectId, string Reason, string? Force = null);

/// <summary>
/// Amount is nullable, so a fund may have no recorded amount.
/// </summary>
public sealed record Fund(long Id, string Title, string FundedOn, decimal? Amount);
public sealed record FundDetail(Fund Fund, IReadOnlyList<PettyTransaction> Transactions);
public sealed record PettyTransaction(long Id, long FundId, string Kind, decimal Amount, string Date, string Reason);
public sealed record DashboardCard(string Title, decimal Value, string Subtitle);

public sealed record DashboardSummary(
    IReadOnlyList<DashboardCard> Cards,
    IReadOnlyList<Project> ActiveProjects,
    IReadOnlyList<DashboardChartPoint> AttendanceTrend,
    IReadOnlyList<DashboardBarItem> ExpenseBreakdown,
    IReadOnlyList<PettyFundSummary> FundSummaries,
    IReadOnlyList<DashboardAlert> Alerts,
    IReadOnlyList<DashboardActivity> RecentActivity,
    IReadOnlyList<Project> TopProjects,
    IReadOnlyList<Worker> TopWorkers);
public sealed record DashboardChartPoint(string Day, int Workers);
public sealed record DashboardAlert(long Id, string Type, string? Message, string? CreatedAt);
public sealed record DashboardActivity(string Type, string ConfirmedAt, string ReferenceId, string? Summary);
public sealed record PettyFundSummary(long ProjectId, string ProjectName, decimal BalanceRemaining);
public sealed record ExpenseBreakdownItem(string Category, decimal Amount);
public sealed record DashboardBarItem(string Label, decimal Value, string ValueLabel, string Percent)
{
    /// <summary>
    /// Converts the decimal Value to double for numeric bindings; the conversion rounds to the
    /// nearest double, so 12.5m becomes 12.5.
    /// </summary>
    public double ValueDouble => (double)Value;
}

public sealed record Report(string ProjectName, string ProjectNo, string BillingType,
    decimal BudgetTotal, decimal BudgetUsagePercent, decimal TotalLabourCost,
    decimal TotalExpenses, decimal TotalCost, decimal RemainingBudget, IReadOnlyList<ReportExpense> Expenses);
public sealed record ReportExpense(string Date, string Category, decimal Amount, string? Notes);

public sealed record Owner(long Id, string Name, string Email, string? LastLoginAt, string? Seat);
public sealed record InviteOwnerRequest(string Name, string Email, string? Password = null);
public sealed record UpdateOwnerRequest(string? Name = null);
/// <summary>
/// TempPassword is nullable and is meant to be read alongside TempPasswordGenerated.
/// </summary>
public sealed record InviteOwnerResponse(long Id, string Name, string Email, string Seat, bool TempPasswordGenerated, string? TempPassword);

public sealed record ReportQueueItem(long Id, string Type, string RequestedBy, string PeriodFrom, string PeriodTo, string Status, string? EmardQueryId, string? EmardValidationDate, string? DownloadedAt, string ValidUntil, string CreatedAt);

public sealed record OutboxEntry(long Id, string Method, string Path, string BodyJson, string CreatedAt);

/// <summary>
/// StatusCode is 0 unless given, and Data stays null on failures built without a payload.
/// </summary>
public sealed record ApiResult<T>(bool Success, T? Data, string? Error, bool Queued, int StatusCode = 0);
