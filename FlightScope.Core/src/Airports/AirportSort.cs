/*
 * Declares five airport sort options, Busiest through Icao, as enum values.
 */
namespace FlightScope.Core.Airports;

public enum AirportSort
{
    Busiest,
    Inbound,
    Outbound,
    Atc,
    Icao
}
