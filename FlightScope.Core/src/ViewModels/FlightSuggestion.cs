namespace FlightScope.Core.ViewModels;

/// <summary>
/// One row of the "Flights" dropdown: a matching flight, or an airport when
/// <see cref="AirportIcao"/> is set.
/// </summary>
public sealed record FlightSuggestion(string FlightId, string Callsign, string Detail, string? AirportIcao = null)
{
    /// <summary>
    /// Setting an airport code switches the icon from airplane to pin.
    /// </summary>
    public string Glyph => AirportIcao is null ? "\uE709" : "\uE707";   // AIRPLANE vs PIN

    /// <summary>
    /// The dropdown's displayed text is just the callsign.
    /// </summary>
    public override string ToString() => Callsign;
}
