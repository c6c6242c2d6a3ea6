using System.Net;
using System.Net.Http.Json;
using FlightScope.Core.Airports;
using FlightScope.Core.Map;

namespace FlightScope.Core.Api;

/// <summary>
/// Aeroway diagrams and basemap geometry drawn from OpenFreeMap's public
/// vector tiles, fetched straight from the tile server. Fetched per visible
/// tile and cached (the most recent tiles are kept). Additive: nothing is
/// drawn until a tile has actually been fetched.
/// </summary>
public sealed class AerowayTileClient : IDisposable
{
    const string TileJsonUrl = "https://tiles.openfreemap.org/planet";
    const int MaxTiles = 200;

    readonly HttpClient _http;
    readonly object _gate = new();
    /// <summary>
    /// Each tile keeps its aeroway elements and basemap parts together, so both are evicted
    /// together.
    /// </summary>
    readonly Dictionary<(int z, int x, int y), (List<DiagramElement> Fill, List<BasemapPart> Base)> _cache = new();
    readonly LinkedList<(int, int, int)> _lru = new();
    readonly Dictionary<(int, int, int), Task> _pending = new();
    /// <summary>
    /// At most four tile downloads or decodes run at once.
    /// </summary>
    readonly SemaphoreSlim _throttle = new(4);
    Task<string>? _template;
    long _requests;

    public long Requests => Interlocked.Read(ref _requests);
    public string LastStatus { get; private set; } = "";

