/*
 * Keeps a SQLite cache of server rows for each tenant and user, along with a queue of local
 * changes. Open replaces the static Current store. UpsertFromServer and DeleteFromServer apply
 * pulled rows but skip any row that still has an outbox entry. QueueChange writes a local change
 * and its outbox entry in one transaction, and sync code later reads Outbox and removes, marks or
 * requeues entries. Every command goes through Cmd, which attaches the transaction held in _tx, so
 * helpers called inside QueueChange or Batch join it. Lookups builds id-to-name maps from the
 * cache for display and dropdowns.
 */
using System.Data.Common;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;

namespace PelvoTo.Desktop.Services;

/// <summary>
/// The offline cache. One SQLite file per tenant and user. The synced server rows live in
/// <c>records</c> keyed by table. Local changes queue in <c>outbox</c>: each row carries its base
/// <c>version</c>, op (create/update/delete), the target table and the target id.
/// </summary>
public sealed class LocalStore : IDisposable
{
    /// <summary>
    /// The single open store; Open and Close are the only places that change it.
    /// </summary>
    public static LocalStore? Current { get; private set; }

    private readonly SqliteConnection _db;
    /// <summary>
    /// Set only while QueueChange or Batch runs; Cmd attaches it to every command so their writes
    /// commit or roll back together.
    /// </summary>
    private SqliteTransaction? _tx;

    private LocalStore(string path)
    {
        _db = new SqliteConnection($"Data Source={path}");
        _db.Open();
        // Sets write-ahead logging on the file.
        Exec("pragma journal_mode = wal;");
        Exec("""
            create table if not exists records (
                 tbl text not null, id text not null, version integer not null default 0,
                 json text not null, primary key (tbl, id));
               create table if not exists outbox (
                 id text primary key, tbl text not null, op text not null, record_id text not null,
                 base_version integer, data_json text, created_at text not null,
                 status text not null default 'pending', message text, server_json text);
               create table if not exists meta (key text primary key, value text);
            """);
    }

    public static LocalStore Open(string tenantId, string userId)
    {
        // Disposes any previous store before opening the next, so only one connection is held at a
        // time.
        Current?.Dispose();
        string dir = Path.Combine(AppSettings.Folder, "data");
        Directory.CreateDirectory(dir);
        // The file name is the tenant id and user id joined by an underscore, so each user of each
        // tenant gets a separate cache.
        Current = new LocalStore(Path.Combine(dir, $"{tenantId}_{userId}.db"));
        return Current;
    }

    public static void Close()
    {
        Current?.Dispose();
        Current = null;
    }

    public void Dispose() => _db.Dispose();

    // ---- meta ----

    public string? GetMeta(string key)
    {
        using var c = Cmd();
        c.CommandText = "select value from meta where key = $k";
        c.Parameters.AddWithValue("$k", key);
        // Returns null when the key has no row.
        return c.ExecuteScalar() as string;
    }

    /// <summary>
    /// Inserts the key, or overwrites its value if it already exists.
    /// </summary>
    public void SetMeta(string key, string value) =>
        Exec("insert into meta(key, value) values($k, $v) on conflict(key) do update set value = excluded.value",
            ("$k", key), ("$v", value));

    // ---- records ----

    public void UpsertFromServer(string tbl, JsonObject row, bool force = false)
    {
        var id = JsonX.Str(row["id"]);
        // Rows without an id are ignored.
        if (id == null) return;
        // HasPending matches outbox entries of any status, so a failed or conflicted entry also
        // blocks server overwrites until it is removed or force is passed.
        if (!force && HasPending(tbl, id)) return;        // a local edit wins until the server echoes it
        // The server's rowVersion is stored in the version column; it becomes the base version of
        // later local edits.
        long version = JsonX.Long(row["rowVersion"]);
        Exec("insert into records(tbl, id, version, json) values($t, $i, $v, $j) on conflict(tbl, id) do update set version = excluded.version, json = excluded.json",
            ("$t", tbl), ("$i", id), ("$v", version), ("$j", row.ToJsonString()));
    }

