/*
 * Drives MainViewModel end to end. Polled builds a MapController, the view model and the real API
 * client against the loopback server, then polls once. Each test calls the view model's async
 * actions and checks its text properties and the features on named map layers. Faults, headers and
 * swapped results last only for one call and are restored afterward, so the data loaded by
 * TestData stays intact for the next test.
 */
using FlightScope.Core.Airports;
using FlightScope.Core.ViewModels;
using static FlightScope.Core.Tests.LoopbackApi;

namespace FlightScope.Core.Tests;

/// <summary>The program's work through MainViewModel with the real FlightScopeApi against the loopback API.</summary>
public class MainViewModelTests
{
    [Fact]
    public async Task Poll_loads_the_sessions_and_shows_the_feed()
    {
        var (vm, map) = await Polled();

        // The default data has sessions s1 and s2 with two flights in s1. The first session is
        // chosen on the first poll.
        Assert.Equal(["s1", "s2"], vm.Sessions.Select(s => s.Id));
        Assert.Equal("s1", vm.CurrentSession!.Id);
        Assert.Equal(2, map.Features("Flights").Count);
        Assert.Equal("2 flights", vm.FlightCountText);
        Assert.Equal("Live", vm.StatusText);
        Assert.StartsWith("Updated ", vm.UpdatedText);
        Assert.Equal("", vm.Message);
    }

    [Fact]
    public async Task A_rate_limit_keeps_the_flights_and_a_failure_goes_offline()
    {
        var (vm, map) = await Polled();

        // A 429 on the flights call keeps the last two flights on the map and reports Cached with
        // the rate-limit message.
        await WithFaults(() => vm.PollAsync(), ("flights?sessionId=s1", 429, "30"));
        Assert.Equal("Cached", vm.StatusText);
        Assert.Equal("FlightScope is being rate limited. Showing the last data.", vm.Message);
        Assert.Equal(2, map.Features("Flights").Count);

        // A 500 on the ATC call alone is enough to put the whole poll Offline.
        await WithFaults(() => vm.PollAsync(), ("atc?sessionId=s1", 500, null));
        Assert.Equal("Offline", vm.StatusText);
        Assert.NotEqual("", vm.Message);

        // One clean poll returns to Live and clears the message.
        await vm.PollAsync();
        Assert.Equal("Live", vm.StatusText);
        Assert.Equal("", vm.Message);
    }

    [Fact]
    public async Task Stale_data_is_cached_and_a_paused_window_does_not_poll()
    {
        var (vm, _) = await Polled();
        // A stale header on an otherwise good response still reports Cached.
        lock (Results) Headers["X-FlightScope-Stale"] = "1";
        try { await vm.PollAsync(); }
        finally { lock (Results) Headers.Clear(); }
        Assert.Equal("Cached", vm.StatusText);

        vm.Paused = true;
        // While paused, the fault has no effect and the status reads Paused. Unpausing brings back
        // the earlier Cached status without a new poll.
        await WithFaults(() => vm.PollAsync(), ("flights?sessionId=s1", 500, null));
        Assert.Equal("Paused", vm.StatusText);
        vm.Paused = false;
        Assert.Equal("Cached", vm.StatusText);
    }

    [Fact]
    public async Task Choosing_a_session_clears_the_old_one_and_polls_the_new()
    {
        var (vm, map) = await Polled();
        await vm.SelectFlightAsync("f1");
        await vm.OpenAirportAsync("KSFO");

        // Switching to s2 drops the selected flight, the open airport and the ATC rows and
        // features; s2 carries one flight.
        await vm.ChooseSessionAsync(vm.Sessions[1]);

        Assert.Equal("s2", vm.CurrentSession!.Id);
        Assert.Equal("1 flights", vm.FlightCountText);
        Assert.False(vm.Details.HasSelection);
        Assert.False(vm.Airport.HasAirport);
        Assert.Empty(vm.AtcAirports);
        Assert.Empty(map.Features("ATC"));
    }

