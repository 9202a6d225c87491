/*
 * Plain data shapes for sync traffic: a pulled page groups rows by table with deletions, a cursor
 * and a more-pages flag, and each push outcome reports ids, table, status, an optional message and
 * a row.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace PelvoTo.Desktop.Services;

public sealed class PullPage
{
    public Dictionary<string, List<JsonObject>> Tables { get; set; } = new();
    public List<PullDelete> Deletes { get; set; } = new();
    public long Cursor { get; set; }
    public long Latest { get; set; }
    public bool HasMore { get; set; }
}

public sealed class PullDelete
{
    public string Table { get; set; } = "";
    public string Id { get; set; } = "";
}

public sealed class PushResult
{
    public string Id { get; set; } = "";
    public string RecordId { get; set; } = "";
    public string Table { get; set; } = "";
    public string Status { get; set; } = "";
    public string? Message { get; set; }
    public JsonObject? Row { get; set; }
}