    public void DeleteFromServer(string tbl, string id, bool force = false)
    {
        // Same rule as UpsertFromServer: a row with any outbox entry is kept unless force is set.
        if (!force && HasPending(tbl, id)) return;
        Exec("delete from records where tbl = $t and id = $i", ("$t", tbl), ("$i", id));
    }

    public List<JsonObject> All(string tbl)
    {
        var list = new List<JsonObject>();
        using var c = Cmd();
        c.CommandText = "select json from records where tbl = $t";
        c.Parameters.AddWithValue("$t", tbl);
        using var r = c.ExecuteReader();
        while (r.Read()) if (JsonNode.Parse(r.GetString(0)) is JsonObject obj) list.Add(obj);
        return list;
    }

    public JsonObject? Get(string tbl, string id)
    {
        using var c = Cmd();
        c.CommandText = "select json from records where tbl = $t and id = $i";
        c.Parameters.AddWithValue("$t", tbl);
        c.Parameters.AddWithValue("$i", id);
        // Returns null both when the row is missing and when the stored JSON is not an object.
        return c.ExecuteScalar() is string json ? JsonNode.Parse(json) as JsonObject : null;
    }

    public int Count(string tbl)
    {
        using var c = Cmd();
        c.CommandText = "select count(*) from records where tbl = $t";
        c.Parameters.AddWithValue("$t", tbl);
        return Convert.ToInt32(c.ExecuteScalar());
    }

    // ---- outbox ----

    /// <summary>
    /// Applies the change to the local cache and queues it for the next push. <paramref name="recordId"/>
    /// is the target table row's id. For an update, <paramref name="data"/> holds only the changed fields.
    /// </summary>
    public void QueueChange(string tbl, string op, string recordId, JsonObject? data)
    {
        // The cached row is read before the transaction starts; its rowVersion becomes the base
        // version sent with an update or delete, and stays null if the row is not cached.
        var cached = Get(tbl, recordId);
        long? baseVersion = cached != null ? JsonX.Long(cached["rowVersion"]) : null;

        _tx = _db.BeginTransaction();
        try
        {
            switch (op)
            {
                case "create":
                {
                    // A create stores a copy of the given fields, or an empty object when data is
                    // null. It then adds the id, a rowVersion of 0 and a _local flag.
                    var row = (data?.DeepClone() as JsonObject) ?? [];
                    row["id"] = recordId;
                    row["rowVersion"] = 0L;
                    row["_local"] = true;
                    Exec("insert or replace into records(tbl, id, version, json) values($t, $i, 0, $j)",
                        ("$t", tbl), ("$i", recordId), ("$j", row.ToJsonString()));
                    break;
                }
                case "update":
                {
                    // An update merges only the changed fields onto the cached row. An uncached
                    // row starts from just its id.
                    var row = cached ?? new JsonObject { ["id"] = recordId };
                    if (data != null)
                        foreach (var kv in data) row[kv.Key] = kv.Value?.DeepClone();
                    row["_local"] = true;
                    // On conflict only the json is replaced, so the version column keeps the last
                    // server version.
                    Exec("insert into records(tbl, id, version, json) values($t, $i, 0, $j) on conflict(tbl, id) do update set json = excluded.json",
                        ("$t", tbl), ("$i", recordId), ("$j", row.ToJsonString()));
                    break;
                }
                case "delete":
                    Exec("delete from records where tbl = $t and id = $i", ("$t", tbl), ("$i", recordId));
                    break;
            }
            // The outbox stores the raw change rather than the merged row. A create has no base
            // version.
            Exec("insert into outbox(id, tbl, op, record_id, base_version, data_json, created_at) values($id, $t, $op, $r, $b, $d, $c)",
                ("$id", Guid.NewGuid().ToString()), ("$t", tbl), ("$op", op), ("$r", recordId),
                ("$b", op == "create" ? null : baseVersion), ("$d", data?.ToJsonString()),
                ("$c", DateTime.UtcNow.ToString("o")));
            _tx.Commit();
        }
        catch { _tx.Rollback(); throw; }
        finally { _tx.Dispose(); _tx = null; }
    }

