/*
 * Keeps the window's data in step with a polling loop. RunAsync calls PollAsync after a wait that
 * a rate limit can lengthen, and each poll replaces the flights, controllers and world rows, then
 * refreshes the open selection and airport from them. Selecting a flight or opening an airport
 * starts its own API calls. Late answers are guarded by a Selection object or a version counter,
 * so the newest choice wins. Viewport changes are debounced and then load the diagram and
 * place-name tiles of the visible extent. A poll made while no sessions are loaded also fetches
 * sessions, liveries and the airport directory, which later polls reuse.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using FlightScope.Core.Airports;
using FlightScope.Core.Api;
using FlightScope.Core.Map;
using FlightScope.Core.Progress;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Projections;

namespace FlightScope.Core.ViewModels;

/// <summary>
/// The main window's state: it owns the session's data, polls the live feed and drives the
/// <see cref="MapController"/>, so the program's work runs here and the window only hosts the
/// map control. Async members continue on the caller's context, so bound collections change on
/// its thread.
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// The normal gap between polls, and also the shortest wait a rate limit can set.
    /// </summary>
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(15);
    /// <summary>
    /// How long OnViewportChanged waits after a first change before it reads the view; changes
    /// during that time are dropped.
    /// </summary>
    static readonly TimeSpan ViewSettle = TimeSpan.FromMilliseconds(300);
    /// <summary>
    /// Caps only the flight matches in Search; airport matches are added after them and are not
    /// counted against it.
    /// </summary>
    const int MaxFlightSuggestions = 6;

    readonly FlightScopeApi _api;
    readonly MapController _map;
    readonly AerowayTileClient _tiles;

    /// <summary>
    /// PollAsync compares this after its awaits, so answers for a session switched away from are
    /// dropped.
    /// </summary>
    Session? _session;
    /// <summary>
    /// The flights of the last poll, in feed order; Search walks this list.
    /// </summary>
    List<Flight> _flights = [];
    /// <summary>
    /// Indexes the same flights by FlightId. A later flight with a duplicate id replaces the
    /// earlier one here, while _flights keeps both.
    /// </summary>
    Dictionary<string, Flight> _byId = [];
    /// <summary>
    /// The raw controllers of the last poll; RefreshAirport filters them per airport.
    /// </summary>
    List<AtcFacility> _atc = [];
    /// <summary>
    /// The raw world rows of the last poll; ShowWorld rebuilds WorldAirports from them on every
    /// sort change.
    /// </summary>
    List<AirportStatus> _world = [];
    List<AirportInfo> _directory = [];
    /// <summary>
    /// A case-insensitive ICAO index of _directory. TryAdd keeps the first entry of a duplicate
    /// ICAO.
    /// </summary>
    Dictionary<string, AirportInfo> _directoryByIcao = new(StringComparer.OrdinalIgnoreCase);
    Dictionary<string, Livery> _liveries = [];
    /// <summary>
    /// The current selection. SelectFlightAsync compares against it after its awaits.
    /// </summary>
    Selection? _selection;
    (double Lat, double Lon)? _airportAt;
    /// <summary>
    /// Bumped by each OpenAirportAsync call. An open that finds a different value after its awaits
    /// discards its answers.
    /// </summary>
    int _airportVersion;
    /// <summary>
    /// The status of the last poll, kept so that ending a pause can show it again.
    /// </summary>
    FeedStatus _feed;
    /// <summary>
    /// The delay RunAsync waits before its next poll; each poll sets it.
    /// </summary>
    TimeSpan _wait = PollInterval;
    /// <summary>
    /// True while a debounced view refresh is waiting to run.
    /// </summary>
    bool _viewQueued;

    public MainViewModel(FlightScopeApi api, MapController map, AerowayTileClient tiles)
    {
        _api = api;
        _map = map;
        _tiles = tiles;
        // Every pan or zoom of the map reaches OnViewportChanged through this handler.
        _map.Map.Navigator.ViewportChanged += OnViewportChanged;
    }

    public ObservableCollection<Session> Sessions { get; } = new();
    public ObservableCollection<FlightSuggestion> Suggestions { get; } = new();
    public ObservableCollection<AtcAirport> AtcAirports { get; } = new();

    /// <summary>The session being followed: the first one until another is chosen.</summary>
    public Session? CurrentSession => _session;

    /// <summary>
    /// Each [ObservableProperty] partial property gets a generated body that raises change
    /// notifications and calls On…Changed hooks such as OnPausedChanged.
    /// </summary>
    [ObservableProperty] public partial string Message { get; set; } = "";
    [ObservableProperty] public partial string AtcSummary { get; set; } = "";
    /// <summary>
    /// Never replaced: OpenAirportAsync resets and refills this one instance.
    /// </summary>
    [ObservableProperty] public partial AirportDetails Airport { get; set; } = new();
    [ObservableProperty] public partial IReadOnlyList<WorldRow> WorldAirports { get; set; } = [];
    [ObservableProperty] public partial string WorldSummary { get; set; } = "";
    [ObservableProperty] public partial AirportSort WorldSort { get; set; }
    /// <summary>
    /// A new FlightDetails per selection, and an empty one when the selection is cleared.
    /// </summary>
    [ObservableProperty] public partial FlightDetails Details { get; set; } = new();
    [ObservableProperty] public partial string FlightCountText { get; set; } = "";
    [ObservableProperty] public partial string StatusText { get; set; } = nameof(FeedStatus.Connecting);
    [ObservableProperty] public partial string UpdatedText { get; set; } = "";

    /// <summary>Set by the window while it is minimized: no polling then.</summary>
    [ObservableProperty] public partial bool Paused { get; set; }

    /// <summary>
    /// Pausing shows Paused, and unpausing restores the last poll's status from _feed. No poll
    /// starts here; the next tick of RunAsync does that.
    /// </summary>
    partial void OnPausedChanged(bool value) => StatusText = (value ? FeedStatus.Paused : _feed).ToString();
    /// <summary>
    /// A new sort rebuilds the list and redraws the airport markers.
    /// </summary>
    partial void OnWorldSortChanged(AirportSort value) => ShowWorld();

    void SetFeed(FeedStatus status)
    {
        // Recorded even while paused, so the real status appears once the pause ends.
        _feed = status;
        StatusText = (Paused ? FeedStatus.Paused : status).ToString();
    }

    /// <summary>The failures of a call that leave the program running: the server's answer, a rate
    /// limit, a body that doesn't parse, or a timeout.</summary>
    static bool IsFailure(Exception e) =>
        e is HttpRequestException or RateLimitedException or System.Text.Json.JsonException or TaskCanceledException;

    /// <summary>A call's data, or null when it failed.</summary>
    static async Task<T?> TryGet<T>(Task<ApiResult<T>> call)
    {
        // Only the failures listed in IsFailure become null; any other exception reaches the
        // caller.
        try { return (await call).Data; }
        catch (Exception e) when (IsFailure(e)) { return default; }
    }

    // ---- Sessions and the live feed ----

    /// <summary>Loads the basemap, attaches the vector basemap and polls once.</summary>
    public async Task StartAsync(CancellationToken ct = default)
    {
        // The tile client is attached before the basemap load is awaited, and the first poll
        // starts only after that load completes, so a slow basemap delays the first flights.
        _map.AttachBasemap(_tiles);
        await _map.LoadBasemapAsync();
        await PollAsync(ct);
    }

    /// <summary>Starts, then polls until cancelled, never sooner than a rate limit asks.</summary>
    public async Task RunAsync(CancellationToken ct)
    {
        // The loop ends only by an exception: Task.Delay throws when ct is cancelled, and
        // PollAsync lets through exceptions it does not catch.
        await StartAsync(ct);
        while (true)
        {
            // _wait is read on each turn, so a rate limit met by the last poll lengthens this gap.
            // The gap counts from the end of the previous poll.
            await Task.Delay(_wait, ct);
            await PollAsync(ct);
        }
    }

    /// <summary>Follows another session: what belonged to the old one is cleared and the new one
    /// is polled at once.</summary>
    public async Task ChooseSessionAsync(Session? session)
    {
        // Ignoring a null or unchanged session means re-picking the current one clears nothing.
        if (session is null || session == _session) return;
        // Set before anything is awaited, so a poll already under way for the old session sees the
        // change and drops its answers.
        _session = session;
        await SelectFlightAsync(null);
        // Passing null bumps _airportVersion, so an earlier open still awaiting its answers
        // discards them.
        await OpenAirportAsync(null);
        ShowFlights([]);
        ShowAtc([]);
        _world = [];
        ShowWorld();
        Suggestions.Clear();
        FlightCountText = UpdatedText = "";
        SetFeed(FeedStatus.Connecting);
        // Called without a token, so this poll is not tied to the window's closing token. A
        // failure here is caught and shown like any other failed poll.
        await PollAsync();
    }

    /// <summary>One poll of the session's flights, controllers and airports; the sessions, liveries
    /// and airport directory are loaded first, once.</summary>
    public async Task PollAsync(CancellationToken ct = default)
    {
        // Returns before touching _wait or the status, so RunAsync keeps its old pace and the
        // status stays Paused.
        if (Paused) return;
        try
        {
            // An empty Sessions marks the one-time load. If any of the three calls fails, nothing
            // is added and the next poll tries all three again. An empty session list also retries
            // on every poll.
            if (Sessions.Count == 0)
            {
                var sessions = await _api.GetSessionsAsync(ct);
                var liveries = await _api.GetLiveriesAsync(ct);
                var directory = await _api.GetAirportListAsync(ct);
                // DistinctBy keeps the first livery of each id, so ToDictionary does not throw on
                // duplicates.
                _liveries = liveries.Data.DistinctBy(l => l.Id).ToDictionary(l => l.Id);
                _directory = directory.Data;
                _directoryByIcao = new(StringComparer.OrdinalIgnoreCase);
                foreach (var a in _directory) _directoryByIcao.TryAdd(a.Icao, a);
                // ??= keeps a session that was chosen before this load. Otherwise it takes the
                // first session, or null when there are none.
                _session ??= sessions.Data.FirstOrDefault();
                // Each Add raises CollectionChanged, which the window uses to set its picker.
                foreach (var s in sessions.Data) Sessions.Add(s);
            }
            // Without a session nothing more is fetched and the status is left as it was.
            if (_session is not { } session) return;
            // The three calls start before any await, so they run together. Awaiting WhenAll
            // rethrows a failure of any one of them, and then nothing from this poll is shown.
            var flights = _api.GetFlightsAsync(session.Id, ct);
            var atc = _api.GetAtcAsync(session.Id, ct);
            var world = _api.GetWorldAsync(session.Id, ct);
            await Task.WhenAll(flights, atc, world);
            // Another session was chosen while this poll was under way.
            if (session != _session) return;
            // Flights, controllers and world rows are stored first, because RefreshSelection and
            // RefreshAirport read _byId, _atc and _world.
            ShowFlights(flights.Result.Data);
            ShowAtc(atc.Result.Data);
            _world = world.Result.Data;
            ShowWorld();
            RefreshSelection();
            RefreshAirport();
            FlightCountText = $"{_flights.Count:N0} flights";
            UpdatedText = "Updated " + flights.Result.FetchedAt.ToLocalTime().ToString("T");
            Message = "";
            // A successful poll ends any longer wait that a rate limit had set.
            _wait = PollInterval;
            // A stale answer counts as cached data, not live.
            SetFeed(flights.Result.Stale ? FeedStatus.Cached : FeedStatus.Live);
        }
        catch (RateLimitedException e)
        {
            // The last flights stay on the map.
            Message = e.Message;
            // The wait is the longer of RetryAfter and PollInterval. A RetryAfter of 40 s waits 40
            // s, while one of 5 s still waits 15 s.
            _wait = e.RetryAfter > PollInterval ? e.RetryAfter : PollInterval;
            SetFeed(FeedStatus.Cached);
        }
        catch (Exception e) when (IsFailure(e) && !ct.IsCancellationRequested)
        {
            // Reached only while ct is not cancelled, so a TaskCanceledException caused by closing
            // passes on and ends RunAsync. The last good data stays shown.
            Message = "FlightScope can't be reached. Retrying…";
            _wait = PollInterval;
            SetFeed(FeedStatus.Offline);
        }
    }

    void ShowFlights(List<Flight> flights)
    {
        _flights = flights;
        // Rebuilt rather than updated, so flights gone from the feed drop out. RefreshSelection
        // relies on that to clear a selection.
        _byId = [];
        foreach (var f in flights) _byId[f.FlightId] = f;
        _map.UpdateFlights(flights);
    }

    /// <summary>
    /// Empty when the flight has no livery id, the id is unknown, or the livery has no aircraft
    /// name.
    /// </summary>
    string AircraftName(Flight f) =>
        f.LiveryId is { } id && _liveries.TryGetValue(id, out var l) ? l.AircraftName ?? "" : "";

    // ---- The selected flight ----

    /// <summary>What belongs to one selection; answers for an older selection land in its own
    /// <see cref="FlightDetails"/>, which is no longer shown.</summary>
    sealed class Selection(string id, FlightDetails details)
    {
        public string Id { get; } = id;
        public FlightDetails Details { get; } = details;
        /// <summary>
        /// Stays null until a plan loads, and remains null when the plan call failed.
        /// </summary>
        public List<Fix>? Fixes;
        /// <summary>
        /// Empty until the route loads, and stays empty when that call failed.
        /// </summary>
        public List<TrackPoint> Track = [];
        /// <summary>
        /// The segment index from the last progress summary, handed back to Summarize on the next
        /// one; -1 means none yet.
        /// </summary>
        public int Hint = -1;
        /// <summary>
        /// Loaded is set once all three calls have answered, failed or not, and only then does
        /// RefreshSelection compute progress. PlanFailed tells a failed plan apart from an empty
        /// one in the notice.
        /// </summary>
        public bool Loaded, PlanFailed;
    }

    /// <summary>Selects a flight of the feed (from the map, a search choice or a traffic row) and
    /// fills the details panel; null, or a flight that is not in the feed, clears it.</summary>
    public async Task SelectFlightAsync(string? flightId)
    {
        // A flight missing from the feed, or having no session, clears the panel just as null
        // does.
        if (flightId is null || !_byId.TryGetValue(flightId, out var flight) || _session is not { } session)
        {
            ClearSelection();
            return;
        }
        _map.Select(flightId);
        // A new Selection and FlightDetails are made before any await, so the panel shows
        // telemetry at once and late answers for this selection never reach a newer one.
        var sel = _selection = new Selection(flightId, new FlightDetails { HasSelection = true });
        var d = sel.Details;
        Details = d;
        ShowTelemetry(d, flight);

        // The three calls start together and are awaited one after another. They carry no token,
        // so they run to their end even after another selection, and their answers then fill only
        // this selection's objects.
        var usersCall = TryGet(_api.GetUsersAsync(flight.UserId, default));
        var planCall = TryGet(_api.GetFlightPlanAsync(session.Id, flightId, default));
        var routeCall = TryGet(_api.GetRouteAsync(session.Id, flightId, default));
        // A failed call shows Unavailable, while an answer that lacks this user shows dashes.
        if (await usersCall is not { } users)
        {
            d.Grade = "Unavailable";
            d.Xp = d.Violations = d.Landings = "—";
        }
        else
        {
            var u = users.FirstOrDefault(x => x.UserId == flight.UserId);
            d.Grade = u is null ? "—" : $"Grade {u.Grade}";
            d.Xp = u is null ? "—" : $"{u.Xp:N0}";
            d.Violations = u is null ? "—" : $"{u.Violations:N0}";
            d.Landings = u is null ? "—" : $"{u.LandingCount:N0}";
        }
        if (await planCall is not { } plan)
        {
            d.Origin = d.Destination = "Unavailable";
            d.RouteNote = "The flight plan could not be loaded.";
            sel.PlanFailed = true;
        }
        else
        {
            // An end that is not an airport gets a waypoint label, and a plan with no origin
            // counts as not filed.
            var ends = PlanLogic.Ends(plan, PlanLogic.Fixes(plan));
            d.Origin = ends.Origin?.Name ?? "—";
            d.Destination = ends.Destination?.Name ?? "—";
            d.OriginLabel = ends.Origin is null || ends.OriginIsAirport ? "From" : "From (waypoint)";
            d.DestinationLabel = ends.Destination is null || ends.DestinationIsAirport ? "To" : "To (waypoint)";
            d.RouteNote = ends.Origin is null ? "No flight plan filed." : "";
            sel.Fixes = FlightProgress.FlattenPlan(plan.FlightPlanItems ?? []);
        }
        // A null date in a route point becomes an empty string.
        if (await routeCall is { } route)
            sel.Track = route.Select(r => new TrackPoint(r.Latitude, r.Longitude, r.Altitude, r.GroundSpeed, r.Date ?? "")).ToList();
        else
            d.EnRoute = "Unavailable";
        // Set even when calls failed, so later polls still show a notice such as NoPlan.
        sel.Loaded = true;
        // Stops when another selection began during the awaits or the flight left the feed. The
        // flight is looked up again, so progress uses the newest position from polls made
        // meanwhile.
        if (_selection != sel || !_byId.TryGetValue(flightId, out flight)) return;
        // Each track point is drawn with a band from its altitude and speed, together with the
        // plan's fixes.
        _map.SetRoute(
            sel.Track.Select(t => (t.Latitude, t.Longitude, Flight.BandFor(t.Altitude, t.GroundSpeed))).ToList(),
            (sel.Fixes ?? []).Select(f => (f.Lat, f.Lng)).ToList());
        ShowProgress(sel, flight);
    }

    /// <summary>Each poll refreshes the selected flight, or clears the selection once it has left
    /// the feed.</summary>
    void RefreshSelection()
    {
        if (_selection is not { } sel) return;
        if (!_byId.TryGetValue(sel.Id, out var flight))
        {
            ClearSelection();
            return;
        }
        // Before Loaded only telemetry changes; progress waits for the plan and the route.
        ShowTelemetry(sel.Details, flight);
        if (sel.Loaded) ShowProgress(sel, flight);
    }

    void ClearSelection()
    {
        _selection = null;
        _map.Select(null);
        // A fresh object rather than clearing the old one, so a SelectFlightAsync still awaiting
        // writes only into an object no longer shown.
        Details = new FlightDetails();
    }

    /// <summary>
    /// Writes into the given object rather than Details, so it always updates the Selection's own
    /// object.
    /// </summary>
    void ShowTelemetry(FlightDetails d, Flight f)
    {
        var livery = f.LiveryId is { } id ? _liveries.GetValueOrDefault(id) : null;
        d.Callsign = string.IsNullOrWhiteSpace(f.Callsign) ? "Unknown" : f.Callsign;
        d.Pilot = string.IsNullOrWhiteSpace(f.Username) ? "Anonymous" : f.Username;
        d.AircraftName = livery?.AircraftName ?? "Unknown aircraft";
        d.LiveryName = livery?.LiveryName ?? "";
        d.Altitude = $"{f.Altitude:N0} ft";
        d.Speed = $"{f.Speed:N0} kt";
        // The format pads to three digits, so a heading of 5 shows as 005.
        d.Heading = $"{f.Heading:000}°";
        // The three sections give signed values: 1200 shows +1,200, -500 shows -500, and 0 shows
        // 0.
        d.VerticalSpeed = $"{f.VerticalSpeed:+#,0;-#,0;0} fpm";
        d.PilotState = PlanLogic.PilotState(f.PilotState);
        // Only pilot state 0 counts as active.
        d.PilotActive = f.PilotState == 0;
        d.LastReport = f.LastReportTime?.ToLocalTime().ToString("T") ?? "";
        d.VirtualOrganization = f.VirtualOrganization ?? "";
    }

    static void ShowProgress(Selection sel, Flight f)
    {
        var d = sel.Details;
        var s = FlightProgress.Summarize(new FlightState(f.Latitude, f.Longitude, f.Speed, f.VerticalSpeed, f.Altitude),
            sel.Fixes, sel.Track, sel.Hint, DateTimeOffset.UtcNow);
        var p = s.Progress;
        // Feeds the next Summarize call; no progress resets it to -1.
        sel.Hint = p?.SegmentIndex ?? -1;
        d.ProgressLoading = false;
        d.HasProgressBar = p is not null;
        d.ProgressPercent = p?.Percent ?? 0;
        d.ProgressOrigin = s.Ends.Origin?.Name ?? "";
        d.ProgressDestination = s.Ends.Destination?.Name ?? "";
        d.Phase = s.Phase ?? "";
        // Shows the percent of the total when progress exists, else the distance from the track's
        // start, else nothing. For example, Percent 42.4 and TotalNm 1234 give 42% of 1,234 nm.
        d.ProgressSummary = p is not null ? $"{p.Percent:0}% of {p.TotalNm:N0} nm"
            : s.FromStartNm is { } fromStart ? $"{fromStart:N0} nm from the start of the track" : "";
        d.Flown = p is null ? "—" : $"{p.FlownNm:N0} nm";
        d.Remaining = p is null ? "—" : $"{p.RemainingNm:N0} nm";
        d.Eta = s.Eta is { } eta ? $"{eta.Arrival.ToLocalTime():t} (in {FlightProgress.FormatDuration(eta.Left)})" : "—";
        // Overwritten only when the summary has a value, so Unavailable from a failed route
        // otherwise stays.
        if (s.EnRoute is { } enRoute) d.EnRoute = FlightProgress.FormatDuration(enRoute.Duration);
        // Both the fix and its distance are needed, and a missing bearing is taken as 0.
        d.NextFix = p?.NextFix is { } fix && p.NextFixNm is { } nm
            ? $"{fix.Name} · {nm:N0} nm {FlightProgress.CompassPoint(p.NextFixBearing ?? 0)}" : "—";
        // Cases are tried in order: a failed plan comes before NoPlan, and the off-route notice
        // appears only when no listed state applies.
        d.ProgressNotice = s.State switch
        {
            ProgressState.NoPlan when sel.PlanFailed => "The flight plan could not be loaded, so progress is not shown.",
            ProgressState.NoPlan => "No flight plan: progress to a destination can't be shown.",
            ProgressState.ShortPlan => "The flight plan is too short to measure progress.",
            ProgressState.ParkedOrigin => "Parked at the origin: not departed yet.",
            ProgressState.Arrived => "Arrived at the destination.",
            _ when p is { OffRoute: true } => $"Off the planned route by {p.CrossTrackNm:N0} nm.",
            _ => "",
        };
        // Shows no cruise text unless the cruise altitude is positive.
        d.CruiseText = s.Profile is { CruiseFt: > 0 } profile ? $"Cruise {profile.CruiseFt:N0} ft" : "";
        d.Profile = s.Profile;
    }

    // ---- The ATC directory ----

    void ShowAtc(List<AtcFacility> atc)
    {
        _atc = atc;
        AtcAirports.Clear();
        // Names are grouped trimmed and upper-cased, so " egll" and "EGLL" form one row.
        // Facilities with blank names get no row but still count in AtcSummary.
        foreach (var g in atc.Where(a => !string.IsNullOrWhiteSpace(a.AirportName))
                             .GroupBy(a => a.AirportName!.Trim().ToUpperInvariant())
                             .OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            // The position comes from the first facility not at 0,0; when all are at 0,0 the first
            // one's position is used.
            var at = g.FirstOrDefault(a => a.Latitude != 0 || a.Longitude != 0) ?? g.First();
            AtcAirports.Add(new AtcAirport
            {
                Airport = g.Key,
                Types = AirportLogic.AtcTypes(g),
                Controllers = string.Join(" · ", g.Select(a => string.IsNullOrWhiteSpace(a.Username) ? "Controller" : a.Username).Distinct()),
                Latitude = at.Latitude,
                Longitude = at.Longitude,
            });
        }
        AtcSummary = atc.Count == 0 ? "No ATC online" : $"{atc.Count:N0} controllers at {AtcAirports.Count:N0} airports";
        // The ATC markers come from the rows, one per grouped airport.
        _map.SetAtc(AtcAirports.Select(a => (a.Latitude, a.Longitude)));
    }

    // ---- The World list ----

    void ShowWorld()
    {
        // The directory goes in as allAirports alongside the polled rows.
        WorldAirports = AirportLogic.BuildWorld(_world, _directoryByIcao, WorldSort, allAirports: _directory);
        // An airport counts as active when its Total is above zero.
        var active = WorldAirports.Count(r => r.Total > 0);
        var staffed = WorldAirports.Count(r => r.HasAtc);
        WorldSummary = $"{active:N0} airports with traffic · {staffed:N0} with ATC";
        // The markers follow every rebuild of the list, including a sort change.
        DrawAirports();
    }

    /// <summary>
    /// Marks only rows with both coordinates and either traffic or ATC. The open airport is
    /// highlighted only when one is open and its position is known.
    /// </summary>
    void DrawAirports() => _map.SetAirports(
        WorldAirports.Where(r => r.Lat is not null && r.Lon is not null && (r.Total > 0 || r.HasAtc))
                     .Select(r => (r.Icao, r.Lat!.Value, r.Lon!.Value, r.Total, r.HasAtc)),
        Airport.HasAirport && _airportAt is { } at ? (Airport.Icao, at.Lat, at.Lon) : null);

    // ---- Airport details ----

    /// <summary>Opens an airport (from an ATC row, a World row, a search choice or the map): its
    /// details, ATIS, controllers and traffic; the map flies there and marks it. Null closes it.</summary>
    public async Task OpenAirportAsync(string? icao)
    {
        // The panel binds the airport's collections once, so the one AirportDetails is reused.
        icao = icao?.Trim().ToUpperInvariant() ?? "";
        // Bumped before any await, so every earlier open still waiting loses its answers.
        var version = ++_airportVersion;
        var a = Airport;
        a.HasAirport = icao != "";
        // The name starts as the ICAO until the details arrive.
        a.Icao = a.Name = icao;
        a.Iata = a.Location = a.Features = a.AtcSummary = a.Atis = a.Note = "";
        a.Elevation = a.Coordinates = a.Timezone = a.Frequencies = "—";
        a.InboundCount = a.OutboundCount = "0";
        a.InboundHeader = "Inbound";
        a.OutboundHeader = "Outbound";
        a.Atc.Clear();
        a.Inbound.Clear();
        a.Outbound.Clear();
        // The first position comes from the world row, used only when it has both coordinates.
        var row = WorldAirports.FirstOrDefault(r => r.Icao == icao);
        _airportAt = row?.Lat is { } rowLat && row.Lon is { } rowLon ? (rowLat, rowLon) : null;
        if (icao == "")
        {
            // Closing redraws the markers without a highlight and makes no calls.
            DrawAirports();
            return;
        }
        // The controllers and traffic of the last poll show at once, before the details arrive.
        RefreshAirport();

        var infoCall = TryGet(_api.GetAirportInfoAsync(icao, default));
        // Both calls start before either is awaited. ATIS is asked for only while a session is
        // followed.
        var atisCall = _session is { } session ? TryGet(_api.GetAtisAsync(session.Id, icao, default)) : null;
        var info = await infoCall;
        // The API answers an airport without ATIS with no text.
        var atis = atisCall is null ? null : await atisCall;
        // A newer open or a close happened during the awaits, so nothing is written and the map
        // does not fly.
        if (version != _airportVersion) return;
        if (info is null)
        {
            a.Note = "Details of this airport can't be had right now.";
        }
        else
        {
            a.Iata = info.Iata ?? "";
            a.Name = string.IsNullOrWhiteSpace(info.Name) ? icao : info.Name;
            a.Location = AirportLogic.Location(info);
            a.Elevation = $"{info.Elevation:N0} ft";
            a.Coordinates = AirportLogic.Coordinates(info.Latitude, info.Longitude);
            a.Timezone = string.IsNullOrWhiteSpace(info.Timezone) ? "—" : info.Timezone;
            a.Features = AirportLogic.Features(info);
            a.Frequencies = info.FrequenciesCount > 0 ? $"{info.FrequenciesCount:N0}" : "—";
            // The details' coordinates replace the row's unless both are zero.
            if (info.Latitude != 0 || info.Longitude != 0) _airportAt = (info.Latitude, info.Longitude);
        }
        // A failed ATIS call and an empty answer both show as empty.
        a.Atis = atis ?? "";
        // Run again because _airportAt may have changed, and BuildFlights takes the airport's
        // position.
        RefreshAirport();
        // Flies only when a position is known from the row or the details.
        if (_airportAt is { } at) _map.FlyTo(at.Lat, at.Lon);
        DrawAirports();
    }

    /// <summary>Brings the open airport's controllers and traffic in line with the last poll.</summary>
    void RefreshAirport()
    {
        var a = Airport;
        if (!a.HasAirport) return;
        // Facilities match by trimmed name against the ICAO, ignoring case.
        var atc = _atc.Where(f => string.Equals(f.AirportName?.Trim(), a.Icao, StringComparison.OrdinalIgnoreCase)).ToList();
        a.Atc.Clear();
        foreach (var r in AirportLogic.BuildAtc(atc, DateTimeOffset.UtcNow)) a.Atc.Add(r);
        a.AtcSummary = atc.Count == 0 ? "No ATC online" : AirportLogic.AtcTypes(atc);
        // World rows also match by trimmed ICAO, ignoring case; with no row both traffic lists are
        // built from nothing.
        var row = _world.FirstOrDefault(w => string.Equals(w.AirportIcao?.Trim(), a.Icao, StringComparison.OrdinalIgnoreCase));
        var inbound = AirportLogic.BuildFlights(row?.InboundFlights ?? [], _byId, _airportAt?.Lat, _airportAt?.Lon, AircraftName);
        var outbound = AirportLogic.BuildFlights(row?.OutboundFlights ?? [], _byId, _airportAt?.Lat, _airportAt?.Lon, AircraftName);
        TrafficList.Sync(a.Inbound, inbound);
        TrafficList.Sync(a.Outbound, outbound);
        // These counts come from the row and are clamped at zero. The headers count the built
        // lists, so the two can differ.
        a.InboundCount = $"{Math.Max(0, row?.InboundFlightsCount ?? 0):N0}";
        a.OutboundCount = $"{Math.Max(0, row?.OutboundFlightsCount ?? 0):N0}";
        a.InboundHeader = $"Inbound ({inbound.Count:N0})";
        a.OutboundHeader = $"Outbound ({outbound.Count:N0})";
    }

    // ---- Search ----

    /// <summary>Suggestions for the search text: flights by callsign or pilot, then airports.
    /// Nothing below two characters.</summary>
    public void Search(string? text)
    {
        // Cleared first, so text that is too short leaves no suggestions.
        Suggestions.Clear();
        text = (text ?? "").Trim();
        // Counted after trimming, so " a " gives nothing.
        if (text.Length < 2) return;
        // Matches a callsign or username substring, ignoring case, in feed order, and keeps the
        // first six.
        foreach (var f in _flights.Where(f => (f.Callsign?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                                           || (f.Username?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false))
                                  .Take(MaxFlightSuggestions))
        {
            // Blank parts are left out, so a pilot with no aircraft name shows only the username.
            var detail = string.Join(" · ", new[] { f.Username, AircraftName(f) }.Where(x => !string.IsNullOrWhiteSpace(x)));
            Suggestions.Add(new FlightSuggestion(f.FlightId, string.IsNullOrWhiteSpace(f.Callsign) ? "Unknown" : f.Callsign, detail));
        }
        // Airport suggestions carry an empty FlightId and set AirportIcao, which ChooseAsync
        // checks first.
        foreach (var a in AirportLogic.Search(_directory, text))
            Suggestions.Add(new FlightSuggestion("", a.Icao, string.Join(" · ", new[] { a.Name, AirportLogic.Location(a) }.Where(x => !string.IsNullOrWhiteSpace(x))), AirportIcao: a.Icao));
    }

    /// <summary>Selects the chosen flight and flies to it, or opens the chosen airport.</summary>
    public async Task ChooseAsync(FlightSuggestion suggestion)
    {
        // An airport suggestion never goes down the flight path.
        if (suggestion.AirportIcao is { } icao)
        {
            await OpenAirportAsync(icao);
            return;
        }
        // A flight that left the feed since the search is not flown to, and SelectFlightAsync then
        // clears the selection.
        if (_byId.TryGetValue(suggestion.FlightId, out var f)) _map.FlyTo(f.Latitude, f.Longitude);
        await SelectFlightAsync(suggestion.FlightId);
    }

    // ---- The airport diagram and place names ----

    async void OnViewportChanged(object? sender, ViewportChangedEventArgs e)
    {
        // A pan raises this on every frame: the view is read once, after it has settled.
        if (_viewQueued) return;
        // The first change sets the flag and later ones return until the wait ends. Clearing the
        // flag before the refresh lets changes made during it queue another refresh.
        _viewQueued = true;
        await Task.Delay(ViewSettle);
        _viewQueued = false;
        await RefreshViewAsync();
    }

    /// <summary>Below <see cref="MapController.DiagramMaxResolution"/> the airport diagram of the
    /// z14 tiles in view, above it none; and the place names of the view while they are shown.</summary>
    public async Task RefreshViewAsync(CancellationToken ct = default)
    {
        var viewport = _map.Map.Navigator.Viewport;
        var extent = viewport.ToExtent();
        // Below the threshold the zoom-14 diagram tiles of the view are drawn.
        if (viewport.Resolution < MapController.DiagramMaxResolution)
        {
            var tiles = TilesOf(extent, 14);
            // Awaited before Elements is read, so the diagram uses the tiles just ensured.
            await _tiles.EnsureAsync(tiles, ct);
            _map.SetDiagram(_tiles.Elements(tiles));
        }
        else if (_map.DiagramFeatureCount > 0)
        {
            // Cleared only when something is drawn, so zoomed-out pans make no empty updates.
            _map.SetDiagram([]);
        }
        if (_map.ShowPlaceNames && _map.BasemapSource is { } source)
        {
            // The view's resolution is matched to the nearest level of the basemap's schema, and
            // VectorZoom turns that level into the tile zoom.
            var level = BruTile.Utilities.GetNearestLevel(source.Schema.Resolutions, viewport.Resolution);
            // Tiles for which Basemap gives null are left out of the labels.
            var parts = TilesOf(extent, VectorBasemapSource.VectorZoom(level))
                .Select(t => (Tile: t, Parts: _tiles.Basemap(t)))
                .Where(t => t.Parts is not null)
                .Select(t => (t.Tile, t.Parts!))
                .ToList();
            _map.SetPlaceLabels(parts);
        }
    }

    /// <summary>The web-mercator tiles at zoom z that cover a view extent in map metres.</summary>
    static List<(int, int, int)> TilesOf(MRect extent, int z)
    {
        // The view's top-left corner gives west and north, and its bottom-right corner gives east
        // and south.
        var (west, north) = SphericalMercator.ToLonLat(extent.MinX, extent.MaxY);
        var (east, south) = SphericalMercator.ToLonLat(extent.MaxX, extent.MinY);
        // The north-west corner's tile starts both loops and the south-east corner's tile ends
        // them, both inclusive. A view spanning x 8180 to 8182 and y 5447 to 5448 gives 3 × 2 = 6
        // tiles.
        var (x0, y0) = VectorTileAeroway.TileFor(north, west, z);
        var (x1, y1) = VectorTileAeroway.TileFor(south, east, z);
        var tiles = new List<(int, int, int)>();
        for (var x = x0; x <= x1; x++)
            for (var y = y0; y <= y1; y++)
                tiles.Add((z, x, y));
        return tiles;
    }
}
