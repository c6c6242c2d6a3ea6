namespace FlightScope.Core.Airports;

public enum AirportSort
{
    /// <summary>
    /// Orderings offered for airport lists.
    /// </summary>
    Busiest,
    Inbound,
    Outbound,
    Atc,
    Icao
}