    /// <summary>Runs the callback inside one transaction.</summary>
    public void Batch(Action work)
    {
        // Store calls made inside work pick up this transaction through Cmd, so they all commit
        // together or roll back together if work throws.
        _tx = _db.BeginTransaction();
        try { work(); _tx.Commit(); }
        catch { _tx.Rollback(); throw; }
        finally { _tx.Dispose(); _tx = null; }
    }

    public List<OutboxItem> Outbox(string? status = null)
    {
        var list = new List<OutboxItem>();
        using var c = Cmd();
        c.CommandText = "select id, tbl, op, record_id, base_version, data_json, created_at, status, message, server_json from outbox"
                        + (status != null ? " where status = $s" : "") + " order by created_at";
        if (status != null) c.Parameters.AddWithValue("$s", status);
        using var r = c.ExecuteReader();
        while (r.Read())
            list.Add(new OutboxItem
            {
                Id = r.GetString(0), Table = r.GetString(1), Op = r.GetString(2), RecordId = r.GetString(3),
                BaseVersion = r.IsDBNull(4) ? null : r.GetInt64(4),
                Data = r.IsDBNull(5) ? null : JsonNode.Parse(r.GetString(5)) as JsonObject,
                CreatedAt = DateTime.Parse(r.GetString(6), null, DateTimeStyles.RoundtripKind),
                Status = r.GetString(7),
                Message = r.IsDBNull(8) ? null : r.GetString(8),
                Server = r.IsDBNull(9) ? null : JsonNode.Parse(r.GetString(9)) as JsonObject,
            });
        return list;
    }

    public void RemoveOutbox(string id) => Exec("delete from outbox where id = $id", ("$id", id));

    /// <summary>
    /// Any status other than 'pending' counts toward the Attention figure in OutboxCounts.
    /// </summary>
    public void MarkOutbox(string id, string status, string? message, JsonObject? server) =>
        Exec("update outbox set status = $s, message = $m, server_json = $j where id = $id",
            ("$id", id), ("$s", status), ("$m", message), ("$j", server?.ToJsonString()));

    /// <summary>
    /// Puts an entry back in the queue with a new base version, clearing the stored message and
    /// server copy.
    /// </summary>
    public void RequeueOutbox(string id, long? baseVersion) =>
        Exec("update outbox set status = 'pending', message = null, server_json = null, base_version = $b where id = $id",
            ("$id", id), ("$b", baseVersion));

    /// <summary>(pending, needs attention) counts.</summary>
    public (int Pending, int Attention) OutboxCounts()
    {
        using var c = Cmd();
        // Sum over no rows is null, so coalesce makes an empty outbox report (0, 0); the query
        // always returns exactly one row.
        c.CommandText = "select coalesce(sum(case when status = 'pending' then 1 else 0 end), 0), "
                        + "coalesce(sum(case when status <> 'pending' then 1 else 0 end), 0) from outbox";
        using var r = c.ExecuteReader();
        r.Read();
        return (r.GetInt32(0), r.GetInt32(1));
    }

    /// <summary>Drops all cached records and sync markers.</summary>
    public void Reset() => Exec("delete from records; delete from meta where key like 'sync.%';");

    /// <summary>
    /// Serializes with the API client's JSON options, so stored values use the same shape as the
    /// service.
    /// </summary>
    public static string Json(object value) => JsonSerializer.Serialize(value, ApiClient.Json);

    private SqliteCommand Cmd()
    {
        var c = _db.CreateCommand();
        // Microsoft.Data.Sqlite requires commands on a connection with an open transaction to
        // carry that transaction.
        c.Transaction = _tx;
        return c;
    }

