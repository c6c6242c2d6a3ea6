/*
 * Fetches live flight-tracking data over HTTP and maps the JSON replies onto the plain data
 * classes declared below. Each public Get method builds a relative path with escaped query values
 * and passes it to one shared generic routine. That routine can first send a one-time sharing
 * request on .vercel.app hosts, then checks the status code, unwraps the errorCode/result envelope
 * and reads two freshness headers into an ApiResult. The base address is resolved once from the
 * environment, and the instance owns a single HttpClient that Dispose releases.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FlightScope.Core.Api;

public sealed class FlightScopeApi : IDisposable
{
    /// <summary>
    /// Created in the constructor with the resolved base address and freed in Dispose; every
    /// request in this class goes through it.
    /// </summary>
    readonly HttpClient _http;

    // Honours FLIGHTSCOPE_API_BASE when it names an HTTPS Vercel-hosted
    // origin, so a preview deployment can be used instead of production, or a
    // loopback origin (http or https), such as the stand-in API on this machine.
    public static readonly Uri BaseUri = ResolveBase();

    static Uri ResolveBase()
    {
        var env = Environment.GetEnvironmentVariable("FLIGHTSCOPE_API_BASE");
        // A variable that is missing, not absolute, neither loopback nor HTTPS, or on another host
        // falls back to the production origin.
        if (Uri.TryCreate(env, UriKind.Absolute, out var uri) &&
            ((uri.IsLoopback && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)) ||
             (uri.Scheme == Uri.UriSchemeHttps &&
              uri.Host.EndsWith(".vercel.app", StringComparison.OrdinalIgnoreCase))))
        {
            return new Uri(uri.GetLeftPart(UriPartial.Authority) + "/api/");
        }
        return new Uri("https://www.live-sky-map.example/api/");
    }

    // Sharing token for a protected preview deployment, taken from
    // $FLIGHTSCOPE_PREVIEW_SHARE and never baked into the binary.
    readonly string? _share = Environment.GetEnvironmentVariable("FLIGHTSCOPE_PREVIEW_SHARE");
    /// <summary>
    /// Set before the sharing request is awaited, so an instance tries that request at most once
    /// even when it fails.
    /// </summary>
    bool _shared;

    /// <summary>
    /// Web defaults read camelCase JSON names case-insensitively into the PascalCase properties
    /// below.
    /// </summary>
    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public FlightScopeApi(string version)
    {
        // Pooled connections are replaced after ten minutes, so a long-running client picks up DNS
        // changes; compressed replies are unpacked transparently.
        var handler = new SocketsHttpHandler { AutomaticDecompression = DecompressionMethods.All, PooledConnectionLifetime = TimeSpan.FromMinutes(10) };
        _http = new HttpClient(handler) { BaseAddress = BaseUri, Timeout = TimeSpan.FromSeconds(15) };
        // Both headers go out with every request; the version is appended as given after the
        // slash.
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("FlightScope-Windows/" + version);
        _http.DefaultRequestHeaders.Accept.ParseAdd("application/json");
    }

    public Task<ApiResult<List<Session>>> GetSessionsAsync(CancellationToken ct) => GetAsync<List<Session>>("sessions", ct);
    /// <summary>
    /// Every query value goes through EscapeDataString, so an id containing "&amp;", "=" or spaces
    /// stays a single parameter.
    /// </summary>
    public Task<ApiResult<List<Flight>>> GetFlightsAsync(string sessionId, CancellationToken ct) => GetAsync<List<Flight>>($"flights?sessionId={Uri.EscapeDataString(sessionId)}", ct);
    public Task<ApiResult<List<AtcFacility>>> GetAtcAsync(string sessionId, CancellationToken ct) => GetAsync<List<AtcFacility>>($"atc?sessionId={Uri.EscapeDataString(sessionId)}", ct);
    public Task<ApiResult<FlightPlan>> GetFlightPlanAsync(string sessionId, string flightId, CancellationToken ct)
        => GetAsync<FlightPlan>($"flightplan?sessionId={Uri.EscapeDataString(sessionId)}&flightId={Uri.EscapeDataString(flightId)}", ct);
    public Task<ApiResult<List<RoutePoint>>> GetRouteAsync(string sessionId, string flightId, CancellationToken ct)
        => GetAsync<List<RoutePoint>>($"route?sessionId={Uri.EscapeDataString(sessionId)}&flightId={Uri.EscapeDataString(flightId)}", ct);
    /// <summary>
    /// One id is sent under the plural userIds parameter, and the reply is still read as a list.
    /// </summary>
    public Task<ApiResult<List<UserStats>>> GetUsersAsync(string userId, CancellationToken ct)
        => GetAsync<List<UserStats>>($"users?userIds={Uri.EscapeDataString(userId)}", ct);
    public Task<ApiResult<List<AirportStatus>>> GetWorldAsync(string sessionId, CancellationToken ct)
        => GetAsync<List<AirportStatus>>($"world?sessionId={Uri.EscapeDataString(sessionId)}", ct);
    public Task<ApiResult<List<AirportInfo>>> GetAirportListAsync(CancellationToken ct) => GetAsync<List<AirportInfo>>("airport?view=list", ct);
    /// <summary>
    /// The same airport endpoint serves three shapes, chosen by its parameters: the full list, one
    /// airport by ICAO code, or that airport's ATIS text for a session.
    /// </summary>
    public Task<ApiResult<AirportInfo>> GetAirportInfoAsync(string icao, CancellationToken ct)
        => GetAsync<AirportInfo>($"airport?icao={Uri.EscapeDataString(icao)}", ct);
    /// <summary>
    /// The ATIS text arrives as the envelope's result string; a null result fails in GetAsync like
    /// any other missing result.
    /// </summary>
    public Task<ApiResult<string?>> GetAtisAsync(string sessionId, string icao, CancellationToken ct)
        => GetAsync<string?>($"airport?icao={Uri.EscapeDataString(icao)}&sessionId={Uri.EscapeDataString(sessionId)}&view=atis", ct);
    public Task<ApiResult<List<Livery>>> GetLiveriesAsync(CancellationToken ct) => GetAsync<List<Livery>>("liveries", ct);

    async Task<ApiResult<T>> GetAsync<T>(string path, CancellationToken ct)
    {
        // Only Vercel hosts understand the sharing parameter; the
        // production host is never sent it.
        if (!_shared && !string.IsNullOrEmpty(_share) &&
            BaseUri.Host.EndsWith(".vercel.app", StringComparison.OrdinalIgnoreCase))
        {
            _shared = true;
            // One request with the share token, once; failures are ignored.
            try { using var r = await _http.GetAsync("/?_vercel_share=" + Uri.EscapeDataString(_share), ct).ConfigureAwait(false); } catch { }
        }
        // Only the headers are awaited here; the body is streamed into the JSON reader below, and
        // disposing resp releases the connection on every exit path.
        using var resp = await _http.GetAsync(path, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        if (resp.StatusCode is HttpStatusCode.TooManyRequests or HttpStatusCode.ServiceUnavailable)
        {
            // A Retry-After given in seconds is used directly; a date becomes the time left until
            // then; without the header, 60 seconds is assumed.
            var retry = resp.Headers.RetryAfter?.Delta
                        ?? (resp.Headers.RetryAfter?.Date is { } d ? d - DateTimeOffset.UtcNow : (TimeSpan?)null)
                        ?? TimeSpan.FromSeconds(60);
            // The wait is never under five seconds, so both a past date's negative span and a
            // two-second hint become 5 seconds.
            if (retry < TimeSpan.FromSeconds(5)) retry = TimeSpan.FromSeconds(5);
            // The computed delay travels with the exception alongside a message saying earlier
            // data is shown.
            throw new RateLimitedException(retry, "FlightScope is being rate limited. Showing the last data.");
        }
        if (!resp.IsSuccessStatusCode)
            throw new HttpRequestException($"FlightScope API returned {(int)resp.StatusCode}.", null, resp.StatusCode);

        var envelope = await resp.Content.ReadFromJsonAsync<Envelope<T>>(Json, ct).ConfigureAwait(false);
        // A JSON null body, a non-zero errorCode or a missing result all count as failures; with a
        // null envelope the message shows an empty code.
        if (envelope is null || envelope.ErrorCode != 0 || envelope.Result is null)
            throw new HttpRequestException($"FlightScope API error {envelope?.ErrorCode}.");

        // Only an exact first value of "1" marks the data stale; an absent header or any other
        // value means fresh.
        var stale = resp.Headers.TryGetValues("X-FlightScope-Stale", out var flag) && flag.FirstOrDefault() == "1";
        var fetched = DateTimeOffset.UtcNow;
        // When this header is missing or unparseable, the local receipt time is used as the fetch
        // time.
        if (resp.Headers.TryGetValues("X-FlightScope-Fetched-At", out var stamps) &&
            DateTimeOffset.TryParse(stamps.FirstOrDefault(), out var when)) fetched = when;
        return new ApiResult<T>(envelope.Result, fetched, stale);
    }

    /// <summary>
    /// Disposing the client also disposes the SocketsHttpHandler passed to it, closing pooled
    /// connections.
    /// </summary>
    public void Dispose() => _http.Dispose();
}

// JSON shapes returned by the API.
public sealed class Envelope<T>
{
    /// <summary>
    /// Zero means success; GetAsync rejects any other value.
    /// </summary>
    public int ErrorCode { get; set; }
    public T? Result { get; set; }
}

public sealed class Session
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int UserCount { get; set; }
    public int MaxUsers { get; set; }
    public int WorldType { get; set; }
    /// <summary>
    /// N0 adds thousands separators for the current culture and no decimals, e.g. a UserCount of
    /// 12345 shows as "12,345 pilots" under en-US.
    /// </summary>
    public string Label => $"{Name}  ·  {UserCount:N0} pilots";
}

public sealed class Flight
{
    public string FlightId { get; set; } = "";
    public string UserId { get; set; } = "";
    public string? Username { get; set; }
    public string? Callsign { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Altitude { get; set; }
    public double Speed { get; set; }
    public double VerticalSpeed { get; set; }
    public double Track { get; set; }
    public double Heading { get; set; }
    public string? LastReport { get; set; }
    public string? AircraftId { get; set; }
    public string? LiveryId { get; set; }
    public string? VirtualOrganization { get; set; }
    public int PilotState { get; set; }
    public bool IsConnected { get; set; }
    /// <summary>
    /// Timestamps without an offset are taken as UTC, and every parsed result is normalised to UTC;
    /// a missing or unparseable LastReport yields null.
    /// </summary>
    public DateTimeOffset? LastReportTime =>
        DateTimeOffset.TryParse(LastReport, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d : null;
    public int AltitudeBand => BandFor(Altitude, Speed);
    /// <summary>
    /// Band 0 needs both speed ≤ 40 and altitude ≤ 1500, so a fast aircraft at altitude 1000 falls
    /// into band 1. The upper bounds are exclusive, e.g. altitude 10000 gives band 2 and 35000
    /// gives band 4.
    /// </summary>
    public static int BandFor(double altitude, double speed)
    {
        if (speed <= 40 && altitude <= 1500) return 0;
        if (altitude < 10000) return 1;
        if (altitude < 25000) return 2;
        if (altitude < 35000) return 3;
        return 4;
    }
}

public sealed class GeoLocation
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Altitude { get; set; }
}

public sealed class FlightPlanItem
{
    public string? Name { get; set; }
    public string? Identifier { get; set; }
    public int Type { get; set; }
    public double Altitude { get; set; }
    public GeoLocation? Location { get; set; }
    public List<FlightPlanItem>? Children { get; set; }
}

public sealed class FlightPlan
{
    public string? FlightPlanId { get; set; }
    public List<string>? Waypoints { get; set; }
    public List<FlightPlanItem>? FlightPlanItems { get; set; }
}

public sealed class RoutePoint
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Altitude { get; set; }
    public double GroundSpeed { get; set; }
    public string? Date { get; set; }
}

public sealed class UserStats
{
    public string UserId { get; set; } = "";
    public int Grade { get; set; }
    public long Xp { get; set; }
    public int Violations { get; set; }
    public int LandingCount { get; set; }
    public long FlightTime { get; set; }
    public int OnlineFlights { get; set; }
    public string? DiscourseUsername { get; set; }
    public string? VirtualOrganization { get; set; }
}

public sealed class AtcFacility
{
    public string? StartTime { get; set; }
    public string? FrequencyId { get; set; }
    public string? UserId { get; set; }
    public string? Username { get; set; }
    public string? AirportName { get; set; }
    public int Type { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}

public sealed class Livery
{
    public string Id { get; set; } = "";
    /// <summary>
    /// The attribute fixes the JSON name to "aircraftID" instead of the camelCase name the Web
    /// defaults would derive.
    /// </summary>
    [JsonPropertyName("aircraftID")]
    public string? AircraftId { get; set; }
    public string? AircraftName { get; set; }
    public string? LiveryName { get; set; }
}

public sealed class AirportStatus
{
    public string AirportIcao { get; set; } = "";
    public string? AirportName { get; set; }
    public int InboundFlightsCount { get; set; }
    public List<string>? InboundFlights { get; set; }
    public int OutboundFlightsCount { get; set; }
    public List<string>? OutboundFlights { get; set; }
    public List<AtcFacility>? AtcFacilities { get; set; }
}

public sealed class AirportInfo
{
    public string Icao { get; set; } = "";
    public string? Iata { get; set; }
    public string? Name { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public Country? Country { get; set; }
    public int Class { get; set; }
    public int FrequenciesCount { get; set; }
    public double Elevation { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string? Timezone { get; set; }
    public bool Has3dBuildings { get; set; }
    public bool HasJetbridges { get; set; }
    public bool HasSafedockUnits { get; set; }
    public bool HasTaxiwayRouting { get; set; }
}

public sealed class Country
{
    public string? Name { get; set; }
    public string? IsoCode { get; set; }
}
