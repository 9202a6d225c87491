/*
 * Wraps an HttpClient for a bearer-token backend and turns JSON responses into ApiResult values.
 * SendAsync and PostMultipartAsync go through Run, which first replays the OfflineStore outbox and
 * then sends the request. When that send fails with a network-type exception, Run writes the
 * request to the outbox and reports it as queued. GetAsync and PostRawAsync skip the outbox. The
 * token set by SetSession is put on the default headers and is also reapplied on each Run request
 * and outbox replay.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PelvoTo.Desktop.Services.Api;

/// <summary>Typed client for the PelvoTo backend, with offline-outbox fallback for mutations.</summary>
public interface IApiClient
{
    void SetSession(string token, string refreshToken);
    void ClearSession();
    /// <summary>
    /// Returns the raw status and body; nothing is parsed or queued, and exceptions reach the
    /// caller.
    /// </summary>
    Task<(int status, string body)> PostRawAsync(string path, object? body, CancellationToken ct = default);

    /// <summary>
    /// A null or default result covers non-success status, network failure and bad JSON alike.
    /// </summary>
    Task<T?> GetAsync<T>(string path, CancellationToken ct = default);
    Task<ApiResult<T>> SendAsync<T>(HttpMethod method, string path, object? body, CancellationToken ct = default);
    Task<ApiResult<T>> PostMultipartAsync<T>(string path, MultipartFormDataContent content, CancellationToken ct = default);
}

public sealed class ApiClient(HttpClient http, OfflineStore store) : IApiClient
{
    private string? _token;

    public void SetSession(string token, string refreshToken)
    {
        _token = token;
        // GetAsync and PostRawAsync add no header of their own, so they rely on this default.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
    }

    public void ClearSession()
    {
        _token = null;
        http.DefaultRequestHeaders.Authorization = null;
    }

    public async Task<(int status, string body)> PostRawAsync(string path, object? body, CancellationToken ct = default)
    {
        using var resp = await http.PostAsJsonAsync(path, body, JsonRead.Options, ct);
        var text = await resp.Content.ReadAsStringAsync(ct);
        return ((int)resp.StatusCode, text);
    }

    public async Task<T?> GetAsync<T>(string path, CancellationToken ct = default)
    {
        try
        {
            using var res = await http.GetAsync(path, ct);
            if (!res.IsSuccessStatusCode) return default;
            return await res.Content.ReadFromJsonAsync<T>(JsonRead.Options, ct);
        }
        catch { return default; }
    }

    public Task<ApiResult<T>> SendAsync<T>(HttpMethod method, string path, object? body, CancellationToken ct = default)
        => Run<T>(() =>
        {
            var req = new HttpRequestMessage(method, path);
            if (body is not null)
            {
                // When the body carries an idempotency_key string, it is also sent as the
                // Idempotency-Key header.
                var idem = ExtractIdempotencyKey(body);
                if (idem is not null) req.Headers.Add("Idempotency-Key", idem);
                req.Content = JsonContent.Create(body, options: JsonRead.Options);
            }
            return req;
        }, path, ct);

    public Task<ApiResult<T>> PostMultipartAsync<T>(string path, MultipartFormDataContent content, CancellationToken ct = default)
        => Run<T>(() => new HttpRequestMessage(HttpMethod.Post, path) { Content = content }, path, ct);

    /// <summary>
    /// Takes every queued entry out of the store and replays each one. Run ignores the returned
    /// list.
    /// </summary>
    private async Task<IReadOnlyList<OutboxEntry>> DrainAsync(CancellationToken ct)
    {
        var entries = await store.DrainAsync();
        foreach (var e in entries)
        {
            try
            {
                if (_token is not null)
                    http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);
                // Bodies round-trip through object so they are sent again as JSON. Any other
                // method gives a null response, and that entry is dropped.
                using var res = e.Method switch
                {
                    "POST" => await http.PostAsJsonAsync(e.Path, JsonSerializer.Deserialize<object>(e.BodyJson, JsonRead.Options), JsonRead.Options, ct),
                    "PUT" => await http.PutAsJsonAsync(e.Path, JsonSerializer.Deserialize<object>(e.BodyJson, JsonRead.Options), JsonRead.Options, ct),
                    "DELETE" => await http.DeleteAsync(e.Path, ct),
                    _ => default
                };
                // A 409 Conflict counts as done, like a success. Any other failing status puts the
                // entry back in the store.
                if (res is null || res.IsSuccessStatusCode || res.StatusCode == HttpStatusCode.Conflict) continue;
                await store.EnqueueAsync(e.Method, e.Path, e.BodyJson);
            }
            catch
            {
                await store.EnqueueAsync(e.Method, e.Path, e.BodyJson);
            }
        }
        return entries;
    }

    private async Task<ApiResult<T>> Run<T>(Func<HttpRequestMessage> build, string path, CancellationToken ct)
    {
        // The request is built outside the try so that the catch can still read its method and
        // content for queueing.
        using var req = build();
        try
        {
            // Queued mutations are sent before this one. An exception from the drain itself also
            // ends in the catch, so the current request is queued.
            await DrainAsync(ct);
            if (_token is not null)
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
            using var res = await http.SendAsync(req, ct);
            // Only application/json responses are read. A success with no body, such as 204, still
            // returns the "Unexpected response" failure.
            if (res.Content.Headers.ContentType?.MediaType == "application/json")
            {
                if (res.IsSuccessStatusCode)
                {
                    var data = await res.Content.ReadFromJsonAsync<T>(JsonRead.Options, ct);
                    return new ApiResult<T>(true, data, null, false, (int)res.StatusCode);
                }
                var msg = "Request failed.";
                try
                {
                    using var doc = await JsonDocument.ParseAsync(res.Content.ReadAsStream(ct), cancellationToken: ct);
                    // If "error" is not a string, GetString throws and the generic message stays.
                    if (doc.RootElement.TryGetProperty("error", out var err)) msg = err.GetString() ?? msg;
                }
                catch { /* ignore body errors */ }
                return new ApiResult<T>(false, default, msg, false, (int)res.StatusCode);
            }
            return new ApiResult<T>(false, default, "Unexpected response from server.", false, (int)res.StatusCode);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or TimeoutException
            or IOException or System.Net.Sockets.SocketException or OperationCanceledException && !ct.IsCancellationRequested)
        {
            try
            {
                // A request with no body is stored as the JSON literal "null".
                await store.EnqueueAsync(req.Method.Method, path, req.Content is null ? "null" : await req.Content.ReadAsStringAsync(ct));
            }
            catch { /* ignore retry queue errors */ }
            // A queued request reports success with status 0, and the fourth argument marks it as
            // queued.
            return new ApiResult<T>(true, default, "Offline – queued.", true, 0);
        }
    }

    private static string? ExtractIdempotencyKey(object body)
    {
        try
        {
            // A dictionary body is read directly. Any other body is serialized, and a non-object
            // root makes TryGetProperty throw, which returns null.
            if (body is Dictionary<string, object?> d && d.TryGetValue("idempotency_key", out var k) && k is string s) return s;
            using var doc = JsonSerializer.SerializeToDocument(body, JsonRead.Options);
            if (doc.RootElement.TryGetProperty("idempotency_key", out var k2) && k2.ValueKind == JsonValueKind.String) return k2.GetString();
        }
        catch { }
        return null;
    }
}