    public AerowayTileClient(string version)
    {
        _http = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.All })
        { Timeout = TimeSpan.FromSeconds(20) };
        _http.DefaultRequestHeaders.UserAgent.ParseAdd($"FlightScope-Windows/{version}");
    }

    public bool Has((int z, int x, int y) t)
    { lock (_gate) return _cache.ContainsKey(t); }

    public int CachedTiles
    { get { lock (_gate) return _cache.Count; } }

    /// <summary>True while the tile server is in a cooldown -- after a
    /// rate-limit, an outage, or a failed tile.json lookup. Local rendering
    /// keeps working; network work is skipped until the cooldown ends.</summary>
    public bool Failing => DateTimeOffset.UtcNow < _cooldownUntil;

    DateTimeOffset _cooldownUntil = DateTimeOffset.MinValue;

    /// <summary>Renders from cached tiles only; schedules fetches for the rest.</summary>
    public List<DiagramElement> Elements(IEnumerable<(int z, int x, int y)> tiles)
    {
        // Only tiles already cached are returned; reading them counts as use for eviction.
        lock (_gate)
            return tiles.Where(_cache.ContainsKey)
                        .SelectMany(t => { Touch(t); return _cache[t].Fill; })
                        .ToList();
    }

    /// <summary>Cached basemap geometry for a tile, or null while it is still
    /// being fetched and decoded. Retained polygon/polyline geometry.</summary>
    public List<BasemapPart>? Basemap((int z, int x, int y) t)
    {
        lock (_gate)
        {
            if (!_cache.TryGetValue(t, out var v)) return null;
            Touch(t);
            return v.Base;
        }
    }

    /// <summary>
    /// An AWAITABLE basemap request that fetches if needed -- unlike
    /// <see cref="EnsureAsync"/> it resolves as soon as THIS tile is cached,
    /// so it is the right shape for per-tile rendering.
    /// </summary>
    public async Task<List<BasemapPart>?> BasemapAsync((int z, int x, int y) t, CancellationToken ct = default)
    {
        if (Basemap(t) is { } have) return have;
        // During a cooldown the request goes straight to null with no network work.
        if (Failing) return null;
        try { await Fetch(t).WaitAsync(ct).ConfigureAwait(false); }
        catch (Exception) when (!ct.IsCancellationRequested) { }
        return Basemap(t);
    }

    /// <summary>
    /// Fetches missing tiles. Returns true if anything new arrived. Failures
    /// cool the source down; already-cached tiles keep rendering regardless.
    /// </summary>
    public async Task<bool> EnsureAsync(IReadOnlyList<(int, int, int)> tiles, CancellationToken ct = default)
    {
        if (Failing)
        {
            LastStatus = "cooldown";
            return false;
        }

        List<(int, int, int)> missing;
        lock (_gate)
        {
            // At most twelve new tiles per call, so one large view cannot queue the whole pyramid.
            missing = tiles.Where(t => !_cache.ContainsKey(t)).Take(12).ToList();
        }
        if (missing.Count == 0) return false;

        try
        {
            await Task.WhenAll(missing.Select(Fetch)).WaitAsync(ct).ConfigureAwait(false);
        }
        catch (Exception) when (!ct.IsCancellationRequested) { /* per-tile handling already counted */ }

        lock (_gate) return missing.Any(_cache.ContainsKey);
    }

    Task Fetch((int z, int x, int y) t)
    {
        lock (_gate)
        {
            // Concurrent callers for the same tile share one in-flight task, so a tile is
            // downloaded only once.
            if (_pending.TryGetValue(t, out var existing)) return existing;
            var task = FetchCore(t);
            _pending[t] = task;
            return task;
        }
    }

    async Task FetchCore((int z, int x, int y) t)
    {
        // Yielding makes FetchCore return before it does any work, so Fetch can record the task
        // while still holding the lock.
        await Task.Yield();
        await _throttle.WaitAsync().ConfigureAwait(false);
        try
        {
            // Checked again after the throttle wait, since a tile fetched alongside this one may
            // have started a cooldown in the meantime.
            if (Failing) return;

            string tpl;
            try
            {
                lock (_gate)
                    _template ??= LoadTemplateAsync();
                tpl = await _template.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                lock (_gate) _template = null;
                LastStatus = $"tilejson {e.GetType().Name}";
                _cooldownUntil = DateTimeOffset.UtcNow.AddSeconds(15);
                return;
            }

            var url = tpl.Replace("{z}", t.z.ToString())
                         .Replace("{x}", t.x.ToString())
                         .Replace("{y}", t.y.ToString());

            Interlocked.Increment(ref _requests);
            using var resp = await _http.GetAsync(url).ConfigureAwait(false);
            LastStatus = $"http {(int)resp.StatusCode}";

            // tiles without features come back empty
            if (resp.StatusCode == HttpStatusCode.NotFound || resp.StatusCode == HttpStatusCode.NoContent)
            {
                // Empty tiles are cached too, so they are not asked for again.
                Store(t, (new List<DiagramElement>(), new List<BasemapPart>()));
                return;
            }
            if (!resp.IsSuccessStatusCode)
            {
                // Other HTTP errors cache nothing, so the tile is tried again once the cooldown
                // ends.
                _cooldownUntil = DateTimeOffset.UtcNow.AddSeconds(10);
                return;
            }

            var data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            // aeroway polygons only exist at z12+; the z0-14 basemap is all that
            // the lower zooms need (and what keeps global views instant)
            Store(t, (t.z >= 12 ? VectorTileAeroway.Decode(data, t.z, t.x, t.y) : new List<DiagramElement>(),
                      BasemapTile.Decode(data, t.z, t.x, t.y)));
        }
        catch (Exception e)
        {
            LastStatus = e.GetType().Name;
            _cooldownUntil = DateTimeOffset.UtcNow.AddSeconds(5);
        }
        finally
        {
            _throttle.Release();
            // Removed only after Store, so a waiter that wakes here will find the tile in the
            // cache.
            lock (_gate) _pending.Remove(t);
        }
    }

    async Task<string> LoadTemplateAsync()
    {
        await using var s = await _http.GetStreamAsync(TileJsonUrl).ConfigureAwait(false);
        using var doc = await System.Text.Json.JsonDocument.ParseAsync(s).ConfigureAwait(false);
        var url = doc.RootElement.GetProperty("tiles")[0].GetString();
        // Only a template on the same host is accepted.
        if (url is null || !url.StartsWith("https://tiles.openfreemap.org/", StringComparison.Ordinal))
            throw new InvalidDataException("unexpected tile url");
        return url;
    }

    void Store((int, int, int) t, (List<DiagramElement> Fill, List<BasemapPart> Base) items)
    {
        lock (_gate)
        {
            _cache[t] = items;
            Touch(t);
            // The tile just touched is at the front, so eviction never removes the tile that was
            // just stored.
            while (_lru.Count > MaxTiles)
            {
                _cache.Remove(_lru.Last!.Value);
                _lru.RemoveLast();
            }
        }
    }

    void Touch((int, int, int) t)
    {
        // A linear search over at most MaxTiles entries.
        _lru.Remove(t);
        _lru.AddFirst(t);
    }

    public void Dispose() => _http.Dispose();
}
