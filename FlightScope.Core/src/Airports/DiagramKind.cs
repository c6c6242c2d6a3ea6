namespace FlightScope.Core.Airports;

/// <summary>
/// One feature kind the airport diagram renderer draws.
/// </summary>
/// <remarks>
/// Members appear in the diagram decoder's output.
/// </remarks>
public enum DiagramKind
{
    Runway,
    Taxiway,
    Apron,
    Terminal,
    Gate,
    Stand,
    RunwayArea,
    AreaLabel,
    Helipad,
    AirportName
}