    private void Exec(string sql, params (string name, object? value)[] args)
    {
        using var c = Cmd();
        c.CommandText = sql;
        // Null values are sent as DBNull, so they are written as SQL NULL.
        foreach ((string name, object? value) in args) c.Parameters.AddWithValue(name, value ?? DBNull.Value);
        c.ExecuteNonQuery();
    }

    /// <summary>A pending create/edit/delete for this row.</summary>
    private bool HasPending(string tbl, string id)
    {
        using var c = Cmd();
        c.CommandText = "select 1 from outbox where tbl = $t and record_id = $i limit 1";
        c.Parameters.AddWithValue("$t", tbl);
        c.Parameters.AddWithValue("$i", id);
        return c.ExecuteScalar() != null;
    }
}

/// <summary>
/// Name lookups used to render id fields as names. Built purely from the local cache.
/// </summary>
public sealed class Lookups
{
    public Dictionary<string, string> Projects { get; } = [];
    public Dictionary<string, string> Users { get; } = [];
    public Dictionary<string, string> Workers { get; } = [];
    public Dictionary<string, string> Vendors { get; } = [];
    public Dictionary<string, string> Categories { get; } = [];
    public Dictionary<string, string> Wallets { get; } = [];
    public Dictionary<string, string> Materials { get; } = [];
    public Dictionary<string, string> WalletCurrency { get; } = [];

    /// <summary>
    /// Each map is keyed by row id, and a later row with the same id overwrites an earlier one.
    /// Missing names become empty strings.
    /// </summary>
    public static Lookups Build(LocalStore s)
    {
        var lk = new Lookups();
        foreach (var o in s.All("projects")) lk.Projects[JsonX.Str(o["id"])!] = JsonX.Str(o["name"]) ?? "";
        // First and last name are joined and trimmed, so a row with only a first name has no
        // trailing space.
        foreach (var o in s.All("users")) lk.Users[JsonX.Str(o["id"])!] = $"{JsonX.Str(o["firstName"])} {JsonX.Str(o["lastName"])}".Trim();
        foreach (var o in s.All("workers")) lk.Workers[JsonX.Str(o["id"])!] = $"{JsonX.Str(o["firstName"])} {JsonX.Str(o["lastName"])}".Trim();
        foreach (var o in s.All("vendors")) lk.Vendors[JsonX.Str(o["id"])!] = JsonX.Str(o["name"]) ?? "";
        foreach (var o in s.All("transaction_categories")) lk.Categories[JsonX.Str(o["id"])!] = JsonX.Str(o["name"]) ?? "";
        foreach (var o in s.All("petty_cash_wallets"))
        {
            lk.Wallets[JsonX.Str(o["id"])!] = JsonX.Str(o["name"]) ?? "";
            // A wallet without a currency falls back to USD, the same default Fmt.Money uses.
            lk.WalletCurrency[JsonX.Str(o["id"])!] = JsonX.Str(o["currency"]) ?? "USD";
        }
        foreach (var o in s.All("materials")) lk.Materials[JsonX.Str(o["id"])!] = JsonX.Str(o["name"]) ?? "";
        return lk;
    }

    /// <summary>
    /// Gives an em dash when the id is absent or not in the map.
    /// </summary>
    public static string Name(Dictionary<string, string> map, JsonNode? id) =>
        JsonX.Str(id) is string key && map.TryGetValue(key, out var value) ? value : "—";

    /// <summary>
    /// Only these five source names have options; any other name yields an empty list.
    /// </summary>
    public List<Option> Source(string name, JsonObject? context = null) => name switch
    {
        "projects" => Opts(Projects),
        "users" => Opts(Users),
        "workers" => Opts(Workers),
        "vendors" => Opts(Vendors),
        "categories" => Opts(Categories),
        _ => [],
    };

    private static List<Option> Opts(Dictionary<string, string> m) =>
        m.OrderBy(kv => kv.Value).Select(kv => new Option(kv.Key, kv.Value)).ToList();
}