    [Fact]
    public async Task Selecting_a_flight_fills_its_details_progress_and_route()
    {
        var (vm, map) = await Polled();

        await vm.SelectFlightAsync("f1");

        var d = vm.Details;
        Assert.True(d.HasSelection);
        Assert.Equal("TST100", d.Callsign);
        Assert.Equal("Airbus A320", d.AircraftName);
        Assert.Equal("Grade 4", d.Grade);
        Assert.Equal(("KSFO", "KLAX"), (d.Origin, d.Destination));
        Assert.False(d.ProgressLoading);
        Assert.InRange(d.ProgressPercent, 1, 99);
        Assert.NotEqual("—", d.Eta);
        // EnRoute and the next-fix text (name, distance, compass direction) come from the default
        // data for f1.
        Assert.Equal("55m", d.EnRoute);
        Assert.Equal("AVE · 22 nm SE", d.NextFix);
        Assert.Equal("", d.ProgressNotice);
        Assert.NotEmpty(map.Features("Route"));
        Assert.NotEmpty(map.Features("Plan"));
        // The Selection layer is expected to hold two features for one selected flight.
        Assert.Equal(2, map.Features("Selection").Count);
    }

    [Fact]
    public async Task A_flight_without_a_plan_says_so_and_null_clears_the_panel()
    {
        var (vm, map) = await Polled();

        // f2 has no flight plan, so the route note, progress notice, empty grade and missing
        // progress bar all follow from that.
        await vm.SelectFlightAsync("f2");
        Assert.Equal("No flight plan filed.", vm.Details.RouteNote);
        Assert.Equal("No flight plan: progress to a destination can't be shown.", vm.Details.ProgressNotice);
        Assert.Equal("—", vm.Details.Grade);
        Assert.False(vm.Details.HasProgressBar);

        // Passing null clears the panel and the Route, Plan and Selection layers.
        await vm.SelectFlightAsync(null);
        Assert.False(vm.Details.HasSelection);
        Assert.Empty(map.Features("Route"));
        Assert.Empty(map.Features("Plan"));
        Assert.Empty(map.Features("Selection"));
    }

    [Fact]
    public async Task Failed_calls_leave_the_rest_of_the_panel_working()
    {
        var (vm, _) = await Polled();

        // Only the user and flight-plan calls fail; the callsign comes from the feed and EnRoute
        // from the track, so both still fill in.
        await WithFaults(() => vm.SelectFlightAsync("f1"),
            ("users?userIds=u1", 500, null), ("flightplan?sessionId=s1&flightId=f1", 500, null));

        Assert.Equal("TST100", vm.Details.Callsign);
        Assert.Equal("Unavailable", vm.Details.Grade);
        Assert.Equal("Unavailable", vm.Details.Origin);
        Assert.Equal("The flight plan could not be loaded, so progress is not shown.", vm.Details.ProgressNotice);
        Assert.Equal("55m", vm.Details.EnRoute);
    }

    [Fact]
    public async Task A_flight_that_leaves_the_feed_is_unselected()
    {
        var (vm, _) = await Polled();
        await vm.SelectFlightAsync("f1");
        var flights = Results["flights?sessionId=s1"];
        // The feed is swapped to hold only F2 for one poll and restored in finally; f1 disappears,
        // so its selection is cleared.
        lock (Results) Results["flights?sessionId=s1"] = new List<Api.Flight> { TestData.F2 };
        try { await vm.PollAsync(); }
        finally { lock (Results) Results["flights?sessionId=s1"] = flights; }
        Assert.False(vm.Details.HasSelection);
    }

