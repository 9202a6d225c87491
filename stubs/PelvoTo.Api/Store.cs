// Stand-in for the PelvoTo API server (not part of this product): its in-memory data and rules.
// Loaded from seed.json at start. A seed string "@N" is a date N days from today ("@-1" = yesterday).
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PelvoTo.Api;

public sealed class Account
{
    public string Id { get; set; } = "";
    public string Email { get; set; } = "";
    public string Password { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string? Phone { get; set; }
    public string? JobTitle { get; set; }
    public string Role { get; set; } = "";
    public bool HasCompany { get; set; }
    public List<string> Permissions { get; set; } = [];
    public string FullName => $"{FirstName} {LastName}".Trim();
}

public sealed class Store
{
    /// <summary>The create, update and delete permission codes of each table the client edits (its Modules).</summary>
    private static readonly Dictionary<string, (string? Create, string? Update, string? Delete)> EditCodes = new()
    {
        ["projects"] = ("projects.create", "projects.update", "projects.delete"),
        ["tasks"] = ("tasks.create", "tasks.update", "tasks.create"),
        ["calendar_events"] = ("calendar.create", "calendar.create", "calendar.create"),
        ["workers"] = ("workers.create", "workers.update", "workers.delete"),
        ["candidates"] = ("recruitment.create", "recruitment.update", "recruitment.delete"),
        ["transactions"] = ("finance.create", "finance.update", "finance.delete"),
        ["vendors"] = ("vendors.create", "vendors.update", "vendors.delete"),
        ["materials"] = ("materials.create", "materials.update", "materials.delete"),
        ["tools"] = ("tools.create", "tools.update", "tools.delete"),
    };

    /// <summary>Numbers the server gives new rows: table -> (field, prefix).</summary>
    private static readonly Dictionary<string, (string Field, string Prefix)> Numbering = new()
    {
        ["projects"] = ("code", "PRJ-"), ["workers"] = ("employeeNo", "EMP-"),
        ["materials"] = ("sku", "MAT-"), ["tools"] = ("code", "TL-"),
    };

    private readonly object _lock = new();
    private readonly Dictionary<string, Dictionary<string, JsonObject>> _tables = [];
    private readonly List<(long Version, string Table, string Id)> _deletes = [];
    private readonly List<JsonObject> _activity = [];
    private readonly Dictionary<string, Account> _access = [];
    private readonly Dictionary<string, Account> _refresh = [];
    private long _version;

    public JsonObject Tenant { get; }
    public List<Account> Accounts { get; }
    public Dictionary<string, JsonObject> Files { get; }

    public Store(string seedPath)
    {
        var seed = JsonNode.Parse(File.ReadAllText(seedPath))!.AsObject();
        Tenant = seed["tenant"]!.AsObject();
        Accounts = seed["accounts"].Deserialize<List<Account>>(JsonSerializerOptions.Web)!;
        Files = seed["files"]!.AsObject().ToDictionary(f => f.Key, f => f.Value!.AsObject());
        var now = Now();
        foreach (var (table, rows) in seed["tables"]!.AsObject())
        {
            _tables[table] = [];
            foreach (var node in rows!.AsArray())
            {
                var row = node!.AsObject();
                foreach (var (key, value) in row.ToList())
                    if (value is JsonValue v && v.TryGetValue(out string? s) && s.StartsWith('@'))
                        row[key] = DateTime.Today.AddDays(int.Parse(s[1..])).ToString("yyyy-MM-dd");
                row["createdAt"] ??= now;
                row["updatedAt"] ??= now;
                row["rowVersion"] = ++_version;
                _tables[table][(string)row["id"]!] = row;
            }
        }
    }

    private static string Now() => DateTime.UtcNow.ToString("o");

    private static JsonObject Copy(JsonObject row) => (JsonObject)row.DeepClone();

    // ---- accounts and sessions ----

    public Account? Login(string email, string password) =>
        Accounts.FirstOrDefault(a => a.Email.Equals(email.Trim(), StringComparison.OrdinalIgnoreCase) && a.Password == password);

    public (string Access, string Refresh) StartSession(Account account)
    {
        lock (_lock)
        {
            string access = Guid.NewGuid().ToString("N"), refresh = Guid.NewGuid().ToString("N");
            _access[access] = account;
            _refresh[refresh] = account;
            return (access, refresh);
        }
    }

    /// <summary>Swaps a refresh token for a new session; null when it is unknown or revoked.</summary>
    public (string Access, string Refresh)? Refresh(string? token)
    {
        lock (_lock)
        {
            if (token is null || !_refresh.Remove(token, out var account)) return null;
            return StartSession(account);
        }
    }

    public void Revoke(string? token)
    {
        lock (_lock) if (token is not null) _refresh.Remove(token);
    }

    public Account? ByAccessToken(string? token)
    {
        lock (_lock) return token is not null && _access.TryGetValue(token, out var a) ? a : null;
    }

    /// <summary>Updates the account and its row in users.</summary>
    public void UpdateProfile(Account account, JsonObject body)
    {
        lock (_lock)
        {
            account.FirstName = (string?)body["firstName"] ?? account.FirstName;
            account.LastName = (string?)body["lastName"] ?? account.LastName;
            account.Phone = (string?)body["phone"];
            account.JobTitle = (string?)body["jobTitle"];
            if (_tables["users"].TryGetValue(account.Id, out var row))
                Touch(row, new JsonObject { ["firstName"] = account.FirstName, ["lastName"] = account.LastName, ["phone"] = account.Phone, ["jobTitle"] = account.JobTitle });
        }
    }

