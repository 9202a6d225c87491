/*
 * Wraps HttpClient for a JSON API, keeping a bearer access token in memory and a refresh token as
 * a cookie that is copied to SecureStore so a session can be restored after restart. Login and
 * refresh both read a TokenResponse, keep its access token and persist the refresh cookie. The
 * generic verbs all go through SendAsync, which adds the current token, on a 401 refreshes and
 * retries once, and turns any other failure into an ApiException via EnsureOk. Refreshes run one
 * at a time under a semaphore.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using PelvoTo.Desktop.Models;
namespace PelvoTo.Desktop.Services;
public sealed class ApiClient {
  public static readonly JsonSerializerOptions Json =
    new(JsonSerializerDefaults.Web);
  public string BaseUrl { get; private set; }
  private const string RefreshCookie = "bo_rt";
  /// <summary>
  /// Handed to the handler, so cookies set by login or refresh responses land here and are sent
  /// automatically on later matching requests.
  /// </summary>
  private readonly CookieContainer _cookies = new();
  private readonly HttpClient _http;
  private string? _accessToken;
  /// <summary>
  /// Concurrent callers queue here, and each then runs its own refresh in turn.
  /// </summary>
  private readonly SemaphoreSlim _refreshLock = new(1, 1);
  public ApiClient(string baseUrl) {
    BaseUrl = baseUrl.TrimEnd('/');
    _http = new HttpClient(
      new HttpClientHandler { CookieContainer = _cookies, UseCookies = true})
    {
      Timeout = TimeSpan.FromSeconds(30)
    };
  }
  public void SetBaseUrl(string url) => BaseUrl = url.TrimEnd('/');
  /// <summary>
  /// Cookie lookups use this URI, so only cookies whose domain and path match the refresh endpoint
  /// are found.
  /// </summary>
  private Uri AuthUri => new(BaseUrl + "/auth/refresh");
  private void PersistRefreshCookie() {
    var c = _cookies.GetCookies(AuthUri)[RefreshCookie];
    // A missing or expired cookie saves null, which clears the stored value.
    SecureStore.Save(c is { Expired: false } ? c.Value : null);
  }
  private void RestoreRefreshCookie() {
    var v = SecureStore.Load();
    if (string.IsNullOrEmpty(v)) return;
    var u = AuthUri;
    _cookies.Add(new Cookie(RefreshCookie, v, u.AbsolutePath[..u.AbsolutePath.LastIndexOf('/')], u.Host));
  }
  public async Task LoginAsync(string email, string password) {
    var res = await _http.PostAsJsonAsync(BaseUrl + "/auth/login", new { email, password }, Json);
    await EnsureOk(res);
    var body = await res.Content.ReadFromJsonAsync<TokenResponse>(Json)!;
    _accessToken = body.AccessToken;
    PersistRefreshCookie();
  }
  /// <summary>
  /// Makes no network call when nothing is stored; otherwise loads the cookie into the jar and lets
  /// the refresh decide Ok, SignedOut or Offline.
  /// </summary>
  public async Task<RestoreResult> TryRestoreAsync() {
    if (SecureStore.Load() is null) return RestoreResult.SignedOut;
    RestoreRefreshCookie();
    return await RefreshCoreAsync();
  }
  private async Task<bool> RefreshAsync() =>
    await RefreshCoreAsync() == RestoreResult.Ok;
  public bool HasAccessToken => _accessToken is not null;
  /// <summary>
  /// Own 5-second limit, shorter than the client's 30-second timeout; cancellation, any exception
  /// and any non-success status all give false.
  /// </summary>
  public async Task<bool> PingAsync() {
    try {
      using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
      var r = await _http.GetAsync(BaseUrl + "/health", cts.Token);
      return r.IsSuccessStatusCode;
    } catch { return false; }
  }
  /// <summary>
  /// A token already in memory counts as a session without being checked against the server.
  /// </summary>
  public async Task<bool> EnsureSessionAsync() {
    if (_accessToken is not null) return true;
    RestoreRefreshCookie();
    return await RefreshAsync();
  }
  /// <summary>
  /// Posts no body; the handler attaches the refresh cookie. A 401 clears the token and stored
  /// value, other failure statuses and exceptions report Offline and keep them for a later try, and
  /// success persists whatever cookie the response left in the jar.
  /// </summary>
  async Task<RestoreResult> RefreshCoreAsync() {
    await _refreshLock.WaitAsync();
    try {
      var r = await _http.PostAsync(BaseUrl + "/auth/refresh", null);
      if (r.StatusCode == HttpStatusCode.Unauthorized) {
        _accessToken = null;
        SecureStore.Save(null);
        return RestoreResult.SignedOut;
      }
      if (!r.IsSuccessStatusCode) return RestoreResult.Offline;
      var res = await r.Content.ReadFromJsonAsync<TokenResponse>(Json)!;
      _accessToken = res.AccessToken;
      PersistRefreshCookie();
      return RestoreResult.Ok;
    }
    catch { return RestoreResult.Offline; }
    finally { _refreshLock.Release(); }
  }
  public async Task LogoutAsync() {
    try { await _http.PostAsync(BaseUrl + "/auth/logout", null); }
    catch { /* network failure: still clear local state */ }
    _accessToken = null;
    SecureStore.Save(null);
    // Expiring the jar's cookies stops the refresh token being sent again even if the server call
    // failed.
    foreach (Cookie c in _cookies.GetCookies(AuthUri)) c.Expired = true;
  }
  public Task<T> GetAsync<T>(string path) =>
    SendAsync<T>(HttpMethod.Get, path, null);
  public Task<T> PostAsync<T>(string path, object? body) =>
    SendAsync<T>(HttpMethod.Post, path, body);
  public Task<T> PatchAsync<T>(string path, object? body) =>
    SendAsync<T>(HttpMethod.Patch, path, body);
  public Task<T> DeleteAsync<T>(string path) =>
    SendAsync<T>(HttpMethod.Delete, path, null);
  /// <summary>
  /// A fresh message is built per send because an HttpRequestMessage cannot be sent twice; "items"
  /// and "/items" both map to BaseUrl + "/items".
  /// </summary>
  HttpRequestMessage Build(HttpMethod method, string path, object? body) {
    var req = new HttpRequestMessage(
      method, BaseUrl + (path.StartsWith('/') ? path : "/" + path));
    if (_accessToken is not null)
      req.Headers.Authorization =
        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _accessToken);
    if (body is not null) req.Content = JsonContent.Create(body, options: Json);
    return req;
  }
  /// <summary>
  /// A 401 after a successful refresh is resent once with the new token; a second 401, or a failed
  /// refresh, reaches EnsureOk and throws. A 204 or blank body gives default(T).
  /// </summary>
  public async Task<T> SendAsync<T>(HttpMethod method, string path, object? body) {
    var res = await _http.SendAsync(Build(method, path, body));
    if (res.StatusCode == HttpStatusCode.Unauthorized && await RefreshAsync())
      res = await _http.SendAsync(Build(method, path, body)); // retry once
    await EnsureOk(res);
    if (res.StatusCode == HttpStatusCode.NoContent) return default!;
    var text = await res.Content.ReadAsStringAsync();
    return string.IsNullOrWhiteSpace(text) ? default! : JsonSerializer.Deserialize<T>(text, Json)!;
  }
  /// <summary>
  /// An array message is joined, ["a","b"] giving "a, b"; a numeric message or a non-object body
  /// throws inside the try and keeps the reason phrase.
  /// </summary>
  static async Task EnsureOk(HttpResponseMessage res) {
    if (res.IsSuccessStatusCode) return;
    var message = res.ReasonPhrase ?? "Request failed";
    try {
      using var doc = JsonDocument.Parse(await res.Content.ReadAsStringAsync());
      if (doc.RootElement.TryGetProperty("message", out var m))
        message = m.ValueKind == JsonValueKind.Array
          ? string.Join(", ", m.EnumerateArray())
          : m.GetString() ?? message;
    }
    catch { /* not json */ }
    throw new ApiException(res.StatusCode, message);
  }

  public enum RestoreResult { Ok, SignedOut, Offline }
}