    [Fact]
    public async Task Atc_rows_are_grouped_by_airport()
    {
        var (vm, map) = await Polled();

        // Airports are listed KLAX before KSFO. The types and controllers text is checked on KSFO,
        // the second entry.
        Assert.Equal(["KLAX", "KSFO"], vm.AtcAirports.Select(a => a.Airport));
        Assert.Equal("Ground · Tower", vm.AtcAirports[1].Types);
        Assert.Equal("sfoTower · sfoGround", vm.AtcAirports[1].Controllers);
        Assert.Equal("3 controllers at 2 airports", vm.AtcSummary);
        Assert.Equal(2, map.Features("ATC").Count);
    }

    [Fact]
    public async Task World_rows_follow_the_chosen_sort()
    {
        var (vm, map) = await Polled();

        // KSAN is listed but only two airports are drawn on the Airports layer.
        Assert.Equal(["KSFO", "KLAX", "KSAN"], vm.WorldAirports.Select(r => r.Icao));
        Assert.Equal("2 airports with traffic · 2 with ATC", vm.WorldSummary);
        Assert.Equal(2, map.Features("Airports").Count);

        // Setting WorldSort reorders the rows at once, without a poll.
        vm.WorldSort = AirportSort.Inbound;
        Assert.Equal(["KLAX", "KSFO", "KSAN"], vm.WorldAirports.Select(r => r.Icao));
    }

    [Fact]
    public async Task Opening_an_airport_fills_its_details_atc_and_traffic()
    {
        var (vm, map) = await Polled();

        // The ICAO is given in lowercase and still resolves to KSFO.
        await vm.OpenAirportAsync("ksfo");

        var a = vm.Airport;
        Assert.True(a.HasAirport);
        Assert.Equal(("KSFO", "SFO", "San Francisco International"), (a.Icao, a.Iata, a.Name));
        Assert.Equal("San Francisco, California, United States", a.Location);
        Assert.Equal("37.619° N, 122.375° W", a.Coordinates);
        Assert.Equal("Jetbridges", a.Features);
        Assert.Equal("San Francisco information Alpha.", a.Atis);
        Assert.Equal(["Ground", "Tower"], a.Atc.Select(r => r.Type));
        Assert.Equal(["TST100"], a.Outbound.Select(t => t.Callsign));
        Assert.Empty(a.Inbound);
        Assert.Equal(("1", "0"), (a.OutboundCount, a.InboundCount));
        Assert.Equal("Outbound (1)", a.OutboundHeader);
        Assert.Equal("", a.Note);
        Assert.Equal(3, map.Features("Airports").Count); // KLAX, and KSFO as a ring and a marker

        // KLAX has no details and no ATIS in the data, but its inbound traffic still comes from
        // the feed.
        await vm.OpenAirportAsync("KLAX");
        Assert.Equal("Details of this airport can't be had right now.", vm.Airport.Note);
        Assert.Equal("", vm.Airport.Atis);
        Assert.Equal(["TST100"], vm.Airport.Inbound.Select(t => t.Callsign));

        await vm.OpenAirportAsync(null);
        Assert.False(vm.Airport.HasAirport);
    }

    [Fact]
    public async Task Search_suggests_flights_then_airports_and_opens_the_choice()
    {
        var (vm, _) = await Polled();

        // "tst1" matches a flight callsign; choosing the suggestion selects that flight.
        vm.Search("tst1");
        Assert.Equal(["TST100"], vm.Suggestions.Select(s => s.Callsign));
        await vm.ChooseAsync(vm.Suggestions[0]);
        Assert.Equal("TST100", vm.Details.Callsign);

        // "KSF" yields a single airport suggestion, and choosing it opens KSFO.
        vm.Search("KSF");
        Assert.Equal("KSFO", Assert.Single(vm.Suggestions).AirportIcao);
        await vm.ChooseAsync(vm.Suggestions[0]);
        Assert.Equal("KSFO", vm.Airport.Icao);

        // A one-letter query gives no suggestions.
        vm.Search("K");
        Assert.Empty(vm.Suggestions);
    }
}