    // ---- rows ----

    public JsonObject? Get(string table, string id)
    {
        lock (_lock) return _tables.TryGetValue(table, out var rows) && rows.TryGetValue(id, out var row) ? Copy(row) : null;
    }

    public List<JsonObject> All(string table)
    {
        lock (_lock) return _tables.TryGetValue(table, out var rows) ? rows.Values.Select(Copy).ToList() : [];
    }

    /// <summary>Sets fields on a row, bumps its version and logs the change; returns the row as it is now.</summary>
    public JsonObject Change(Account by, string table, string id, string action, JsonObject fields)
    {
        lock (_lock)
        {
            var row = _tables[table][id];
            Touch(row, fields);
            Log(by, action, table);
            return Copy(row);
        }
    }

    private void Touch(JsonObject row, JsonObject fields)
    {
        foreach (var (key, value) in fields) row[key] = value?.DeepClone();
        row["updatedAt"] = Now();
        row["rowVersion"] = ++_version;
    }

    private void Log(Account by, string action, string table)
    {
        var entity = table.EndsWith("ies") ? table[..^3] + "y" : table.TrimEnd('s');
        _activity.Insert(0, new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString(), ["action"] = action, ["entity"] = entity.Replace('_', '-'),
            ["userName"] = by.FullName, ["createdAt"] = Now(),
        });
    }

    public List<JsonObject> Activity(int count)
    {
        lock (_lock) return _activity.Take(count).Select(Copy).ToList();
    }

    // ---- sync ----

    /// <summary>The rows and deletions after <paramref name="since"/>, oldest first, one page at a time.</summary>
    public JsonObject Pull(long since, int pageSize)
    {
        lock (_lock)
        {
            var changes = _tables.SelectMany(t => t.Value.Values.Select(r => (Version: (long)r["rowVersion"]!, Table: t.Key, Row: (JsonObject?)r, Id: (string)r["id"]!)))
                .Concat(_deletes.Select(d => (d.Version, d.Table, Row: (JsonObject?)null, d.Id)))
                .Where(c => c.Version > since).OrderBy(c => c.Version).ToList();
            var page = changes.Take(pageSize).ToList();
            var tables = new JsonObject();
            var deletes = new JsonArray();
            foreach (var c in page)
            {
                if (c.Row is null) { deletes.Add(new JsonObject { ["table"] = c.Table, ["id"] = c.Id }); continue; }
                if (tables[c.Table] is not JsonArray list) tables[c.Table] = list = [];
                list.Add(Copy(c.Row));
            }
            return new JsonObject
            {
                ["tables"] = tables, ["deletes"] = deletes,
                ["cursor"] = page.Count > 0 ? page[^1].Version : since,
                ["latest"] = _version, ["hasMore"] = changes.Count > page.Count,
            };
        }
    }

    /// <summary>Applies one pushed change, with the account's permissions and the row version it was based on.</summary>
    public JsonObject Push(Account by, JsonObject change)
    {
        string id = (string)change["id"]!, table = (string)change["table"]!, op = (string)change["op"]!, recordId = (string)change["recordId"]!;
        long? baseVersion = (long?)change["baseVersion"];
        var data = change["data"] as JsonObject ?? [];
        JsonObject Result(string status, string? message, JsonObject? row) => new()
        {
            ["id"] = id, ["recordId"] = recordId, ["table"] = table, ["status"] = status, ["message"] = message, ["row"] = row,
        };

        lock (_lock)
        {
            if (!_tables.TryGetValue(table, out var rows)) return Result("error", $"The server doesn't keep \"{table}\".", null);
            var codes = EditCodes.GetValueOrDefault(table);
            var code = op switch { "create" => codes.Create, "update" => codes.Update, "delete" => codes.Delete, _ => null };
            if (code is null || !by.Permissions.Contains(code))
                return Result("error", $"You don't have permission to {op} {table.Replace('_', ' ')}.", null);
            rows.TryGetValue(recordId, out var row);

            switch (op)
            {
                case "create":
                    if (row is not null) return Result("applied", null, Copy(row)); // the same create sent again
                    row = new JsonObject { ["id"] = recordId, ["tenantId"] = (string?)Tenant["id"], ["createdAt"] = Now() };
                    if (Numbering.TryGetValue(table, out var n)) row[n.Field] = $"{n.Prefix}{rows.Count + 1:000}";
                    if (table == "materials") row["quantityOnHand"] = data["openingStock"]?.DeepClone() ?? 0;
                    rows[recordId] = row;
                    _deletes.RemoveAll(d => d.Table == table && d.Id == recordId); // recreated
                    Touch(row, data);
                    Log(by, "created", table);
                    return Result("applied", null, Copy(row));
                case "update":
                    if (row is null) return Result("conflict", "This record was deleted on the server.", null);
                    if (baseVersion != (long)row["rowVersion"]!) return Result("conflict", "Someone changed this record on the server after you edited it.", Copy(row));
                    Touch(row, data);
                    Log(by, "updated", table);
                    return Result("applied", null, Copy(row));
                default: // delete
                    if (row is null) return Result("applied", null, null);
                    if (baseVersion != (long)row["rowVersion"]!) return Result("conflict", "Someone changed this record on the server after you deleted it.", Copy(row));
                    rows.Remove(recordId);
                    _deletes.Add((++_version, table, recordId));
                    Log(by, "deleted", table);
                    return Result("applied", null, null);
            }
        }
    }
}
