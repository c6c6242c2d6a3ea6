namespace FlightScope.Core.Airports;

/// <summary>
/// Single geometry element in an airport diagram: its kind, the
/// list of (latitude, longitude) points, whether the shape is closed, and an
/// optional label.
/// </summary>
public sealed record DiagramElement(
    DiagramKind Kind,
    IReadOnlyList<(double Lat, double Lon)> Points,
    bool Closed,
    string? Label);
