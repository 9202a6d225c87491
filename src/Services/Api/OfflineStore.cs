using System.Text.Json;

namespace PelvoTo.Desktop.Services.Api;

/// <summary>The queue of mutations that could not reach the server, replayed on the next call.</summary>
public sealed class OfflineStore
{
    private readonly List<OutboxEntry> _entries = [];
    private long _nextId;

    public Task EnqueueAsync(string method, string path, string bodyJson)
    {
        lock (_entries)
            _entries.Add(new OutboxEntry(++_nextId, method, path, bodyJson, DateTime.UtcNow.ToString("o")));
        return Task.CompletedTask;
    }

    /// <summary>Every queued entry, oldest first; the queue is left empty.</summary>
    public Task<IReadOnlyList<OutboxEntry>> DrainAsync()
    {
        lock (_entries)
        {
            IReadOnlyList<OutboxEntry> all = _entries.ToList();
            _entries.Clear();
            return Task.FromResult(all);
        }
    }
}

/// <summary>JSON as this API reads and writes it: web defaults with snake_case names.</summary>
public static class JsonRead
{
    public static readonly JsonSerializerOptions Options =
        new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
}
