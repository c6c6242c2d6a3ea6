/*
 * Route end fixes with their indices and whether each is an airport.
 */
namespace FlightScope.Core.Progress;

public sealed record PlanEndsResult(
    Fix     Origin,
    Fix     Destination,
    int     OriginIndex,
    int     DestinationIndex,
    bool    OriginIsAirport,
    bool    DestinationIsAirport);
