/*
 * Tests the pure plan and airport helpers with small in-memory inputs and no network. PlanLogic
 * turns flight-plan items into fixes and picks the two ends. AirportLogic builds world, ATC and
 * traffic rows, searches a directory and formats location and feature text. TrafficList.Sync
 * updates an observable collection in place. The helpers Item, Live, Directory and World build the
 * inputs, and each test compares the resulting names, order or text.
 */
using System.Collections.ObjectModel;
using FlightScope.Core.Airports;
using FlightScope.Core.Api;

namespace FlightScope.Core.Tests;

public class PlanLogicTests
{
    /// <summary>
    /// The position is set only when lat is given, and lon must then be given too, because
    /// lon!.Value throws on null.
    /// </summary>
    static FlightPlanItem Item(string name, double? lat = null, double? lon = null, params FlightPlanItem[] children) => new()
    {
        Identifier = name,
        Location = lat is null ? null : new GeoLocation { Latitude = lat.Value, Longitude = lon!.Value },
        Children = [.. children],
    };

    /// <summary>
    /// RW08 is four characters and starts with two letters, yet it must fail, so a runway-style
    /// name is rejected. K1AB fails on the digit in second place, KSF on length, and null is simply
    /// not an airport.
    /// </summary>
    [Theory]
    [InlineData("KSFO", true)]
    [InlineData("EGLL", true)]
    [InlineData("RW08", false)]
    [InlineData("K1AB", false)]
    [InlineData("KSF", false)]
    [InlineData(null, false)]
    public void IsAirport_wants_four_characters_two_letters_first_and_no_runway(string? name, bool airport) =>
        Assert.Equal(airport, PlanLogic.IsAirport(name));

    [Fact]
    public void Fixes_replace_parents_by_their_children_and_drop_zero_positions()
    {
        // SID has children, so it is replaced by C1 and C2 and its own (5,5) is never used. C2 at
        // (0,0) counts as no position and is dropped, which leaves A, C1, D.
        var plan = new FlightPlan
        {
            FlightPlanItems = [Item("A", 1, 1), Item("SID", 5, 5, Item("C1", 2, 2), Item("C2", 0, 0)), Item("D", 3, 3)],
        };

        Assert.Equal(["A", "C1", "D"], PlanLogic.Fixes(plan).Select(f => f.Name));
    }

    [Fact]
    public void Ends_repair_a_missing_position_by_name()
    {
        // The first KSFO item has no position, but the nested KSFO has one. Ends must find it by
        // name and give the origin 37.6/-122.4. DEP itself has no position and only its children
        // count.
        var plan = new FlightPlan
        {
            FlightPlanItems = [Item("KSFO"), Item("DEP", null, null, Item("KSFO", 37.6, -122.4), Item("PORTE", 37.5, -122.5)), Item("KLAX", 33.9, -118.4)],
        };

        var ends = PlanLogic.Ends(plan, PlanLogic.Fixes(plan));

        Assert.Equal(new PlanFix("KSFO", 37.6, -122.4), ends.Origin);
        Assert.Equal(new PlanFix("KLAX", 33.9, -118.4), ends.Destination);
        Assert.True(ends.OriginIsAirport && ends.DestinationIsAirport);
    }

    [Fact]
    public void Ends_fall_back_to_bare_waypoint_names()
    {
        // There are no items, only waypoint names and an empty fix list, so the ends come from the
        // first and last names with NaN coordinates.
        var ends = PlanLogic.Ends(new FlightPlan { Waypoints = ["BRINY", "SEAGL", "OCEAN"] }, []);

        Assert.Equal(("BRINY", "OCEAN"), (ends.Origin!.Name, ends.Destination!.Name));
        Assert.True(double.IsNaN(ends.Origin.Lat));
        Assert.False(ends.OriginIsAirport || ends.DestinationIsAirport);

        // An airport only at the end is the destination; the origin falls back to the first entry.
        var toAirport = PlanLogic.Ends(new FlightPlan { Waypoints = ["BRINY", "SEAGL", "KLAX"] }, []);
        // KLAX passes IsAirport, so only the destination is flagged as an airport.
        Assert.Equal(("BRINY", false, "KLAX", true), (toAirport.Origin!.Name, toAirport.OriginIsAirport, toAirport.Destination!.Name, toAirport.DestinationIsAirport));
    }
}

