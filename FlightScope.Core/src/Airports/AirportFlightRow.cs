namespace FlightScope.Core.Airports;

/// <summary>
/// One flight row inside the expanded airport panel. Carries the
/// flight ID, callsign, a short detail line, a distance badge and
/// the <see cref="SortKey"/> used to order the rows.
/// </summary>
public sealed record AirportFlightRow(
    string FlightId,
    string Callsign,
    string Detail,
    string Distance,
    double SortKey);
