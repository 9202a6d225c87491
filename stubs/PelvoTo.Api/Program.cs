// Stand-in for the PelvoTo API server (not part of this product): the routes the desktop app calls, under
// /api, over the in-memory Store. Start: dotnet run --project stubs/PelvoTo.Api (http://localhost:4000);
// --urls sets another address, --PageSize the sync page size.
using System.Text.Json.Nodes;
using PelvoTo.Api;

StubApi.Build(args).Run();

namespace PelvoTo.Api
{
    public static class StubApi
    {
        private const string RefreshCookie = "bo_rt";

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://localhost:4000");
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var store = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            var pageSize = int.TryParse(builder.Configuration["PageSize"], out var p) ? p : 200;

            var api = app.MapGroup("/api");
            api.MapGet("/health", () => Results.Ok(new { status = "ok" }));

            api.MapPost("/auth/login", (HttpContext http, JsonObject body) =>
                store.Login((string?)body["email"] ?? "", (string?)body["password"] ?? "") is { } account
                    ? Session(http, store.StartSession(account))
                    : Error(401, "Wrong email or password."));
            api.MapPost("/auth/refresh", (HttpContext http) =>
                store.Refresh(http.Request.Cookies[RefreshCookie]) is { } session
                    ? Session(http, session)
                    : Error(401, "Your session has ended. Sign in again."));
            api.MapPost("/auth/logout", (HttpContext http) =>
            {
                store.Revoke(http.Request.Cookies[RefreshCookie]);
                http.Response.Cookies.Delete(RefreshCookie, new CookieOptions { Path = "/api/auth" });
                return Results.NoContent();
            });
            api.MapGet("/files/{id}/content", (string id) =>
                store.Files.TryGetValue(id, out var file)
                    ? Results.Text((string?)file["content"], (string?)file["contentType"])
                    : Error(404, "File not found."));

            // Everything below needs a valid access token.
            var signedIn = api.MapGroup("").AddEndpointFilter(async (ctx, next) =>
            {
                var header = ctx.HttpContext.Request.Headers.Authorization.ToString();
                var account = header.StartsWith("Bearer ") ? store.ByAccessToken(header[7..]) : null;
                if (account is null) return Error(401, "Sign in to continue.");
                ctx.HttpContext.Items["account"] = account;
                return await next(ctx);
            });
            static Account Me(HttpContext http) => (Account)http.Items["account"]!;

            signedIn.MapGet("/auth/me", (HttpContext http) =>
            {
                var a = Me(http);
                return Results.Ok(new
                {
                    user = new { id = a.Id, firstName = a.FirstName, lastName = a.LastName, email = a.Email, phone = a.Phone, jobTitle = a.JobTitle, role = new { name = a.Role } },
                    tenant = a.HasCompany ? store.Tenant : null,
                    permissions = a.Permissions,
                });
            });
            signedIn.MapPatch("/auth/me", (HttpContext http, JsonObject body) =>
            {
                store.UpdateProfile(Me(http), body);
                return Results.Ok(new { ok = true });
            });
            signedIn.MapPost("/auth/change-password", (HttpContext http, JsonObject body) =>
            {
                var a = Me(http);
                if ((string?)body["currentPassword"] != a.Password) return Error(400, "Your current password is incorrect.");
                if (((string?)body["newPassword"] ?? "").Length < 8) return Error(400, "The new password must be at least 8 characters.");
                a.Password = (string)body["newPassword"]!;
                return Results.Ok(new { ok = true });
            });

            signedIn.MapGet("/sync/pull", (long? since) => Results.Ok(store.Pull(since ?? 0, pageSize)));
            signedIn.MapPost("/sync/push", (HttpContext http, JsonObject body) =>
                Results.Ok(body["changes"]!.AsArray().Select(c => store.Push(Me(http), c!.AsObject())).ToList()));
            signedIn.MapGet("/dashboard", (HttpContext http) => Results.Ok(Dashboard.Build(store, Me(http))));

            // Online actions: permission, then the row, then the change.
            IResult Act(HttpContext http, string perm, string table, string id, JsonObject fields, string action)
            {
                var a = Me(http);
                if (!a.Permissions.Contains(perm)) return Error(403, "You don't have permission to do that.");
                if (store.Get(table, id) is null) return Error(404, "That record no longer exists.");
                return Results.Ok(store.Change(a, table, id, action, fields));
            }
            signedIn.MapPost("/attendance/approve", (HttpContext http, JsonObject body) =>
            {
                var ids = body["ids"]!.AsArray().Select(i => (string)i!).ToList();
                var status = (string?)body["status"] ?? "approved";
                if (!Me(http).Permissions.Contains("attendance.approve")) return Error(403, "You don't have permission to do that.");
                if (ids.Any(id => store.Get("attendance", id) is null)) return Error(404, "That record no longer exists.");
                return Results.Ok(ids.Select(id => store.Change(Me(http), "attendance", id, status, new JsonObject { ["approvalStatus"] = status })).ToList());
            });
            signedIn.MapPost("/payroll/runs/{id}/approve", (HttpContext http, string id) =>
                Act(http, "payroll.approve", "payroll_runs", id, new JsonObject { ["status"] = "approved" }, "approved"));
            signedIn.MapPost("/petty-cash/entries/{id}/review", (HttpContext http, string id, JsonObject body) =>
                Act(http, "petty_cash.approve", "petty_cash_entries", id, new JsonObject { ["status"] = (string?)body["status"] }, (string?)body["status"] ?? "reviewed"));
            signedIn.MapPost("/requests/{id}/review", (HttpContext http, string id, JsonObject body) =>
                Act(http, "intent_requests.approve", "intent_requests", id, new JsonObject { ["status"] = (string?)body["status"] }, (string?)body["status"] ?? "reviewed"));
            signedIn.MapPost("/purchase-orders/{id}/approve", (HttpContext http, string id) =>
                Act(http, "purchase_orders.approve", "purchase_orders", id, new JsonObject { ["status"] = "approved" }, "approved"));
            signedIn.MapPost("/purchase-orders/{id}/send", (HttpContext http, string id) =>
                Act(http, "purchase_orders.create", "purchase_orders", id, new JsonObject { ["status"] = "sent" }, "sent"));
            signedIn.MapGet("/files/{id}/url", (HttpContext http, string id) =>
                store.Files.ContainsKey(id)
                    ? Results.Ok(new { url = $"{http.Request.Scheme}://{http.Request.Host}/api/files/{id}/content" })
                    : Error(404, "File not found."));
            return app;
        }

        private static IResult Error(int status, string message) => Results.Json(new { message }, statusCode: status);

        private static IResult Session(HttpContext http, (string Access, string Refresh) session)
        {
            http.Response.Cookies.Append(RefreshCookie, session.Refresh,
                new CookieOptions { HttpOnly = true, Path = "/api/auth", Expires = DateTimeOffset.UtcNow.AddDays(30) });
            return Results.Ok(new { accessToken = session.Access });
        }
    }
}
