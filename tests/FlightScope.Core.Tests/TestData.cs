/*
 * Fills LoopbackApi.Results with canned answers, keyed by request path and query string, for
 * sessions, liveries, airports, flights, ATC, airport status, user stats, flight plans and routes.
 * Small builders give each record the same defaults, so a test only supplies the values it cares
 * about. Load has to run before any lookup of these keys can find them. The entries agree with
 * each other: f1's flight position equals the last point of its route, and the status lists name
 * f1 as leaving KSFO and arriving at KLAX.
 */
using FlightScope.Core.Api;

namespace FlightScope.Core.Tests;

/// <summary>What the loopback API answers: session s1 with a flight en route from KSFO to KLAX
/// (f1, a plan whose departure nests its fixes) and one with no plan (f2); session s2 with one flight.</summary>
static class TestData
{
    /// <summary>
    /// F1 and F2 are computed properties, so each read builds a new Flight whose LastReport is the
    /// current time. F1's position, altitude and speed equal the newest point of its route.
    /// </summary>
    public static Flight F1 => Flight("f1", "u1", "TST100", "pilot.one", 35.9, -120.3, 34000, 455);
    /// <summary>
    /// F2 has a null pilot name, and its values match the newest point of f2's route.
    /// </summary>
    public static Flight F2 => Flight("f2", "u2", "TST200", null, 32.85, -117.05, 4500, 105);

    /// <summary>
    /// Every flight gets heading 140 and livery l1, the only livery under "liveries".
    /// </summary>
    static Flight Flight(string id, string user, string callsign, string? pilot, double lat, double lon, double alt, double speed) => new()
    {
        FlightId = id, UserId = user, Callsign = callsign, Username = pilot, Latitude = lat, Longitude = lon,
        Altitude = alt, Speed = speed, Heading = 140, LiveryId = "l1", LastReport = DateTimeOffset.UtcNow.ToString("O"),
    };

    /// <summary>
    /// Children stays null rather than empty when no children are passed, so a leaf fix and a
    /// nesting procedure differ by null.
    /// </summary>
    static FlightPlanItem Item(string name, double lat, double lon, params FlightPlanItem[] children) => new()
    {
        Name = name, Identifier = name, Location = new GeoLocation { Latitude = lat, Longitude = lon },
        Children = children.Length > 0 ? [.. children] : null,
    };

    /// <summary>
    /// Date lies minutesAgo before now, in round-trip "O" format; for example 62 gives the oldest
    /// point of f1's route.
    /// </summary>
    static RoutePoint Point(double lat, double lon, double alt, double speed, int minutesAgo) => new()
    {
        Latitude = lat, Longitude = lon, Altitude = alt, GroundSpeed = speed,
        Date = DateTimeOffset.UtcNow.AddMinutes(-minutesAgo).ToString("O"),
    };

    /// <summary>
    /// Every facility reports a start time 75 minutes ago.
    /// </summary>
    static AtcFacility Atc(string airport, int type, string name, double lat, double lon) => new()
    {
        AirportName = airport, Type = type, Username = name, Latitude = lat, Longitude = lon,
        StartTime = DateTimeOffset.UtcNow.AddMinutes(-75).ToString("O"),
    };

    static AirportInfo Airport(string icao, string iata, string name, string city, double lat, double lon) => new()
    {
        Icao = icao, Iata = iata, Name = name, City = city, State = "California", Country = new Country { Name = "United States" },
        Latitude = lat, Longitude = lon, Elevation = 13, FrequenciesCount = 9, Timezone = "America/Los_Angeles", HasJetbridges = true,
    };

    public static void Load()
    {
        var ksfo = Airport("KSFO", "SFO", "San Francisco International", "San Francisco", 37.619, -122.375);
        // The same sfoAtc list is shared by the "atc" answer and by KSFO's status entry.
        var sfoAtc = new List<AtcFacility> { Atc("KSFO", 1, "sfoTower", 37.619, -122.375), Atc("KSFO", 0, "sfoGround", 37.619, -122.375) };
        var laxAtc = Atc("KLAX", 4, "socalApproach", 33.943, -118.408);
        var r = LoopbackApi.Results;
        r["sessions"] = new List<Session> { new() { Id = "s1", Name = "Test One", UserCount = 2 }, new() { Id = "s2", Name = "Test Two", UserCount = 1 } };
        r["liveries"] = new List<Livery> { new() { Id = "l1", AircraftId = "a1", AircraftName = "Airbus A320", LiveryName = "Test Air" } };
        r["airport?view=list"] = new List<AirportInfo>
        {
            ksfo, Airport("KLAX", "LAX", "Los Angeles International", "Los Angeles", 33.943, -118.408),
            Airport("KSAN", "SAN", "San Diego International", "San Diego", 32.733, -117.19),
        };
        // The same ksfo object answers both the airport list and the single-ICAO lookup.
        r["airport?icao=KSFO"] = ksfo;
        r["airport?icao=KSFO&sessionId=s1&view=atis"] = "San Francisco information Alpha.";
        r["flights?sessionId=s1"] = new List<Flight> { F1, F2 };
        // Append with ToList makes a new three-item list and leaves sfoAtc at two items, which
        // KSFO's status entry relies on.
        r["atc?sessionId=s1"] = sfoAtc.Append(laxAtc).ToList();
        r["world?sessionId=s1"] = new List<AirportStatus>
        {
            new() { AirportIcao = "KSFO", OutboundFlightsCount = 1, OutboundFlights = ["f1"], AtcFacilities = sfoAtc },
            new() { AirportIcao = "KLAX", InboundFlightsCount = 1, InboundFlights = ["f1"], AtcFacilities = [laxAtc] },
        };
        r["users?userIds=u1"] = new List<UserStats> { new() { UserId = "u1", Grade = 4, Xp = 182000, LandingCount = 640 } };
        // u2 exists as a key but has an empty stats list.
        r["users?userIds=u2"] = new List<UserStats>();
        // PORTE3 sits at 0,0 and carries PORTE and AVE as nested children.
        r["flightplan?sessionId=s1&flightId=f1"] = new FlightPlan
        {
            FlightPlanItems =
            [
                Item("KSFO", 37.619, -122.375),
                Item("PORTE3", 0, 0, Item("PORTE", 37.49, -122.47), Item("AVE", 35.65, -119.98)),
                Item("GMN", 34.8, -118.85), Item("KLAX", 33.943, -118.408),
            ],
        };
        // f2's plan is present, but both its item and waypoint lists are empty.
        r["flightplan?sessionId=s1&flightId=f2"] = new FlightPlan { FlightPlanItems = [], Waypoints = [] };
        // The points run oldest first, from 62 minutes ago on the ground to cruise at 34000.
        r["route?sessionId=s1&flightId=f1"] = new List<RoutePoint>
        {
            Point(37.619, -122.375, 13, 0, 62), Point(37.6, -122.36, 13, 150, 55), Point(37.1, -121.6, 18000, 380, 42),
            Point(36.2, -120.65, 34000, 455, 15), Point(35.9, -120.3, 34000, 455, 0),
        };
        r["route?sessionId=s1&flightId=f2"] = new List<RoutePoint> { Point(32.733, -117.19, 17, 0, 40), Point(32.85, -117.05, 4500, 105, 0) };
        // u9 has no "users" entry.
        r["flights?sessionId=s2"] = new List<Flight> { Flight("f9", "u9", "OTHER9", "other", 51.47, -0.45, 12000, 300) };
        r["atc?sessionId=s2"] = new List<AtcFacility>();
        r["world?sessionId=s2"] = new List<AirportStatus>();
    }
}
