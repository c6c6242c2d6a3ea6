namespace FlightScope.Core.Airports;

/// <summary>
/// One feature kind the airport diagram renderer draws.
/// </summary>
public enum DiagramKind
{
    /// <summary>
    /// Members appear in the diagram decoder's output.
    /// </summary>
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
