/*
 * Holds one queued change as an init-only record: the table, operation and record it targets, its
 * JSON data and base version, a status starting at "pending", and an optional message and server
 * object.
 */
using System.Text.Json.Nodes;
namespace PelvoTo.Desktop.Services;
/// <summary>A queued offline mutation (persisted to SQLite; see <see cref="LocalStore"/>).</summary>
public sealed class OutboxItem {
  public string Id { get; init; } = "";
  public string Table { get; init; } = "";
  public string Op { get; init; } = "";
  public string RecordId { get; init; } = "";
  public JsonObject? Data { get; init; }
  public long? BaseVersion { get; init; }
  public string Status { get; init; } = "pending";
  public string? Message { get; init; }
  public JsonObject? Server { get; init; }
  public DateTime CreatedAt { get; init; }
}