public class AirportLogicTests
{
    /// <summary>
    /// The fixed clock keeps the time-online text in the ATC test deterministic.
    /// </summary>
    static readonly DateTimeOffset Now = new(2026, 8, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Each facility gets a type counting up from 0 and sits at (5,6). With two facilities the
    /// labels are "Ground · Tower", so type 0 reads Ground and type 1 reads Tower. The shared
    /// position lets an airport with no directory entry still be placed.
    /// </summary>
    static AirportStatus Live(string icao, int inbound, int outbound, int atc) => new()
    {
        AirportIcao = icao, InboundFlightsCount = inbound, OutboundFlightsCount = outbound,
        AtcFacilities = Enumerable.Range(0, atc).Select(i => new AtcFacility { Type = i, Latitude = 5, Longitude = 6 }).ToList(),
    };

    /// <summary>
    /// KDDD sits at (0,0), which the tests expect to read as having no position. It has no live
    /// status, so it shows up only through allAirports.
    /// </summary>
    static readonly AirportInfo[] Directory =
    [
        new() { Icao = "KBBB", Name = "Bravo Field", Latitude = 1, Longitude = 2 },
        new() { Icao = "KDDD", Name = "Delta Field", Latitude = 0, Longitude = 0 },
    ];

    /// <summary>
    /// "kbbb" is lowercase but still matches the directory through the OrdinalIgnoreCase
    /// dictionary. Totals are KAAA 3, KBBB 2 with 2 controllers, KCCC 2, and KEEE 0 with 1
    /// controller.
    /// </summary>
    static List<WorldRow> World(AirportSort sort) => AirportLogic.BuildWorld(
        [Live("KAAA", 3, 0, 0), Live("kbbb", 0, 2, 2), Live("KCCC", 1, 1, 0), Live("KEEE", 0, 0, 1)],
        Directory.ToDictionary(a => a.Icao, StringComparer.OrdinalIgnoreCase), sort, allAirports: Directory);

    [Fact]
    public void BuildWorld_merges_the_directory_once_and_places_rows()
    {
        var rows = World(AirportSort.Busiest);

        // Four live airports plus KDDD from the directory make five rows. KBBB is in both lists
        // but appears once.
        Assert.Equal(5, rows.Count);
        var bravo = rows.Single(r => r.Icao == "KBBB");
        Assert.Equal(("Bravo Field", 2, 2, "Ground · Tower"), (bravo.Name, bravo.Total, bravo.AtcCount, bravo.AtcTypes));
        // Bravo has a directory position (1,2) and a controller position (5,6); the directory
        // position wins.
        Assert.Equal((1.0, 2.0), (bravo.Lat, bravo.Lon));
        var echo = rows.Single(r => r.Icao == "KEEE");
        Assert.Equal((5.0, 6.0), (echo.Lat, echo.Lon)); // placed by its controller
        // KCCC has neither a directory entry nor a controller, so it stays unplaced.
        Assert.Null(rows.Single(r => r.Icao == "KCCC").Lat);
        var delta = rows.Single(r => r.Icao == "KDDD");
        Assert.True(delta.IsQuiet);
        Assert.Null(delta.Lat);
    }

    [Theory]
    [InlineData(AirportSort.Busiest, "KAAA KBBB KCCC KEEE KDDD")]
    [InlineData(AirportSort.Inbound, "KAAA KCCC KBBB KEEE KDDD")]
    [InlineData(AirportSort.Outbound, "KBBB KCCC KAAA KEEE KDDD")]
    [InlineData(AirportSort.Atc, "KBBB KEEE KAAA KCCC KDDD")]
    [InlineData(AirportSort.Icao, "KAAA KBBB KCCC KEEE KDDD")]
    public void BuildWorld_orders_rows_by_the_chosen_sort(AirportSort sort, string order) =>
        Assert.Equal(order, string.Join(" ", World(sort).Select(r => r.Icao)));

    [Fact]
    public void BuildAtc_labels_types_controllers_and_time_online()
    {
        // Type 99 has no label and falls back to "ATC". A blank username becomes "Controller". A
        // start time 5 minutes in the future yields empty time text.
        var rows = AirportLogic.BuildAtc(
        [
            new AtcFacility { Type = 99, Username = " ", StartTime = Now.AddMinutes(5).ToString("O") },
            new AtcFacility { Type = 1, Username = "tower", StartTime = "2026-08-01 10:45:00" },
        ], Now);

        // The start string has no offset and is read as UTC, so 12:00 minus 10:45 gives "for 1h
        // 15m". The Tower row comes first even though it was listed second.
        Assert.Equal(new AtcRow("Tower", "tower", "for 1h 15m", 1), rows[0]);
        Assert.Equal(new AtcRow("ATC", "Controller", "", 99), rows[1]);
    }

    [Fact]
    public void BuildFlights_orders_by_distance_and_skips_repeats_and_unknown_ids()
    {
        // From the airport at (10,10), near is 0.5° of longitude away: 0.5 × 60 × cos 10° ≈ 29.5,
        // shown as 30 nm. Far is 1°, about 59.1 nm, shown as 59 nm.
        var flights = new Dictionary<string, Flight>
        {
            ["far"] = new() { FlightId = "far", Callsign = "FAR1", Latitude = 10, Longitude = 11, Altitude = 34049, Speed = 450 },
            ["near"] = new() { FlightId = "near", Callsign = "NEAR1", Latitude = 10, Longitude = 10.5, Altitude = 0, Speed = 0 },
        };

        // The repeated "far", the empty id and the unknown "gone" each add no row.
        var rows = AirportLogic.BuildFlights(["far", "near", "far", "", "gone"], flights, 10, 10, _ => "A320");

        Assert.Equal(["NEAR1", "FAR1"], rows.Select(r => r.Callsign));
        // Altitude 0 with speed 0 reads "On ground", and 34049 ft is shown as "34,000 ft".
        Assert.Equal(("A320 · On ground", "30 nm"), (rows[0].Detail, rows[0].Distance));
        Assert.Equal(("A320 · 34,000 ft", "59 nm"), (rows[1].Detail, rows[1].Distance));

        // Without an airport position, rows keep input order and the distance text is empty.
        var unplaced = AirportLogic.BuildFlights(["far", "near"], flights, null, null, _ => "");
        Assert.Equal(["FAR1", "NEAR1"], unplaced.Select(r => r.Callsign));
        Assert.All(unplaced, r => Assert.Equal("", r.Distance));
    }

    [Fact]
    public void Search_ranks_exact_then_prefix_then_iata_and_names()
    {
        AirportInfo[] list =
        [
            new() { Icao = "ZSFO", Name = "Sfora Field" }, new() { Icao = "KSFO", Iata = "SFO", Name = "San Francisco" },
            new() { Icao = "SFOX" }, new() { Icao = "SFO" }, new() { Icao = "EGLL", Name = "London Heathrow", City = "London" },
            new() { Icao = "ASFO", City = "Sfoville" },
        ];

        // The query is trimmed and case-insensitive. The exact ICAO SFO ranks first, then the
        // prefix SFOX, then KSFO by IATA, then ASFO and ZSFO by city or name. EGLL never matches.
        Assert.Equal(["SFO", "SFOX", "KSFO", "ASFO", "ZSFO"], AirportLogic.Search(list, " sfo ").Select(a => a.Icao));
        Assert.Equal(["SFO", "SFOX"], AirportLogic.Search(list, "sfo", max: 2).Select(a => a.Icao));
        Assert.Equal(["SFO", "SFOX", "KSFO"], AirportLogic.Search(list, "sfo", max: 3).Select(a => a.Icao)); // the exact IATA outranks names
        // One- and two-character queries return nothing here, even where an ICAO prefix such as
        // SFO would match "S".
        Assert.Empty(AirportLogic.Search(list, "Lo"));
        Assert.Equal(["EGLL"], AirportLogic.Search(list, "Lon").Select(a => a.Icao));
        Assert.Empty(AirportLogic.Search(list, "S"));
    }

    [Fact]
    public void Location_and_features_join_what_is_known()
    {
        // The state equals the city, so it is not repeated; a null airport gives "".
        Assert.Equal("Paris, France", AirportLogic.Location(new AirportInfo { City = "Paris", State = "Paris", Country = new Country { Name = "France" } }));
        Assert.Equal("", AirportLogic.Location(null));
        // Set features are joined with " · " in a fixed order, and none gives "".
        Assert.Equal("3D buildings · Jetbridges · Safedock · Taxiway routing", AirportLogic.Features(new AirportInfo
        {
            Has3dBuildings = true, HasJetbridges = true, HasSafedockUnits = true, HasTaxiwayRouting = true,
        }));
        Assert.Equal("", AirportLogic.Features(new AirportInfo()));
    }

    [Fact]
    public void TrafficList_Sync_keeps_instances_while_reordering()
    {
        var list = new ObservableCollection<TrafficItem>();
        TrafficList.Sync(list, [Row("A"), Row("B"), Row("C")]);
        var (a, c) = (list[0], list[2]);

        // B is dropped, D is added, and C and A are moved rather than recreated. C's Detail is
        // updated on the same instance.
        TrafficList.Sync(list, [Row("C", "moved"), Row("A"), Row("D")]);

        Assert.Equal(["C", "A", "D"], list.Select(t => t.FlightId));
        Assert.Same(c, list[0]);
        Assert.Same(a, list[1]);
        Assert.Equal("moved", c.Detail);

        // The id serves as both flight id and callsign.
        static AirportFlightRow Row(string id, string detail = "") => new(id, id, detail, "", 0);
    }
}
