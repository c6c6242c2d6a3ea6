// Stand-in for FlightScope's web API (the product's live-session backend), for running the program
// and trying it on this machine: it serves the calls FlightScopeApi makes from data.json beside it.
// Start: dotnet run --project stubs/LiveApi -- --urls http://127.0.0.1:5080
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;

// Every answer is the API's envelope; the client takes a non-zero errorCode as a failure.
IResult Ok(JsonNode? result, HttpContext http)
{
    http.Response.Headers["X-FlightScope-Fetched-At"] = DateTimeOffset.UtcNow.ToString("O");
    return Results.Json(new JsonObject { ["errorCode"] = 0, ["result"] = result?.DeepClone() });
}
IResult Error(int code) => Results.Json(new JsonObject { ["errorCode"] = code, ["result"] = null });

JsonArray? Flights(string? session) => session is null ? null : data["flights"]?[session] as JsonArray;
JsonNode? Flight(string? session, string? flightId) =>
    Flights(session)?.FirstOrDefault(f => (string?)f!["flightId"] == flightId);
string Ago(double minutes) => DateTimeOffset.UtcNow.AddMinutes(-minutes).ToString("O");

// The first and last top-level items of a plan are where it starts and ends.
(string? From, string? To) Ends(string flightId)
{
    var items = data["plans"]?[flightId]?["flightPlanItems"] as JsonArray;
    return ((string?)items?.FirstOrDefault()?["identifier"], (string?)items?.LastOrDefault()?["identifier"]);
}

JsonArray Atc(string session) => new((data["atc"]?[session] as JsonArray ?? []).Select(a =>
{
    var c = a!.DeepClone();
    c["startTime"] = Ago(-double.Parse((string)c["startTime"]!));
    return c;
}).ToArray());

app.MapGet("/api/sessions", (HttpContext h) => Ok(data["sessions"], h));
app.MapGet("/api/liveries", (HttpContext h) => Ok(data["liveries"], h));

app.MapGet("/api/flights", (string? sessionId, HttpContext h) =>
    Flights(sessionId) is { } flights
        ? Ok(new JsonArray(flights.Select(f => { var c = f!.DeepClone(); c["lastReport"] = Ago(0); return c; }).ToArray()), h)
        : Error(4));

app.MapGet("/api/atc", (string? sessionId, HttpContext h) => Flights(sessionId) is null ? Error(4) : Ok(Atc(sessionId!), h));

app.MapGet("/api/flightplan", (string? sessionId, string? flightId, HttpContext h) =>
    Flight(sessionId, flightId) is null ? Error(4)
        : Ok(data["plans"]?[flightId!] ?? new JsonObject { ["waypoints"] = new JsonArray(), ["flightPlanItems"] = new JsonArray() }, h));

app.MapGet("/api/route", (string? sessionId, string? flightId, HttpContext h) =>
    Flight(sessionId, flightId) is null ? Error(4)
        : Ok(new JsonArray((data["routes"]?[flightId!] as JsonArray ?? []).Select(p => (JsonNode)new JsonObject
        {
            ["latitude"] = p![0]!.DeepClone(), ["longitude"] = p[1]!.DeepClone(), ["altitude"] = p[2]!.DeepClone(),
            ["groundSpeed"] = p[3]!.DeepClone(), ["date"] = Ago((double)p[4]!),
        }).ToArray()), h));

app.MapGet("/api/users", (string? userIds, HttpContext h) =>
{
    var ids = (userIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    return Ok(new JsonArray(data["users"]!.AsArray().Where(u => ids.Contains((string?)u!["userId"])).Select(u => u!.DeepClone()).ToArray()), h);
});

// World: per airport, the flights whose plan starts there (outbound) and ends there (inbound),
// and its controllers; computed from the data on each call.
app.MapGet("/api/world", (string? sessionId, HttpContext h) =>
{
    if (Flights(sessionId) is not { } flights) return Error(4);
    var atc = Atc(sessionId!);
    var ids = flights.Select(f => (string)f!["flightId"]!).ToList();
    var icaos = ids.SelectMany(id => new[] { Ends(id).From, Ends(id).To })
        .Concat(atc.Select(a => (string?)a!["airportName"]))
        .Where(i => !string.IsNullOrEmpty(i)).Distinct();
    return Ok(new JsonArray(icaos.Select(icao =>
    {
        var inbound = ids.Where(id => Ends(id).To == icao).ToList();
        var outbound = ids.Where(id => Ends(id).From == icao).ToList();
        var name = data["airports"]!.AsArray().FirstOrDefault(a => (string?)a!["icao"] == icao)?["name"];
        return (JsonNode)new JsonObject
        {
            ["airportIcao"] = icao, ["airportName"] = name?.DeepClone(),
            ["inboundFlightsCount"] = inbound.Count, ["inboundFlights"] = new JsonArray(inbound.Select(i => (JsonNode)i!).ToArray()),
            ["outboundFlightsCount"] = outbound.Count, ["outboundFlights"] = new JsonArray(outbound.Select(i => (JsonNode)i!).ToArray()),
            ["atcFacilities"] = new JsonArray(atc.Where(a => (string?)a!["airportName"] == icao).Select(a => a!.DeepClone()).ToArray()),
        };
    }).ToArray()), h);
});

app.MapGet("/api/airport", (string? icao, string? sessionId, string? view, HttpContext h) =>
{
    if (view == "list") return Ok(data["airports"], h);
    var airport = data["airports"]!.AsArray().FirstOrDefault(a => string.Equals((string?)a!["icao"], icao, StringComparison.OrdinalIgnoreCase));
    if (airport is null) return Error(4);
    if (view != "atis") return Ok(airport, h);
    return Flights(sessionId) is null ? Error(4) : Ok(data["atis"]?[$"{sessionId}/{airport["icao"]}"], h);
});

app.Run();
